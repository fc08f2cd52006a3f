using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries a custom model media being loaded and its progress from 0 to 1.
    /// </summary>
    public class UIEvent_CustomModelLoadProgressed : BaseEvent
    {
        public CustomModelMedia media { get; }
        public float progress { get; }

        public UIEvent_CustomModelLoadProgressed(CustomModelMedia media, float progress)
        {
            this.media = media;
            this.progress = progress;
        }
    }
}
