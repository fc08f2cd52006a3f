/*
 * Hides the mode tab bar in model-solo mode and while a file is being opened, and shows it again
 * on any of the four regular mode events or once a project is loaded or opened. The base handler
 * runs before this switch.
 */
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class ModeTabsSpawner : BaseMenuSpawner
    {
        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            switch (baseEvent)
            {
                case UIEvent_SetModeModelSolo e:
                    Hide(true);
                    break;

                case UIEvent_SetModeAnimate _:
                case UIEvent_SetModeConfigure _:
                case UIEvent_SetModeHardware _:
                case UIEvent_SetModeMedia _:
                    Show(true);
                    break;

                case UIEvent_ClearForFileOpening e:
                    Hide(true);
                    break;
                case UIEvent_NewProjectLoaded _:
                case UIEvent_FileOpened _:
                    Show(true);
                    break;
            }

		}
    }

}
