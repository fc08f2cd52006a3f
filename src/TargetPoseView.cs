/*
 * Shows a target pose as a camera-facing marker made from a prefab, and passes its colours,
 * selection fades and indication effects to the prefab's TargetPoseViewModel. The view listens for
 * single-item part selections. When the selected PoseBlend or PoseMixer refers to this pose, it
 * registers an adapter in the blend-target selection set, so the pose can be picked there without
 * becoming the selected part. Editor events hide the handle while a pose is being set and re-run
 * the blend check when poses are added to or removed from a blend.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.UI;

public class TargetPoseView : PartView
{
    private GameObject viewObject;
    private BoxCollider boxCollider;
    private TargetPoseViewModel poseViewModel;

    private TargetPose targetPose;

    public override void Configure(PartSpawnArguments arguments)
    {
        targetPose = arguments.part as TargetPose;

        viewObject = Instantiate(partSerializationDepot.targetPosePrefab, this.modelParent.transform);
        modelParent.gameObject.AddComponent<JalveVio.Ixdevia.UI.StudioBillboard>().target = CameraControl.Instance.GetCamera().transform;

        boxCollider = viewObject.AddComponent<BoxCollider>();

        // 50 × 50 matches the view model's base sizeDelta at Size.x 1. UpdateViewSize scales it by
        // the same factor.
        boxCollider.size = new Vector3(50f, 50f, 1f);

        partColliders = new List<Collider>() { boxCollider };

        poseViewModel = viewObject.GetComponent<TargetPoseViewModel>();
        poseViewModel.Configure(targetPose);

        // This handler is removed in OnDestroy, so the view is not called after it is destroyed.
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSinglePartSelection;

        base.Configure(arguments);
    }

    protected override void OnDestroy()
    {
        // The manager may already be gone during teardown, so it is checked before unsubscribing.
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSinglePartSelection;
        }
        base.OnDestroy();
    }

    private BlendTargetViewSelectableView blendTargetViewSelectable;

    /// <summary>
    /// Adapter that exposes this view to BlendTargetSelectionSet. Selecting through it changes only
    /// the view model's visuals, through SelectViaBlendTargetSelection and
    /// DeselectViaBlendTargetSelection, instead of the full part selection path.
    /// </summary>
    private class BlendTargetViewSelectableView : ISelectableView
    {
        public TargetPoseView poseView;

        public BlendTargetViewSelectableView(TargetPoseView poseView)
        {
            this.poseView = poseView;
        }

        public GameObject GetGameObject()
        {
            return poseView.gameObject;
        }

        public ISelectable GetSelectable()
        {
            return poseView.targetPose;
        }

        public void SetViewSelected()
        {
            poseView.SelectViaBlendTargetSelection();
        }

        public void SetViewUnselected()
        {
            poseView.DeselectViaBlendTargetSelection();
        }
    }

    /// <summary>
    /// A null or unrelated item fails both type checks and leaves shouldShowHandle false. This
    /// removes any registered adapter.
    /// </summary>
    private void OnSinglePartSelection(ISelectable selectedItem)
    {
        bool shouldShowHandle = false;

        if (selectedItem is PoseBlend)
        {
            foreach (var weightPoints in (selectedItem as PoseBlend).weightPoints)
            {
                if (weightPoints.targetPose == part)
                {
                    shouldShowHandle = true;
                    break;
                }
            }
        }
        // The mixer is checked only when no PoseBlend weight point has already matched this pose.
        if (!shouldShowHandle && selectedItem is PoseMixer)
        {
            foreach (var targetPose in (selectedItem as PoseMixer).targetPoses)
            {
                if (targetPose == part)
                {
                    shouldShowHandle = true;
                    break;
                }
            }
        }

        if (shouldShowHandle)
        {
            blendTargetViewSelectable = new BlendTargetViewSelectableView(this);
            StudioSelectionManager.Instance.BlendTargetSelectionSet.RegisterSelectableView(targetPose, blendTargetViewSelectable);
        }
        else
        {
            if (blendTargetViewSelectable != null)
            {
                StudioSelectionManager.Instance.BlendTargetSelectionSet.DeregisterSelectableView(targetPose, blendTargetViewSelectable);
                // The marker is unselected only when the pose is not itself a selected part, so a
                // directly selected pose keeps its selected look.
                if (!isSelected)
                {
                    SetViewUnselected();
                }
                blendTargetViewSelectable = null;
            }
        }
    }

    public override float GetZoomScale()
    {
        return 1.0f;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override bool HasUserFacingColor()
    {
        return true;
    }
    public override void HandleEvent(BaseEvent baseEvent)
    {
        if (baseEvent is UIEvent_BeginSetTargetPose)
        {
            HideHandle();
        }
        else if (baseEvent is UIEvent_EndSetTargetPose)
        {
            if (isSelected)
                ShowHandle();
        }
        else if (baseEvent is UIEvent_PoseBlendTargetPoseAdded
            || baseEvent is UIEvent_PoseBlendTargetPoseRemoved
            )
        {
            // The current single selection is re-evaluated, because the blend's list of poses has
            // changed.
            OnSinglePartSelection(StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected());
        }

        base.HandleEvent(baseEvent);
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();

        poseViewModel.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();

        poseViewModel.SetUnselected();
    }

    public void SelectViaBlendTargetSelection()
    {
        poseViewModel.SetSelected();
    }
    public void DeselectViaBlendTargetSelection()
    {
        // The selected visuals stay if the pose is still selected as a part.
        if (!StudioSelectionManager.Instance.PartSelectionSet.itemIsSelected(part))
        {
            poseViewModel.SetUnselected();
        }
    }

    public override void UpdateColor()
    {
        base.UpdateColor();

        // The pose colour becomes the view model's starting colour, which indication effects
        // return to.
        poseViewModel.UpdateStartingColor(targetPose.Color);
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();

        poseViewModel.UpdateSize();
        // The collider grows with Size.x: Size.x 2 gives a 100 × 100 × 1 box, matching the 100 ×
        // 100 sizeDelta that UpdateSize sets.
        boxCollider.size = new Vector3(50f * targetPose.Size.x, 50f * targetPose.Size.x, 1f);
    }

    #region indicatable View

    /// <summary>
    /// Each indication method runs the base behaviour first and then passes the same call to the
    /// view model.
    /// </summary>
    public override void SetValidIndicatable()
    {
        base.SetValidIndicatable();

        poseViewModel.SetValidIndicatable();
    }

    public override void SetInvalidIndicatable()
    {
        base.SetInvalidIndicatable();

        poseViewModel.SetInvalidIndicatable();
    }

    public override void ClearIndicatable(bool isIndicated)
    {
        base.ClearIndicatable(isIndicated);

        poseViewModel.ClearIndicatable(isIndicated);
    }

    #endregion
}
