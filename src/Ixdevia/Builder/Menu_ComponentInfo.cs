/*
 * Info panel for a selected component, showing its name, location and description. Configure
 * writes the first component directly. After that, clicks, group selections and parts-list clicks
 * go through UpdateDetails, which starts the "trans" transition and swaps the text when the
 * animation event of that name fires. componentForTransition always holds the latest request, and
 * lastSetComponent suppresses repeats. transitionInProgress is cleared when the "InfoTrans" clip
 * ends; while it is set, new requests write the text straight away.
 */
using TMPro;
using JalveVio.Core.CoreAnimation;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class Menu_ComponentInfo : BaseMenuBuilder, IAnimationEventResponder_Event, IAnimationEventResponder_Ended
    {
        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private TextMeshProUGUI locationText;
        [SerializeField]
        private TextMeshProUGUI descriptionText;

        private SelectableComponentDetails componentForTransition;
        private SelectableComponentDetails lastSetComponent;
        /// <summary>
        /// True from the start of a transition until the InfoTrans clip ends.
        /// </summary>
        private bool transitionInProgress = false;

        public void Configure(SelectableComponentDetails selectableComponentDetails)
        {
            UpdateView(selectableComponentDetails);
            lastSetComponent = selectableComponentDetails;

            // Subscribed here so the panel follows selections from the moment it is configured.
            // OnDestroy detaches these handlers when the hide completes and destroys the object.
            Event_SelectableComponentClick.onEventFired += OnComponentClick;
            Event_SelectableComponentGroupSelection.onEventFired += OnGroupSelection;
            Event_SelectableComponentChapterListClick.onEventFired += OnChapterPartClick;
        }

        public override void OnDestroy()
        {
            Event_SelectableComponentClick.onEventFired -= OnComponentClick;
            Event_SelectableComponentGroupSelection.onEventFired -= OnGroupSelection;
            Event_SelectableComponentChapterListClick.onEventFired -= OnChapterPartClick;
            base.OnDestroy();
        }

        private void OnComponentClick(Event_SelectableComponentClickArguments args)
        {
            if (args.selectableComponent == null)
            {
                UpdateDetails(null);
            }
            else
            {
                UpdateDetails(args.selectableComponent.ComponentDetails);
            }
        }

        private void OnChapterPartClick(Event_SelectableComponentChapterListClickArguments args)
        {
            UpdateDetails(args.componentDetails);
        }


        private void OnGroupSelection(Event_SelectableComponentGroupSelectionArguments args)
        {
            if (args.components.Count == 0)
            {
                UpdateDetails(null);
                return;
            }
            //selects all matching types - if all components are not the same prefab type, ignore and do not show a menu
            SelectableComponentDetails componentType = args.components[0].ComponentDetails;
            for (int i = 1; i < args.components.Count; i++)
            {
                if (args.components[i].ComponentDetails != componentType)
                {
                    return;
                }
            }
            UpdateDetails(args.components[0].ComponentDetails);
        }

        void UpdateDetails(SelectableComponentDetails component)
        {
            if (component == null)
            {
                // A null selection leaves the text as it is but forgets the last component, so
                // selecting that same component again runs a new transition.
                lastSetComponent = null;
                return;
            }

            componentForTransition = component;
            // For example, with A showing, clicking A again returns here with no animation.
            if(lastSetComponent == componentForTransition)
            {
                return;
            }

            if (transitionInProgress)
            {
                // While a transition runs, the new text is written at once, and the later "trans"
                // event writes componentForTransition again, so the final text is always the
                // newest request. For example, with A shown, clicking B starts the transition;
                // clicking C before the event writes C, and the event then writes C again.
                UpdateView(componentForTransition);
            }
            else
            {
                transition.TransitionTo("trans");
                transitionInProgress = true;
            }
            lastSetComponent = componentForTransition;
        }

        void UpdateView(SelectableComponentDetails component)
        {
            nameText.text = component.componentName;
            locationText.text = component.locationDescription;
            descriptionText.text = component.componentDescription;
        }


        /// <summary>
        /// Called through IAnimationEventResponder_Event. Only the "trans" event swaps the text,
        /// using whichever component was requested last.
        /// </summary>
        public void OnAnimationEvent(AnimationClip clip, string animationEvent)
        {
            if(animationEvent == "trans")
            {
                UpdateView(componentForTransition);
            }
        }

        public void OnAnimationEnded(AnimationClip clip)
        {
            // Only the InfoTrans clip ends the transition; other clips leave the flag set.
            if(clip.name == "InfoTrans")
            {
                transitionInProgress = false;
            }
        }
    }
}
