using System;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the callback for the port that gets picked.
    /// </summary>
    public class UIEvent_PortIndicationBegun : BaseEvent
    {
        public Action<string> onIndication { get; }

        public UIEvent_PortIndicationBegun(Action<string> onIndication)
        {
            this.onIndication = onIndication;
        }
    }
}
