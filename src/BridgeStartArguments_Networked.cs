using CalveVan;
using UnityEngine;

/// <summary>
/// Start specific parameters for networked Bridge.
/// </summary>
public class BridgeStartArguments_Networked : IBridgeStartArguments
{
    /// <summary>
    /// The local network port to bind to and communicate on.
    /// </summary>
    public int port;

    /// <summary>
    /// The requested version of the Bridge to use. Not in use.
    /// </summary>
    public string VersionNumber { get; set; }
    /// <summary>
    /// The requested API of the Bridge to usel. not in use.
    /// </summary>
    public int APIVersion { get; set; }
}
