using CalveVan;
using UnityEngine;

/// <summary>
/// Start specific parameters for Dynamixel
/// </summary>
public class BridgeStartArguments_Dynamixel : IBridgeStartArguments
{
    // Dynamixel specific start parameters
    /// <summary>
    /// The port name to talk to the dynamixel.
    /// </summary>
    public string portName;
    /// <summary>
    /// The baud rate to talk to the dynamixel.
    /// </summary>
    public int baudRate;
    /// <summary>
    /// (deprecated) Should the connection to the dynamixel be verbose.
    /// </summary>
    public bool verbose;

    /// <summary>
    /// Requested version number of the Dynamixel bridge, not in use anymore.
    /// </summary>
    public string VersionNumber => "";
    /// <summary>
    /// Requested API version number of the Dynamixel Bridge. Not in use.
    /// </summary>
    public int APIVersion => 2;
}
