using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the reference media whose display type changed.
    /// </summary>
    public class UIEvent_ReferenceMediaDisplayTypeChanged : BaseEvent
    {
        public ReferenceMedia referenceMedia { get; }

        public UIEvent_ReferenceMediaDisplayTypeChanged(ReferenceMedia referenceMedia)
        {
            this.referenceMedia = referenceMedia;
        }
    }
}
