/*
 * Renders one weight point as a tree row, with the pose name and x and y fields that move the
 * point within 0 to 1. The row takes its blend from the serialized parent PoseBlendCell, so that
 * cell must be configured before rows are built. Each accepted edit moves the point, broadcasts
 * the change and re-poses the blend. The row registers as the selectable view for its target pose,
 * deletes its own point, and hides the x field while the blend is one-dimensional.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using static PoseBlend;

public class PoseBlendSubcell : TonicTreeViewItemView, IEventResponder, ISelectableView
{
    [SerializeField] TextMeshProUGUI nameLabel;

    [SerializeField] StudioFloatInputField xMovementInput;
    [SerializeField] StudioFloatInputField yMovementInput;

    [SerializeField] PoseBlendCell poseBlendCell;

    [SerializeField] GameObject labels1D;
    [SerializeField] GameObject labels2D;

    PoseBlendWeightPoint weightPoint;
    PoseBlend poseBlend;

    /// <summary>
    /// Set by Configure; OnDestroy checks it because weightPoint is null until then.
    /// </summary>
    bool configured = false;

    protected void Awake()
    {
        // Registered in Awake so the row hears dimension changes; OnDestroy unregisters if the
        // events manager still exists.
        EventsManager.Instance.RegisterResponder(this, true);
    }

    protected void OnDestroy()
    {
        if (EventsManager.Instance != null)
        {
            EventsManager.Instance.RegisterResponder(this, false);
        }

        if (StudioSelectionManager.Instance != null && configured)
        {
            StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(weightPoint.targetPose, this);
        }
    }

    public override void Configure(TonicTreeViewItem item)
    {
        base.Configure(item);
        configured = true;

        this.weightPoint = (item.data as PoseBlendSubcellDataItem).weightPoint;
        this.poseBlend = poseBlendCell.poseBlend;

        //set slots
        nameLabel.text = this.weightPoint.targetPose.Name;

        //bind fields
        float lastInputedTextFloatX = (float)System.Math.Round(this.weightPoint.position.x, 2);
        xMovementInput.Configure(() => { return (float)System.Math.Round(this.weightPoint.position.x, 2); },
            (newPos) =>
            {
                // Out-of-range input is clamped, so 1.7 becomes 1 and -0.2 becomes 0.
                newPos = Mathf.Clamp(newPos, 0, 1);
                if (!Mathf.Approximately(lastInputedTextFloatX, newPos))
                {
                    poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, new Vector2(newPos, weightPoint.position.y));
                    EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlendWeightPoint>() { weightPoint }));
                    poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
                    lastInputedTextFloatX = (float)System.Math.Round(this.weightPoint.position.x, 2);
                }
            },
            () => { return new PoseBlendWeightPointModifiedCommandState(poseBlend, weightPoint, weightPoint.position); },
            (command, movement) => { (command as PoseBlendWeightPointModifiedCommandState).newPosition.x = movement; });

        xMovementInput.OnFocusEnd += () =>
        {
            // Leaving the field resyncs the stored value with the point's actual position.
            lastInputedTextFloatX = (float)System.Math.Round(this.weightPoint.position.x, 2);
        };

        float lastInputedTextFloatY = (float)System.Math.Round(this.weightPoint.position.y, 2);
        yMovementInput.Configure(() => { return (float)System.Math.Round(this.weightPoint.position.y, 2); },
            (newPos) =>
            {
                newPos = Mathf.Clamp(newPos, 0, 1);
                if (!Mathf.Approximately(lastInputedTextFloatY, newPos))
                {
                    poseBlend.ChangeWeightPointPosition(weightPoint.targetPose, new Vector2(weightPoint.position.x, newPos));
                    EventsManager.Instance.SendEvent(new UIEvent_PoseBlendWeightPointChanged(poseBlend, new List<PoseBlendWeightPoint>() { weightPoint }));
                    poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
                    lastInputedTextFloatY = (float)System.Math.Round(this.weightPoint.position.y, 2);
                }
            },
            () => { return new PoseBlendWeightPointModifiedCommandState(poseBlend, weightPoint, weightPoint.position); },
            (command, movement) => { (command as PoseBlendWeightPointModifiedCommandState).newPosition.y = movement; });

        yMovementInput.OnFocusEnd += () =>
        {
            lastInputedTextFloatY = (float)System.Math.Round(this.weightPoint.position.y, 2);
        };

        // The target pose is the selection key, the same one returned by GetSelectable and
        // released in OnDestroy.
        StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(weightPoint.targetPose, this);

        UpdateDimensionsVisability();
    }

    public void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_PoseBlendChangedDimensions dimensionUIEvent)
        {
            if (dimensionUIEvent.poseBlend == poseBlend)
            {
                UpdateDimensionsVisability();
            }
        }
    }

    public void HandleDelete()
    {
        List<TargetPose> targetPosesDeleted = new List<TargetPose>() { weightPoint.targetPose };
        List<PoseBlendWeightPoint> weightPointsDeleted = new List<PoseBlendWeightPoint>() { weightPoint };

        // The index is read before DeletePoses removes the point, so undo can restore it in place.
        var index = poseBlend.weightPoints.IndexOf(weightPoint);

        poseBlend.DeletePoses(targetPosesDeleted);
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, weightPointsDeleted));

        List<ISelectable> list = new List<ISelectable>() { weightPoint.targetPose };
        StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(list);
        StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend, new Dictionary<PoseBlendWeightPoint, int>(), new Dictionary<PoseBlendWeightPoint, int>() { { weightPoint, index } }));
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    private void UpdateDimensionsVisability()
    {
        if (poseBlend.blendDimensions == BlendDimensions.OneDimension)
        {
            labels1D.SetActive(true);
            labels2D.SetActive(false);
            // In one dimension only the y field stays editable.
            xMovementInput.gameObject.SetActive(false);
        }
        else
        {
            labels1D.SetActive(false);
            labels2D.SetActive(true);
            xMovementInput.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Selection highlighting does nothing for these rows.
    /// </summary>
    public void SetViewSelected() { }
    public void SetViewUnselected() { }
    public GameObject GetGameObject() { return gameObject; }
    public ISelectable GetSelectable() { return weightPoint.targetPose; }
}
