/*
 * Part view for a pose mixer: it spawns the mixer's model prefab under modelParent and adds a box
 * collider sized from that prefab's canvas. Selection, color and expressed-target updates are
 * forwarded to the prefab's PoseMixerViewPrefab.
 */
using DG.Tweening;
using RTG;
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;
using UnityEngine.UI;

public class PoseMixerView : PartView
{
    private GameObject viewModel;
    private PoseMixerViewPrefab mixerView;
    protected BoxCollider boxCollider;

    private PoseMixer mixer;

    public override void Configure(
        PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        mixer = arguments.part as PoseMixer;

        viewModel = Instantiate(this.partSerializationDepot.poseMixerModelPrefab, modelParent.transform);

        // boxCollider and mixerView are assigned before mixerView.Configure, which ends by calling
        // UpdateColliderSize on the part's view and then needs both fields.
        boxCollider = viewModel.AddComponent<BoxCollider>();
        partColliders = new List<Collider>() { this.boxCollider };

        mixerView = viewModel.GetComponent<PoseMixerViewPrefab>();
        mixerView.Configure(part as PoseMixer);

        UpdateColor();
        UpdateColliderSize();
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Only Size.x is used, which scales the model uniformly and matches the single size field
        // reported below.
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
        UpdateColliderSize();
    }

    public void UpdateColliderSize()
    {
        Vector2 colliderSize = mixerView.GetColliderSize();
        // The collider takes the canvas rect's width and height, with a fixed depth of 1.
        boxCollider.size = new Vector3(colliderSize.x, colliderSize.y, 1);
    }


    internal void UpdateView(DimensionalMovementDriverTarget lastExpressedTarget)
    {
        mixerView.UpdateView(lastExpressedTarget);
    }

    public override void SetViewSelected()
    {
        base.SetViewSelected();
        mixerView.SetSelected();
    }

    public override void SetViewUnselected()
    {
        base.SetViewUnselected();
        mixerView.SetUnselected();
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    public override void UpdateColor()
    {
        // mixerView is null until Configure assigns it.
        if (mixerView != null)
        {
            foreach (var clearClickable in mixerView.colorizable)
            {
                clearClickable.SetColor(part.Color);
            }
        }
    }
}
