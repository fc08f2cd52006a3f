using System;
using CalveVan;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    /// <summary>
    /// Carries the controller choosing a bridge peer and the callback for the picked controller.
    /// </summary>
    public class UIEvent_BridgeIndicationBegun : BaseEvent
    {
        public SerialController peerController { get; }
        public Action<SerialController> onIndication { get; }

        public UIEvent_BridgeIndicationBegun(SerialController peerController, Action<SerialController> onIndication)
        {
            this.peerController = peerController;
            this.onIndication = onIndication;
        }
    }
}
