/*
 * Shows and hides a bottom configuration panel as the selected part changes while the studio is in
 * Configure mode. Selection changes and a few mode events all lead into UpdateVisibility. That
 * method does one of three things: it shows the panel, refreshes it for the new part, or starts a
 * hide by sending a despawn event. A hide counts as in progress from that event until Hide runs. A
 * selection that arrives in between is remembered and replayed at the end of Hide. Subclasses
 * decide through ShouldBeShown whether the panel applies, and fill it through
 * UpdateCloneWithNewSelection.
 */
using UnityEngine;
using JalveVio.Core.Events;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;

namespace JalveVio.Core.UI
{
    public abstract class BottomConfigurationPanelSpawner : BaseMenuSpawner
    {

        /// <summary>
        /// Set when the despawn event is sent and cleared only in Hide; while it is set, a new
        /// selection is deferred instead of applied.
        /// </summary>
        protected bool hideInProgress = false;
        protected bool reshowOnEndOfHide = false;

        protected abstract bool ShouldBeShown();
        protected abstract void UpdateCloneWithNewSelection(Part selectedItem);


        protected override void Awake()
        {
            base.Awake();

            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSelectionChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (StudioSelectionManager.Instance != null)
            {
                StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSelectionChanged;
            }
        }

        private void OnSelectionChanged(ISelectable selectedItem)
        {
            if(EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
            {
                // A selected item that is not a Part becomes null here, which makes
                // UpdateVisibility hide the panel if it is shown.
                Part selectedPart = selectedItem as Part;
                UpdateVisibility(selectedPart);
            }
        }

        protected void UpdateVisibility(Part selectedItem)
        {
            if(selectedItem != null && ShouldBeShown())
            {
                if (!IsShown)
                {
                    Show();
                    // The spawned event carries the panel's rect height, read just after Show.
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, ((RectTransform)transform).rect.height));
                }
                else if (!hideInProgress) //if still hiding wait for hide to finish
                {
                    UpdateCloneWithNewSelection(selectedItem);
                }
                else
                {
                    reshowOnEndOfHide = true;
                }
            }
            else if(IsShown)
            {
                EventsManager.Instance.SendEvent(new UIEvent_TabContentFillDeSpawned(this));
                // The panel stays shown until Hide runs; only then are deferred selections
                // handled.
                hideInProgress = true;
            }
        }

        public override void Hide(bool animated = true)
        {
            base.Hide(animated);

            hideInProgress = false;
            if (reshowOnEndOfHide)
            {
                // The deferred reshow is checked against ShouldBeShown again, since the selection
                // may no longer qualify.
                if (ShouldBeShown())
                {
                    Show();
                    EventsManager.Instance.SendEvent(new UIEvent_TabContentFillSpawned(this, ((RectTransform)transform).rect.height));
                }

                reshowOnEndOfHide = false;
            }

        }

        public override void HandleEvent(BaseEvent baseEvent)
        {
            base.HandleEvent(baseEvent);

            if(baseEvent is UIEvent_SetModeConfigure || baseEvent is UIEvent_HideTabCreate 
                || baseEvent is UIEvent_EndMotorSynchronization)
            {
                // With no single selection, or in any mode other than Configure, the panel is
                // hidden.
                ISelectable item = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
                if(item != null && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
                {
                    Part selectedPart = item as Part;
                    UpdateVisibility(selectedPart);
                }
                else
                {
                    UpdateVisibility(null);
                }
            }
        }

    }
}
