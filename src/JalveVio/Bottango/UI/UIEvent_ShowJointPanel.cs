/*
 * Carries nothing beyond its type; derived from BaseEvent for responders.
 */
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class UIEvent_ShowJointPanel : BaseEvent
    {
        public UIEvent_ShowJointPanel()
        { }
    }
}
