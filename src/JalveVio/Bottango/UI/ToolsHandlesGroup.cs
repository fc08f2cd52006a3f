/*
 * Toggle group for the View, Move, Rotate and Scale tools. A click sets the tool in ToolsManager
 * unless the group is locked, and the highlight follows ToolsManager.activeTool through
 * ToolChanged, which also locks the group for the two offset tools. The group hides tool toggles
 * by mode and selection. When a joint's offset target leaves Home, it forces the View tool and
 * keeps the previous tool in cachedTool until the target returns to Home or the selection changes
 * outside Animate mode.
 */
using UnityEngine;
using JalveVio.Core.Events;
using DG.Tweening;
using UnityEngine.UI;

namespace JalveVio.Bottango.UI
{
    public class ToolsHandlesGroup : ToolGroup
    {
        public ToolGroupToggle viewToggle;
        public ToolGroupToggle moveToggle;
        public ToolGroupToggle rotateToggle;
        public ToolGroupToggle scaleToggle;

        /// <summary>
        /// True during an indication and while an offset tool is active; while it is set, toggle
        /// clicks are ignored.
        /// </summary>
        public bool locked = false;

        /// <summary>
        /// Set when a non-Home offset edit forced the View tool; the next restore applies
        /// cachedTool once and clears this flag.
        /// </summary>
        bool shouldSetCached = false;
        ToolsManager.Tool cachedTool = ToolsManager.Tool.View;

        protected void Start()
        {
            toggles.Add(viewToggle);
            toggles.Add(moveToggle);
            toggles.Add(rotateToggle);
            toggles.Add(scaleToggle);
            // Runs after the toggles are added so the highlight and lock match whatever tool is
            // already active when the group starts.
            ToolChanged();

            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if(StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
            }
        }

        /// <summary>
        /// Outside Animate mode, a selection change shows the move, rotate and scale toggles again,
        /// whether or not the item is an ArticulationJoint, and applies any cached tool. In Animate
        /// mode only the scale toggle changes: it is hidden for an IKChain and shown otherwise.
        /// </summary>
        private void OnSelectionChanged(ISelectable selectedItem)
        {
            if(EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
            {
                if(selectedItem != null && selectedItem is ArticulationJoint)
                {
                    moveToggle.gameObject.SetActive(true);
                    rotateToggle.gameObject.SetActive(true);
                    scaleToggle.gameObject.SetActive(true);
                    if(shouldSetCached)
                    {
                        ToolsManager.Instance.SetActiveTool(cachedTool);
                        shouldSetCached = false;
                    }
                }
                else
                {
                    moveToggle.gameObject.SetActive(true);
                    rotateToggle.gameObject.SetActive(true);
                    scaleToggle.gameObject.SetActive(true);
                    if(shouldSetCached)
                    {
                        ToolsManager.Instance.SetActiveTool(cachedTool);
                        shouldSetCached = false;
                    }
                }
            }
            else
            {
                if(selectedItem != null && selectedItem is IKChain)
                {
                    scaleToggle.gameObject.SetActive(false);
                }
                else
                {
                    scaleToggle.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// OffsetMove and OffsetRotation reuse the move and rotate toggles but lock the group so a
        /// click can't switch away from them. A tool not listed here leaves both the highlight and
        /// the lock as they were.
        /// </summary>
        void ToolChanged()
        {
            switch(ToolsManager.Instance.activeTool)
            {
                case ToolsManager.Tool.View:
                    SetToggleActive(viewToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.Move:
                    SetToggleActive(moveToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.Rotate:
                    SetToggleActive(rotateToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.Scale:
                    SetToggleActive(scaleToggle);
                    locked = false;
                    break;
                case ToolsManager.Tool.OffsetMove:
                    SetToggleActive(moveToggle);
                    locked = true;
                    break;
                case ToolsManager.Tool.OffsetRotation:
                    SetToggleActive(rotateToggle);
                    locked = true;
                    break;
            }
        }

        /// <summary>
        /// Unlisted toggles fall through without changing the tool.
        /// </summary>
        public override void HandleToggleClick(ToolGroupToggle toggle)
        {
            if(locked)
            {
                return;
            }

            base.HandleToggleClick(toggle);
            if(toggle == viewToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
            }
            else if(toggle == moveToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Move);
            }
            else if(toggle == rotateToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Rotate);
            }
            else if(toggle == scaleToggle)
            {
                ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.Scale);
            }
        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            switch (baseEvent)
            {
                // Begin sets the lock and End clears it whatever the active tool is; the lock is
                // set again for an offset tool on the next ToolChanged.
                case JalveVio.Core.UI.UIEvent_BeginIndication e:
                    locked = true;
                    break;

                case JalveVio.Core.UI.UIEvent_EndIndication e:
                    locked = false;
                    break;

                case UIEvent_ToolChanged e:
                    ToolChanged();
                    break;

                // Configure mode shows the scale toggle and Animate mode hides it.
                case UIEvent_SetModeConfigure e:
                    scaleToggle.gameObject.SetActive(true);
                    break;

                case UIEvent_SetModeAnimate e:
                    scaleToggle.gameObject.SetActive(false);
                    break;

                // Editing anything other than the home offset hides the handles and forces the
                // View tool. The previous tool is cached and restored when the target returns to
                // Home.
                case UIEvent_JointSelectedOffsetChanged e:
                    if(e.jointOffsetTarget == ArticulationJoint.OffsetType.Home)
                    {
                        moveToggle.gameObject.SetActive(true);
                        rotateToggle.gameObject.SetActive(true);
                        scaleToggle.gameObject.SetActive(true);
                        if(shouldSetCached)
                        {
                            ToolsManager.Instance.SetActiveTool(cachedTool);
                            shouldSetCached = false;
                        }
                    }
                    else
                    {
                        moveToggle.gameObject.SetActive(false);
                        rotateToggle.gameObject.SetActive(false);
                        scaleToggle.gameObject.SetActive(false);
                        shouldSetCached = true;
                        // Read before the switch to View so that the cache holds the tool in use.
                        // Example: with Rotate active, a non-Home target caches Rotate and selects
                        // View, and a later Home target selects Rotate again.
                        cachedTool = ToolsManager.Instance.activeTool;
                        ToolsManager.Instance.SetActiveTool(ToolsManager.Tool.View);
                    }
                    break;
            }

            
        }
    }

}
