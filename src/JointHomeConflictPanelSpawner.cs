/*
 * Spawns and removes the joint home conflict panel as the part selection changes in Configure
 * mode. UpdateVisibility shows the panel when the single selected part is an articulation joint
 * whose motor link reports a home conflict, and hides it otherwise. When showing, it hands the
 * hierarchy spawner's clone to the panel so the panel can follow that panel's width. Three flags
 * coordinate the work: settingPose freezes visibility while a target pose is being set,
 * hideInProgress marks a hide that is still running, and reshowOnEndOfHide queues a show that
 * OnHideComplete performs once the hide finishes.
 */
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;

public class JointHomeConflictPanelSpawner : BaseMenuSpawner
{
    [SerializeField]
    private BaseMenuSpawner hierarchySpawner = null;

    bool hideInProgress = false;
    bool settingPose = false;
    bool reshowOnEndOfHide = false;

    protected override void Awake()
    {
        base.Awake();
        // The handler is subscribed in Awake and removed in OnDestroy. Removal checks the manager
        // for null first.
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
        // Selection changes outside Configure mode are ignored, so they neither show nor hide the
        // panel.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
        {
            UpdateVisibility(selectedItem as JalveVio.Bottango.Articulation.Part);
        }
    }

    private void UpdateVisibility(JalveVio.Bottango.Articulation.Part selectedItem)
    {
        // While a target pose is being set, selection changes leave the panel exactly as it is.
        if (settingPose)
        {
            return;
        }
        if (selectedItem != null && selectedItem is ArticulationJoint && (selectedItem as ArticulationJoint).motorLink != null && (selectedItem as ArticulationJoint).motorLink.HasHomeConflict())
        {
            if (!IsShown)
            {
                Show(true);
                // The hierarchy clone may be null. In that case the panel gets no hierarchy
                // transform and skips its width tracking.
                if (hierarchySpawner.GetClone() != null)
                {
                    (clone as JointHomeConflictPanel).SetHierarchyPanel((hierarchySpawner.GetClone().transform as RectTransform));
                }
            }
            else
            {
                // An already shown panel just refreshes its joint. If a hide is still running, a
                // reshow is queued for OnHideComplete instead.
                if (!hideInProgress)
                {
                    (clone as JointHomeConflictPanel).UpdateSelectedJoint();
                }
                else
                {
                    reshowOnEndOfHide = true;
                }
            }
        }
        else
        {
            if (IsShown)
            {
                hideInProgress = true;
                Hide(true);
            }
        }
    }

    protected override void OnHideComplete()
    {
        hideInProgress = false;
        if(reshowOnEndOfHide)
        {
            // The reshow happens only if an articulation joint is still the single selection at
            // the moment the hide completes.
            if(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() is ArticulationJoint)
            {
                Show(true);
                if (hierarchySpawner.GetClone() != null)
                {
                    (clone as JointHomeConflictPanel).SetHierarchyPanel((hierarchySpawner.GetClone().transform as RectTransform));
                }
            }
            // The flag is cleared whether or not the reshow took place.
            reshowOnEndOfHide = false;
        } 
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_SetModeConfigure 
            || baseEvent is UIEvent_HideTabCreate
            || baseEvent is UIEvent_JointMotorLinkChanged)
        {
            ISelectable selectedItem = StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected();
            // Outside Configure mode, or with no single selection, passing null hides the panel.
            if (selectedItem != null && EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Configure)
            {
                UpdateVisibility(selectedItem as JalveVio.Bottango.Articulation.Part);
            }
            else
            {
                UpdateVisibility(null);
            }
        }
        else if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            settingPose = true;
        }
        else if(baseEvent is UIEvent_EndSetTargetPose)
        {
            settingPose = false;
        }
    }
}
