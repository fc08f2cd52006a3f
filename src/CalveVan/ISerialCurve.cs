/*
 * Timed curve contract with start and end times, cloning shifted by an offset, and building its
 * set-curve command intent.
 */
namespace CalveVan
{
    public interface ISerialCurve
    {
        long StartTime { get; }
        long EndTime { get; }

        ISerialCurve CloneAndOffsetByTime(long timeOffset);
        ICommandIntent GetSetCurveCommandIntent(ISerialHardwareConfiguration hardwareConfiguration);
    }
}
