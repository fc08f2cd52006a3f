using System.Collections.Generic;
using UnityEngine;

namespace CalveVan
{
    /// <summary>
    /// A linear colour fade over time, built from the red, green and blue movement curves of a
    /// colour track.
    /// </summary>
    public class ColorCurve : ISerialCurve
    {
        public Color startColor;
        public Color endColor;
        private long startTime;
        private long endTime;

        public long StartTime => startTime;
        public long EndTime => endTime;

        public ColorCurve(long startTime, Color startColor, long endTime, Color endColor)
        {
            this.startTime = startTime;
            this.startColor = startColor;
            this.endTime = endTime;
            this.endColor = endColor;
        }

        /// <summary>
        /// Channels in red, green, blue order; the time span is that of the first curve.
        /// </summary>
        public ColorCurve(List<BezierCurve> channelCurves)
        {
            BezierCurve r = channelCurves.Count > 0 ? channelCurves[0] : null;
            BezierCurve g = channelCurves.Count > 1 ? channelCurves[1] : null;
            BezierCurve b = channelCurves.Count > 2 ? channelCurves[2] : null;
            startTime = r != null ? r.StartTime : 0;
            endTime = r != null ? r.EndTime : 0;
            startColor = new Color(r != null ? r.Start.Y : 0, g != null ? g.Start.Y : 0, b != null ? b.Start.Y : 0);
            endColor = new Color(r != null ? r.End.Y : 0, g != null ? g.End.Y : 0, b != null ? b.End.Y : 0);
        }

        public ISerialCurve CloneAndOffsetByTime(long timeOffset)
        {
            return new ColorCurve(startTime + timeOffset, startColor, endTime + timeOffset, endColor);
        }

        public ICommandIntent GetSetCurveCommandIntent(ISerialHardwareConfiguration hardwareConfiguration)
        {
            return new CommandIntent_SetColorCurve(hardwareConfiguration.GetIdentifier(), this);
        }
    }
}
