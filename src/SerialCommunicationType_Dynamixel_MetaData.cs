using Newtonsoft.Json;

/// <summary>
/// Dynamixel bus settings: the exact port of the bus adapter, its baud rate, the rate of the
/// just-in-time position writes, and verbose logging. There are no USB port search settings, so
/// portConnectionMetaData is always null.
/// </summary>
public class SerialCommunicationType_Dynamixel_MetaData : ICommunicationTypeMetaData
{
    public const int DEFAULT_BAUD_RATE = 57600;
    public const int DEFAULT_JIT_HZ = 30;

    [JsonProperty]
    public SharedCalveVanAPIMetaData sharedSerialAPIMetadata { get; set; }

    [JsonIgnore]
    public USBPortConnectionMetaData portConnectionMetaData => null;

    [JsonProperty]
    public string desiredPort { get; set; } = string.Empty;

    [JsonProperty]
    public int baudRate { get; set; } = DEFAULT_BAUD_RATE;

    [JsonProperty]
    public int JITHz { get; set; } = DEFAULT_JIT_HZ;

    [JsonProperty]
    public bool verboseLog { get; set; }

    /// <summary>
    /// A null restored setting is replaced by defaults.
    /// </summary>
    public SerialCommunicationType_Dynamixel_MetaData(SharedCalveVanAPIMetaData restoredSharedSerialAPIMetadata)
    {
        sharedSerialAPIMetadata = restoredSharedSerialAPIMetadata ?? new SharedCalveVanAPIMetaData();
    }

    /// <summary>
    /// Parameterless constructor for JSON restore; properties stay as the saved data sets them.
    /// </summary>
    public SerialCommunicationType_Dynamixel_MetaData() { }
}
