/// <summary>
/// Statuses passed to OnReceivedAudioEffectorStatus: Ready plus several not-ready conditions.
/// </summary>
public enum I2SExportedAudioStatus
{
    Ready,
    NoSdCard,
    NoFileOnSD,
    BadFileOnSD,
    NoHashFileOnSD,
    NoHashMatchOnSD,
    DriverNotConnected,
    AudioNotLive,
    DriverListenOnlyAndNoStatus,
    NoLocalFile,
    WaitingForSDStatus,
}
