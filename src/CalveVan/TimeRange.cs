/*
 * Immutable pair of start and end times, stored as given with no ordering check.
 */
namespace CalveVan
{
    public class TimeRange
    {
        public float StartTime { get; }
        public float EndTime { get; }

        public TimeRange(float startTime, float endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
