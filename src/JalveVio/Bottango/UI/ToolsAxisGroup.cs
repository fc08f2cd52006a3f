/*
 * Toggle group for global and local space. A click asks ToolsManager to change space, but the
 * highlight is set only in HandleEvent on UIEvent_SpaceChanged, from ToolsManager.activeSpace.
 */
using UnityEngine;
using JalveVio.Core.Events;

namespace JalveVio.Bottango.UI
{
    public class ToolsAxisGroup : ToolGroup
    {
        public ToolGroupToggle globalToggle;
        public ToolGroupToggle localToggle;

        /// <summary>
        /// The toggles are added in Start and no toggle is highlighted here, so the selector has no
        /// target until the first UIEvent_SpaceChanged arrives.
        /// </summary>
        void Start()
        {
            toggles.Add(globalToggle);
            toggles.Add(localToggle);
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                case UIEvent_SpaceChanged e:
                    // Any space other than Local highlights the global toggle.
                    if(ToolsManager.Instance.activeSpace == ToolsManager.Space.Local)
                    {
                        SetToggleActive(localToggle);
                    }
                    else
                    {
                        SetToggleActive(globalToggle);
                    }
                    break;
            }
        }

        public override void HandleToggleClick(ToolGroupToggle toggle)
        {
            base.HandleToggleClick(toggle);

            if(toggle == globalToggle)
            {
                ToolsManager.Instance.SetActiveSpace(ToolsManager.Space.Global);
            }
            else if(toggle == localToggle)
            {
                ToolsManager.Instance.SetActiveSpace(ToolsManager.Space.Local);
            }
        }
    }

}
