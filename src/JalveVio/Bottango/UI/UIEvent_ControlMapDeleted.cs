using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the control map that was deleted.
    /// </summary>
    public class UIEvent_ControlMapDeleted : BaseEvent
    {
        public ILiveControlMap controlMap { get; }

        public UIEvent_ControlMapDeleted(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
        }
    }
}
