using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the control map whose input device connected or disconnected.
    /// </summary>
    public class UIEvent_ControlMapDeviceConnectionStateChanged : BaseEvent
    {
        public ILiveControlMap controlMap { get; }

        public UIEvent_ControlMapDeviceConnectionStateChanged(ILiveControlMap controlMap)
        {
            this.controlMap = controlMap;
        }
    }
}
