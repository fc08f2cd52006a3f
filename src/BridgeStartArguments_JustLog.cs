using CalveVan;
using UnityEngine;

/// <summary>
/// Start specific parameters for just logging.
/// </summary>
public class BridgeStartArguments_JustLog : IBridgeStartArguments
{
    /// <summary>
    /// The requested version of the Bridge to use. Not in use.
    /// </summary>
    public string VersionNumber { get;set; }
    /// <summary>
    /// The requested API of the Bridge to usel. not in use.
    /// </summary>
    public int APIVersion { get; set; }
}
