/*
 * Shows and hides the motor status panel as the part selection changes, but only in configure
 * mode. A selected Motor or EventCaster shows the panel, or refreshes it if it is already shown,
 * and links it to the hierarchy panel's clone. Any other selection starts a hide. A motor selected
 * while a hide is still running is kept as a request to show again, and OnHideComplete handles it.
 * While a target pose is being set, visibility changes are ignored.
 */
using JalveVio.Core;
using UnityEngine;
using UnityEngine.Events;
using JalveVio.Bottango.Articulation;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

public class MotorStatusPanelSpawner : BaseMenuSpawner
{
    [SerializeField] private BaseMenuSpawner hierarchySpawner;

    /// <summary>
    /// True from the Hide call in UpdateVisibility until OnHideComplete runs.
    /// </summary>
    private bool hideInProgress;
    /// <summary>
    /// Set when a motor is selected during a hide, so the panel is shown again after the hide
    /// finishes.
    /// </summary>
    private bool reshowOnEndOfHide;
    /// <summary>
    /// True between UIEvent_BeginSetTargetPose and UIEvent_EndSetTargetPose.
    /// </summary>
    private bool settingPose;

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
        // Selection changes outside configure mode leave the panel as it is.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
        {
            UpdateVisibility(selectedItem as Part);
        }
    }

    private void UpdateVisibility(Part selectedItem)
    {
        if (settingPose)
            return;

        if (selectedItem != null)
        {
            if (selectedItem is Motor || selectedItem is EventCaster)
            {
                if (!IsShown)
                {
                    Show();
                    // If the hierarchy clone does not exist yet, the panel finds the hierarchy
                    // panel itself in its Update.
                    if (hierarchySpawner.GetClone() != null)
                    {
                        (clone as MotorStatusPanel).SetHierarchyPanel(hierarchySpawner.GetClone().transform as RectTransform);
                    }
                }
                else
                {
                    if (!hideInProgress)
                    {
                        (clone as MotorStatusPanel).UpdateSelectedMotor();
                    }
                    else
                    {
                        // A panel that is animating out cannot be refreshed, so showing it again
                        // is deferred until the hide completes.
                        reshowOnEndOfHide = true;
                    }
                }

                return;
            }
        }

        // Reached for no selection, for a non-Part item (whose cast yields null), or for a part
        // that is neither a Motor nor an EventCaster.
        if (IsShown)
        {
            hideInProgress = true;
            Hide();
        }
    }

    protected override void OnHideComplete()
    {
        hideInProgress = false;
        
        if(reshowOnEndOfHide)
        {
            // The panel is shown again only if the single selection is still a Motor when the hide
            // ends.
            if(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is Motor)
            {
                Show();
                if (hierarchySpawner.GetClone() != null)
                {
                    (clone as MotorStatusPanel).SetHierarchyPanel(hierarchySpawner.GetClone().transform as RectTransform);
                }
            }
            reshowOnEndOfHide = false;
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        switch (baseEvent)
        {
            case UIEvent_SetModeConfigure _:
            case UIEvent_HideTabCreate _:
                ISelectable singleSelection = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
                // Outside configure mode, or with no single selection, null is passed, which hides
                // the panel.
                if (singleSelection != null && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
                    UpdateVisibility(singleSelection as Part);
                else
                    UpdateVisibility(null);
                break;
            case UIEvent_BeginSetTargetPose _:
                settingPose = true;
                break;
            case UIEvent_EndSetTargetPose _:
                settingPose = false;
                break;
            case UIEvent_ShowTabCreate _:
                Hide();
                break;
        }
    }
}
