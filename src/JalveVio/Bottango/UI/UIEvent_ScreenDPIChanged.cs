/*
 * Event carrying a float, newScaleFactor, in a public field that stays writable after
 * construction.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ScreenDPIChanged : BaseEvent
    {
        public float newScaleFactor;
        public UIEvent_ScreenDPIChanged(float newScaleFactor)
        {
            this.newScaleFactor = newScaleFactor;
        }
    }
}
