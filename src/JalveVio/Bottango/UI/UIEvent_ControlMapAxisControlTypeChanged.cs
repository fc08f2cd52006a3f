using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the control axis whose control type changed.
    /// </summary>
    public class UIEvent_ControlMapAxisControlTypeChanged : BaseEvent
    {
        public ILiveControlAxis controlAxis { get; }

        public UIEvent_ControlMapAxisControlTypeChanged(ILiveControlAxis controlAxis)
        {
            this.controlAxis = controlAxis;
        }
    }
}
