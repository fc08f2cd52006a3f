using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent when the animation view switched to the dope sheet.
    /// </summary>
    public class UIEvent_AnimationViewEnteredDope : BaseEvent
    {
        public UIEvent_AnimationViewEnteredDope()
        { }
    }
}
