/*
 * Shows one pose blend's weight points as a tree of subcells, adds target poses through part
 * indication, deletes selected ones with Delete or Backspace, and switches between one and two
 * blend dimensions. Adds and removes are broadcast as events, and HandleEvent updates the tree and
 * the empty-state placeholder from them, so every edit path updates the view the same way. Each
 * edit registers an undo command and then calls InitializePose with the driver's current target,
 * so the pose reflects the new blend setup.
 */
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Core.UI;
using UnityEngine;
using UnityEngine.UI;
using static PoseBlend;

public class PoseBlendCell : BaseMenu, ITreeViewViewProvider
{
    public PoseBlend poseBlend { get; private set; }
    public void Configure(PoseBlend poseBlend)
    {
        base.Configure();

        this.poseBlend = poseBlend;
        // The template stays inactive, so only its clones appear in the tree.
        cellTemplate.gameObject.SetActive(false);

        // This cell acts as the view factory, and tree selection goes through the blend-target
        // selection set.
        treeView.Configure(this, StudioSelectionManager.Instance.BlendTargetSelectionSet);
        treeView.SetCanDrag(false);

        if(poseBlend.weightPoints.Count > 0)
        {
            emptyTemplate.gameObject.SetActive(false);
            foreach (var weightPoint in poseBlend.weightPoints)
            {
                treeView.AddItem(new PoseBlendSubcellDataItem(weightPoint));
            }
        }
        else
        {
            emptyTemplate.gameObject.SetActive(true);
        }

        // Index 0 is one dimension and 1 is two; without notify, loading the blend does not
        // trigger the dropdown's listeners.
        dimensionsDropdown.SetValueWithoutNotify(poseBlend.blendDimensions == BlendDimensions.OneDimension ? 0 : 1);
    }

    [SerializeField] GameObject emptyTemplate;

    [SerializeField] TonicTreeView treeView;
    [SerializeField] TonicTreeViewItemView cellTemplate;

    [SerializeField] JalveVioButton addPoseButton;
    [SerializeField] TMP_Dropdown dimensionsDropdown;

    public TonicTreeViewItemView CreateViewForItem(ITreeViewItemData item)
    {
        // The template is activated only for the Instantiate call, so the clone copies an active
        // state while the template itself stays hidden.
        cellTemplate.gameObject.SetActive(true);

        GameObject newCell = GameObject.Instantiate(cellTemplate.gameObject);

        cellTemplate.gameObject.SetActive(false);

        return newCell.GetComponent<TonicTreeViewItemView>();
    }

    public void AddTargetPose()
    {
        StudioSelectionManager.Instance.BlendTargetSelectionSet.ClearSelection();

        //disallow our current targets
        List<TargetPose> availablePoses = PartDepot.Instance.GetParts<TargetPose>();

        // Poses used by any pose blend are excluded, not only those in this blend.
        foreach (var blend in PartDepot.Instance.GetParts<PoseBlend>())
        {
            foreach (var weightPoint in blend.weightPoints)
            {
                if (availablePoses.Contains(weightPoint.targetPose))
                {
                    availablePoses.Remove(weightPoint.targetPose);
                }
            }
        }

        List<ISelectable> indicactionTargets = new List<ISelectable>();
        foreach (var pose in availablePoses)
        {
            indicactionTargets.Add(pose);
        }

        // The add button stays disabled while the indication runs; both the hint's Cancel and
        // OnIndication turn it back on.
        addPoseButton.desiredInteractableState = false;

        StudioSelectionManager.Instance.PartSelectionSet.BeginIndication(indicactionTargets, OnIndication, false);
        HintData hintData = new HintData("Select a Target Pose", "Select a target pose to add to this blend.", "Cancel",
            () => 
            {
                StudioSelectionManager.Instance.PartSelectionSet.CancelIndication(true); 
                addPoseButton.desiredInteractableState = true;
            });
        EventsManager.Instance.SendEvent(new UIEvent_ShowHint(hintData));
    }

