using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Sent to hide the calibration menu.
    /// </summary>
    public class UIEvent_HideBoltCalibration : BaseEvent
    {
        public UIEvent_HideBoltCalibration()
        { }
    }
}
