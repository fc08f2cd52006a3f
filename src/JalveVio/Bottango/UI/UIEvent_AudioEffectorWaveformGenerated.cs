using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the audio effector whose waveform has been generated.
    /// </summary>
    public class UIEvent_AudioEffectorWaveformGenerated : BaseEvent
    {
        public BotAudioEffector effector { get; }

        public UIEvent_AudioEffectorWaveformGenerated(BotAudioEffector effector)
        {
            this.effector = effector;
        }
    }
}
