/*
 * Shows the component info menu while a single kind of component is selected. The selection can
 * come from a click in the scene, a group selection or a click in the chapter parts list. The menu
 * hides when the selection is cleared, the selection mixes kinds, a step is cleared or the chapter
 * ends. This spawner only spawns and configures the menu; once open, the menu follows later
 * selections through its own subscriptions.
 */
using UnityEngine;

namespace Ixdevia.Builder
{
    public class MenuSpawner_ComponentInfo : BaseMenuSpawnerBuilder
    {
        /// <summary>
        /// Base Awake is not called, so this spawner does not subscribe to app start; it neither
        /// clears its children nor shows at launch.
        /// </summary>
        protected override void Awake()
        {
            Event_SelectableComponentClick.onEventFired += OnSelectableClicked;
            Event_SelectableComponentGroupSelection.onEventFired += OnGroupSelection;
            Event_SelectableComponentChapterListClick.onEventFired += OnPartListSelection;
            Event_StepCompletedClear.onEventFired += OnStepClear;
            Event_EndChapter.onEventFired += OnChapterEnd;
        }
        /// <summary>
        /// Base OnDestroy is likewise skipped, matching the Awake above, which never added the
        /// app-start handler.
        /// </summary>
        protected override void OnDestroy()
        {
            Event_SelectableComponentClick.onEventFired -= OnSelectableClicked;
            Event_SelectableComponentGroupSelection.onEventFired -= OnGroupSelection;
            Event_SelectableComponentChapterListClick.onEventFired -= OnPartListSelection;
            Event_StepCompletedClear.onEventFired -= OnStepClear;
            Event_EndChapter.onEventFired -= OnChapterEnd;
        }

        private void OnStepClear(Event_StepCompletedClearArguments obj)
        {
            if (IsShown)
            {
                Hide();
            }
        }

        private void OnSelectableClicked(Event_SelectableComponentClickArguments args)
        {
            // A click on another component while the menu is already open does nothing here; the
            // open menu updates its own text.
            if (args.selectableComponent != null && !IsShown)
            {
                Show();
                (clone as Menu_ComponentInfo).Configure(args.selectableComponent.ComponentDetails);
            }
            else if (args.selectableComponent == null && IsShown)
            {
                Hide();
            }
        }

        private void OnGroupSelection(Event_SelectableComponentGroupSelectionArguments args)
        {
            // Every entry must share the first entry's ComponentDetails for the menu to show. For
            // example, a selection of A, A, B stops at index 2 and hides the menu, while A, A, A
            // shows it configured with A.
            if (args.components.Count > 0)
            {
                if(args.components[0] == null)
                {
                    //can happen if you select a servo in a frame where the servos are in the middle of deleting themselves
                    Debug.LogWarning("missing component!");
                    return;
                }
                SelectableComponentDetails componentType = args.components[0].ComponentDetails;
                for (int i = 1; i < args.components.Count; i++)
                {
                    if (args.components[i] == null)
                    {
                        //can happen if you select a servo in a frame where the servos are in the middle of deleting themselves
                        Debug.LogWarning("missing component!");
                        return;
                    }
                    if (args.components[i].ComponentDetails != componentType)
                    {
                        if (IsShown)
                        {
                            Hide();
                        }
                        return;
                    }
                }

                if (!IsShown)
                {
                    Show();
                    (clone as Menu_ComponentInfo).Configure(args.components[0].ComponentDetails);
                }
            }
            else if (args.components.Count == 0 && IsShown)
            {
                Hide();
            }
        }

        private void OnPartListSelection(Event_SelectableComponentChapterListClickArguments args)
        {
            // Opens the menu for the clicked list entry. If the menu is already open, it handles
            // the change itself.
            if (!IsShown)
            {
                Show();
                (clone as Menu_ComponentInfo).Configure(args.componentDetails);
            }
        }

        private void OnChapterEnd(Event_EndChapterArguments obj)
        {
            if (IsShown)
            {
                Hide();
            }
        }
    }
}
