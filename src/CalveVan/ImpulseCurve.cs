namespace CalveVan
{
    /// <summary>
    /// An instant event for an effector: a trigger when on is null, otherwise a switch to on or
    /// off. It starts and ends at the same time.
    /// </summary>
    public class ImpulseCurve : ISerialCurve
    {
        public readonly long time;
        public readonly bool? on;
        /// <summary>
        /// How far into its audio a triggered I2S clip starts, in ms (0 plays from the start).
        /// </summary>
        public readonly long audioOffset;

        public long StartTime => time;
        public long EndTime => time;

        public ImpulseCurve(long time, bool? on = null, long audioOffset = 0)
        {
            this.time = time;
            this.on = on;
            this.audioOffset = audioOffset;
        }

        public ISerialCurve CloneAndOffsetByTime(long timeOffset)
        {
            return new ImpulseCurve(time + timeOffset, on, audioOffset);
        }

        public ICommandIntent GetSetCurveCommandIntent(ISerialHardwareConfiguration hardwareConfiguration)
        {
            if (on.HasValue)
            {
                return new CommandIntent_SetOnOffCurve(hardwareConfiguration.GetIdentifier(), time, on.Value);
            }

            CommandIntent_SetTriggerCurve trigger = new CommandIntent_SetTriggerCurve(hardwareConfiguration.GetIdentifier(), time);
            trigger.SetI2SAudioOffset(audioOffset);
            return trigger;
        }
    }
}
