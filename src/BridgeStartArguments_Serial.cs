using CalveVan;
using UnityEngine;

/// <summary>
/// A class that describes the expectation of start parameters to send from a serial controller to a Bridge implementation.
/// </summary>
public class BridgeStartArguments_Serial : IBridgeStartArguments
{
    /// <summary>
    /// The port name to open for communications.
    /// </summary>
    public string portName;
    /// <summary>
    /// The baud rate of the port to use for communications.
    /// </summary>
    public int baudRate;

    /// <summary>
    /// The requested version of the Bridge to use. Not in use.
    /// </summary>
    public string VersionNumber { get;set; }
    /// <summary>
    /// The requested API of the Bridge to usel. not in use.
    /// </summary>
    public int APIVersion { get; set; }
}
