/*
 * Shows or hides this menu in response to editor UI events, after the base spawner has handled
 * each event. Model-solo mode and clearing for a file open hide it. Switching to the animate,
 * configure, media or hardware mode, loading a new project or opening a file shows it. Other
 * events get no further handling here.
 */
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using JalveVio.Bottango.UI;

namespace JalveVio.Ixdevia.UI
{
    public class ToolsPanelSpawner : BaseMenuSpawner
    {


        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if (baseEvent is UIEvent_SetModeModelSolo)
            {
                Hide(true);
                return;
            }
            if (baseEvent is UIEvent_SetModeAnimate || baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_SetModeMedia || baseEvent is UIEvent_SetModeHardware)
            {
                Show(true);
                return;
            }
            if (baseEvent is UIEvent_ClearForFileOpening)
            {
                Hide(true);
                return;
            }
            if (baseEvent is UIEvent_NewProjectLoaded || baseEvent is UIEvent_FileOpened)
            {
                Show(true);
                return;
            }


        }
    }
}
