/*
 * Persisted settings for locating a USB serial port: which PortStrategy to use, and the inputs the
 * strategies work from, namely search text, exact path, unique ID and a list of named boards. New
 * instances default to the Select strategy at 115200 baud with empty search strings and an empty
 * board list. HandleModulesSet overwrites SearchUID with the unique ID the driver reports.
 */
using CalveVan;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

public class USBPortConnectionMetaData
{
    public enum PortStrategy
    {
        Select,
        Search,
        UID,
        FirstAvailable,
        NamedBoard
    }

    [JsonProperty]
    public byte[] SearchUID { get; set; }

    [JsonProperty]
    public PortStrategy portStrategy { get; set; }

    [JsonProperty]
    public int BaudRate { get; set; }

    [JsonProperty]
    public string SearchQuery { get; set; } = string.Empty;

    [JsonProperty]
    public string SearchExactPath { get; set; } = string.Empty;

    [JsonProperty]
    public List<string> searchNamedBoards {  get; set; } = new List<string>();

    public USBPortConnectionMetaData() 
    {
        SearchExactPath = string.Empty;
        BaudRate = 115200;
        portStrategy = PortStrategy.Select;
        SearchQuery = string.Empty;
    }

}
