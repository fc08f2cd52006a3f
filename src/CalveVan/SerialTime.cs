/*
 * Supplies the millisecond clock used for command timing and log stamps through a replaceable
 * static provider. By default it is a stopwatch started when SerialTime's static state is
 * initialized, and assigning Now swaps in a fixed fake time.
 */
using System.Diagnostics;

namespace CalveVan
{
    public class SerialTime
    {
        internal static ISerialTime _time = new StopwatchTimePrivder();

        public static long Now
        {
            get { return _time.Now; }
            // Each assignment replaces the provider, so the clock stays frozen at that value until
            // it is set again.
            set { _time = new FakeTimeProvider(value); }
        }
    }

    // Used for live operation
    internal class SystemTimeProvider : ISerialTime
    {
        /// <summary>
        /// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds, counted from when
        /// this object was created.
        /// </summary>
        private long _baseline = System.DateTime.Now.Ticks / 10000;

        public long Now
        {
            get { return (System.DateTime.Now.Ticks / 10000) - _baseline; }
        }
    }

    // Used to replay scripts with incoming time
    internal class FakeTimeProvider : ISerialTime
    {
        private long _fakeTime = 0;

        public long Now
        {
            get { return _fakeTime; }
        }

        public FakeTimeProvider(long fakeTime)
        {
            _fakeTime = fakeTime;
        }
    }

    internal class StopwatchTimePrivder : ISerialTime
    {
        private Stopwatch stopWatch;

        public long Now
        {
            get
            {
                return GetNow();
            }
        }

        public StopwatchTimePrivder()
        {
            stopWatch = new Stopwatch();
            stopWatch.Start();
        }

        private long GetNow()
        {
            return stopWatch.ElapsedMilliseconds;
        }
    }
}