    private void OnIndication(ISelectable selected)
    {
        // A null or non-pose pick skips the add but still ends the hint, re-enables the button and
        // re-poses.
        if (selected is TargetPose)
        {
            var newWeightPoint = poseBlend.AddTargetPose(selected as TargetPose);
            // AddTargetPose can return null, and then no event or undo command is produced.
            if (newWeightPoint != null)
            {
                EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseAdded(poseBlend, newWeightPoint, poseBlend.weightPoints.IndexOf(newWeightPoint)));
                // The undo command's first dictionary holds added points with their indices; the
                // second, for removed points, is empty here.
                StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend, new Dictionary<PoseBlendWeightPoint, int>() { { newWeightPoint, poseBlend.weightPoints.IndexOf(newWeightPoint) } }, new Dictionary<PoseBlendWeightPoint, int>()));
            }
        }

        EventsManager.Instance.SendEvent(new UIEvent_EndHint());
        addPoseButton.desiredInteractableState = true;
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public void ChangeDimensions(int val)
    {
        // Any value other than 0 selects two dimensions.
        poseBlend.blendDimensions = val == 0 ? BlendDimensions.OneDimension : BlendDimensions.TwoDimension;
        EventsManager.Instance.SendEvent(new UIEvent_PoseBlendChangedDimensions(poseBlend));
        StudioUndo.Instance.RegisterCommandState(new PoseBlendDimensionsChangedCommandState(poseBlend, poseBlend.blendDimensions));
        poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
    }

    public void Update()
    {
        // Key presses are ignored while a text field has focus, so Backspace while typing does not
        // delete poses.
        if (!InputFieldSelectionHelper.AnyInputFieldSelected())
        {
            //if the user hits the delete key, and we have currently selected items, delete them
            if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
            {
                List<TargetPose> targetPosesDeleted = new List<TargetPose>();
                List<PoseBlendWeightPoint> weightPointsDeleted = new List<PoseBlendWeightPoint>();
                foreach (var selected in StudioSelectionManager.Instance.BlendTargetSelectionSet.CurrentSelection)
                {
                    var selectedWeightPoint = poseBlend.GetBlendWeightPointForPose(selected as TargetPose);
                    // Only selected poses that have a weight point in this blend are deleted;
                    // other selections are ignored.
                    if (selectedWeightPoint != null && poseBlend.weightPoints.Contains(selectedWeightPoint))
                    {
                        weightPointsDeleted.Add(selectedWeightPoint);
                        targetPosesDeleted.Add(selected as TargetPose);
                    }
                }

                if (targetPosesDeleted.Count > 0)
                {
                    // Indices are recorded before DeletePoses shifts the list. Deleting the points
                    // at 1 and 3 of five stores 1 and 3 for undo, not their later positions.
                    Dictionary<PoseBlendWeightPoint, int> deleteDictionary = new Dictionary<PoseBlendWeightPoint, int>();
                    foreach (var weightPoint in weightPointsDeleted)
                    {
                        if (poseBlend.weightPoints.Contains(weightPoint))
                        {
                            deleteDictionary.Add(weightPoint, poseBlend.weightPoints.IndexOf(weightPoint));
                        }
                    }

                    poseBlend.DeletePoses(targetPosesDeleted);
                    EventsManager.Instance.SendEvent(new UIEvent_PoseBlendTargetPoseRemoved(poseBlend, weightPointsDeleted));
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectables(StudioSelectionManager.Instance.BlendTargetSelectionSet.CurrentSelection);
                    StudioUndo.Instance.RegisterCommandState(new PoseBlendPosesChangedCommandState(poseBlend, new Dictionary<PoseBlendWeightPoint, int>(), deleteDictionary));
                    poseBlend.InitializePose(poseBlend.GetAnimatableDriver().GetCurrentTarget() as DimensionalMovementDriverTarget, true, false);
                }
            }
        }
    }    

    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_PoseBlendTargetPoseAdded addEvent)
        {
            if (addEvent.poseBlend == poseBlend)
            {
                // The subcell is inserted at the index carried by the event, so the tree order
                // matches weightPoints.
                treeView.AddItem(new PoseBlendSubcellDataItem(addEvent.weightPoint), null, addEvent.index);

                if (poseBlend.weightPoints.Count > 0)
                {
                    emptyTemplate.gameObject.SetActive(false);
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendTargetPoseRemoved removeEvent)
        {
            if (removeEvent.poseBlend == poseBlend)
            {
                // Fresh wrappers are built for removal; IsEquivilent compares weight point
                // references, so these wrappers match the rows already in the tree.
                List<ITreeViewItemData> list = new List<ITreeViewItemData>();
                foreach (var weightPoint in removeEvent.weightPoints)
                {
                    list.Add(new PoseBlendSubcellDataItem(weightPoint));
                }

                treeView.RemoveItems(list);

                // The placeholder returns only when the last weight point is gone.
                if (poseBlend.weightPoints.Count == 0)
                {
                    emptyTemplate.gameObject.SetActive(true);
                }
            }
        }
        else if (baseEvent is UIEvent_PoseBlendChangedDimensions dimensionUIEvent)
        {
            if (dimensionUIEvent.poseBlend == poseBlend)
            {
                dimensionsDropdown.SetValueWithoutNotify(dimensionUIEvent.poseBlend.blendDimensions == BlendDimensions.OneDimension ? 0 : 1);
            }
        }

        base.HandleEvent(baseEvent);
    }
}
