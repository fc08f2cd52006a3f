/*
 * Pairs two toggles that choose between the group pivot and the local pivot in ToolsManager. A
 * click sets the pivot and marks the clicked toggle active. A pivot-changed event re-syncs the
 * active toggle from ToolsManager's current pivot, so the toggles follow pivot changes made
 * elsewhere.
 */
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsPivotGroup : Bottango.UI.ToolGroup
    {
        public Bottango.UI.ToolGroupToggle groupToggle;
        public Bottango.UI.ToolGroupToggle individualToggle;

        void Start()
        {
            // Adds both toggles to the inherited toggles list so the base group manages them.
            toggles.Add(groupToggle);
            toggles.Add(individualToggle);
        }

        public override void HandleToggleClick(Bottango.UI.ToolGroupToggle toggle)
        {
            base.HandleToggleClick(toggle);
            if (toggle == individualToggle)
            {
                ToolsManager.Instance.SetActivePivot(ToolsManager.Pivot.Local);
            }
            else if(toggle == groupToggle)
            {
                ToolsManager.Instance.SetActivePivot(ToolsManager.Pivot.Group);
            }
            SetToggleActive(toggle);
        }


        public override void HandleEvent(BaseEvent baseEvent)
        {
            if(baseEvent is Bottango.UI.UIEvent_PivotChanged)
            {
                // Any pivot other than Local shows the group toggle as active.
                if(ToolsManager.Instance.activePivot == ToolsManager.Pivot.Local)
                {
                    SetToggleActive(individualToggle);
                }
                else
                {
                    SetToggleActive(groupToggle);
                }
            }
        }

    }
}
