using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the media effector whose waveform has been generated.
    /// </summary>
    public class UIEvent_AudioEffectorWaveformGenerated : BaseEvent
    {
        public BotMediaEffector effector { get; }

        public UIEvent_AudioEffectorWaveformGenerated(BotMediaEffector effector)
        {
            this.effector = effector;
        }
    }
}
