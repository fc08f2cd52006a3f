/// <summary>
/// Pairs shared API metadata with USB port connection metadata.
/// </summary>
public interface ICommunicationTypeMetaData
{
    SharedCalveVanAPIMetaData sharedSerialAPIMetadata { get; }
    USBPortConnectionMetaData portConnectionMetaData { get; }
}
