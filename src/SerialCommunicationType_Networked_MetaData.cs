using Newtonsoft.Json;

/// <summary>
/// Networked socket settings: the shared API settings and the local port the driver connects to.
/// There are no USB port settings, so portConnectionMetaData is always null.
/// </summary>
public class SerialCommunicationType_Networked_MetaData : ICommunicationTypeMetaData
{
    /// <summary>
    /// One above the default HTTP API port, so a new networked driver does not collide with it.
    /// </summary>
    public const int DEFAULT_NETWORK_PORT = 59225;

    [JsonProperty]
    public SharedCalveVanAPIMetaData sharedSerialAPIMetadata { get; set; }

    [JsonIgnore]
    public USBPortConnectionMetaData portConnectionMetaData => null;

    [JsonProperty]
    public int networkPort { get; set; } = DEFAULT_NETWORK_PORT;

    /// <summary>
    /// A null restored setting is replaced by defaults.
    /// </summary>
    public SerialCommunicationType_Networked_MetaData(SharedCalveVanAPIMetaData restoredSharedSerialAPIMetadata)
    {
        sharedSerialAPIMetadata = restoredSharedSerialAPIMetadata ?? new SharedCalveVanAPIMetaData();
    }

    /// <summary>
    /// Parameterless constructor for JSON restore; properties stay as the saved data sets them.
    /// </summary>
    public SerialCommunicationType_Networked_MetaData() { }
}
