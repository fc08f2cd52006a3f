using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the control map that went live or stopped being live.
    /// </summary>
    public class UIEvent_ControlMapLiveChanged : BaseEvent
    {
        public ILiveControlMap controlMap { get; }

        public UIEvent_ControlMapLiveChanged(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
        }
    }
}
