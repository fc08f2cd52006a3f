using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// Scene view of a motor: the motor model tinted with the part colour, and its horn turned to show
/// the motor's current movement. Movement 0 to 1 sweeps the horn across hornRange degrees centred
/// on hornOffset, turning about the model's up axis.
/// </summary>
public abstract class MotorView : PartView
{
    private const string HORN_NAME = "Horn";

    protected Motor motor;
    protected GameObject model;
    protected Transform horn;
    protected BoxCollider boxCollider;

    protected abstract GameObject GetModelPrefab();

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        motor = part as Motor;

        model = Instantiate(GetModelPrefab(), modelParent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        // The horn is the model's child named "Horn"; a model without one gets an empty pivot so
        // the movement still has a place to be shown.
        horn = model.transform.Find(HORN_NAME);
        if (horn == null)
        {
            horn = new GameObject(HORN_NAME).transform;
            horn.SetParent(model.transform, false);
        }

        meshRenderers = model.GetComponentsInChildren<MeshRenderer>(true).ToList();
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            if (meshRenderer.sharedMaterial == null)
            {
                meshRenderer.material = mat;
            }
        }

        boxCollider = model.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(0.4f, 0.4f, 0.4f);
        partColliders = new List<Collider>() { boxCollider };

        highlight.SetTargets(transform, meshRenderers.ToArray());
        UpdateColor();
        UpdateViewSize();

        if (motor.GetAnimatableDriver() != null)
        {
            UpdateModelMovement(motor.GetAnimatableDriver().GetCurrentTarget());
        }
    }

    /// <summary>
    /// Targets other than a movement target leave the horn where it is. Called by the motor's
    /// driver for every expressed target, which can come before Configure has built the model.
    /// </summary>
    public void UpdateModelMovement(IAnimatableDriverTarget target)
    {
        if (horn == null || !(target is MovementDriverTarget movementTarget))
        {
            return;
        }

        // Movement 0.5 points the horn at hornOffset; e.g. range 180 puts 0 at -90 and 1 at +90
        // degrees from it. Counter-clockwise horns turn the other way.
        float angle = (movementTarget.targetMovement - 0.5f) * motor.hornRange;
        if (!motor.hornClockwise)
        {
            angle = -angle;
        }
        horn.localRotation = Quaternion.Euler(0f, motor.hornOffset + angle, 0f);
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_MotorHornVisualConfigurationChanged hornChanged)
        {
            if (hornChanged.motor == motor && motor.GetAnimatableDriver() != null)
            {
                UpdateModelMovement(motor.GetAnimatableDriver().GetCurrentTarget());
            }
        }
    }

    public override void UpdateColor()
    {
        base.UpdateColor();
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            meshRenderer.material.SetColor("_Color", part.Color);
        }
    }

    public override int GetNumberOfSizeFields()
    {
        return 1;
    }

    protected override bool CanChangeSize()
    {
        return true;
    }

    public override void UpdateViewSize()
    {
        base.UpdateViewSize();
        // Uniform scale from Size.x alone, matching the single size field.
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }
}
