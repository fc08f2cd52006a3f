/*
 * Shows the inspector panel on a show-tab event and hides it on an end-tab event. ignoreLayout is
 * switched with it, so the panel takes no layout space while hidden.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class InspectorPanelSpawner : BaseMenuSpawner
    {
        [SerializeField]
        private LayoutElement layoutElement;

        protected override void Awake()
        {
            base.Awake();
            // The panel starts out of the layout, matching its hidden state until the first show
            // event.
            layoutElement.ignoreLayout = true;
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            if(baseEvent is UIEvent_ShowTabInspector)
            {
                // Show is skipped when the panel is already shown, while end events hide it every
                // time.
                if (!IsShown)
                {
                    Show(true);
                    layoutElement.ignoreLayout = false;
                }
            }else if(baseEvent is UIEvent_EndTabInspector)
            {
                Hide(true);
                layoutElement.ignoreLayout = true;
            }
            base.HandleEvent(baseEvent);
        }
    }
}
