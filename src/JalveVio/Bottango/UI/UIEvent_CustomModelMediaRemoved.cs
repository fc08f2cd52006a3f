using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the custom model media that was removed.
    /// </summary>
    public class UIEvent_CustomModelMediaRemoved : BaseEvent
    {
        public CustomModelMedia customModelMedia { get; }

        public UIEvent_CustomModelMediaRemoved(CustomModelMedia customModelMedia)
        {
            this.customModelMedia = customModelMedia;
        }
    }
}
