using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Part view for a pose blend. It spawns the blend's canvas (slider or 2D dragger with its target
/// poses), keeps a box collider sized to that canvas, and makes the target poses selectable while
/// the blend is the single selection. While the dragger is held, the part's handle is put away.
/// </summary>
public class PoseBlendView : PartView
{
    private GameObject viewModel;
    private PoseBlendViewPrefab blendView;
    private BoxCollider boxCollider;

    private PoseBlend poseBlend;
    private bool wasSingleSelected = false;
    private bool draggerActive = false;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        poseBlend = arguments.part as PoseBlend;

        viewModel = Instantiate(partSerializationDepot.poseBlendModelPrefab, modelParent.transform);

        boxCollider = viewModel.AddComponent<BoxCollider>();
        partColliders = new List<Collider>() { boxCollider };

        blendView = viewModel.GetComponent<PoseBlendViewPrefab>();
        blendView.Configure(poseBlend);

        // Unsubscribed in OnDestroy; the manager may already be gone at shutdown.
        StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged += OnSinglePartSelection;

        UpdateColor();
        UpdateColliderSize();
    }

    protected override void OnDestroy()
    {
        if (StudioSelectionManager.Instance != null)
        {
            StudioSelectionManager.Instance.PartSelectionSet.onSingleItemSelectionChanged -= OnSinglePartSelection;
        }
        base.OnDestroy();
    }

    public void UpdateColliderSize()
    {
        RectTransform canvasRect = blendView.canvas.transform as RectTransform;
        Vector2 size = canvasRect != null ? canvasRect.rect.size : Vector2.one;
        boxCollider.size = new Vector3(size.x, size.y, 1);
    }

    internal void UpdateView(DimensionalMovementDriverTarget target, Dictionary<TargetPose, float> poseWeights)
    {
        blendView.UpdateView(target, poseWeights);
    }

    /// <summary>
    /// The handle would sit over the dragger and take its drags, so it is hidden until the drag
    /// ends.
    /// </summary>
    public void HandleDraggerBegan()
    {
        draggerActive = true;
        HideHandle();
    }

    public void HandleDraggerEnded()
    {
        draggerActive = false;
        if (isSelected && StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 1)
        {
            ShowHandle();
        }
    }

    protected override void ShowHandle()
    {
        if (draggerActive)
        {
            return;
        }
        base.ShowHandle();
    }

    /// <summary>
    /// The blend's target poses can be picked and the clear area clicked only while the blend is
    /// the single selection; moving the selection away drops its poses from the blend-target
    /// selection.
    /// </summary>
    private void OnSinglePartSelection(ISelectable selectedItem)
    {
        if (selectedItem == poseBlend)
        {
            blendView.RegisterAllPoseTargetViews();
            blendView.MakeClearClickable(true);
            wasSingleSelected = true;
        }
        else if (wasSingleSelected)
        {
            foreach (var weightPoint in poseBlend.weightPoints)
            {
                if (StudioSelectionManager.Instance.BlendTargetSelectionSet.ContainsSelectable(weightPoint.targetPose))
                {
                    StudioSelectionManager.Instance.BlendTargetSelectionSet.RemoveFromSelection(weightPoint.targetPose);
                }
            }
            blendView.DeregisterAllPoseTargetViews();
            blendView.MakeClearClickable(false);
            wasSingleSelected = false;
        }
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        blendView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        blendView.SetUnselected();
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Uniform scale from Size.x alone, matching the single size field.
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    public override void UpdateColor()
    {
        base.UpdateColor();
        if (blendView != null)
        {
            foreach (var colorizable in blendView.colorizable)
            {
                colorizable.SetColor(part.Color);
            }
        }
    }
}
