/*
 * Base view for event casters. Configure spawns the event prefab under the model parent and hands
 * it the caster. It then adds a thin box collider as the only part collider and makes the model
 * parent billboard toward the camera. Subclasses implement UpdateView to push a driver target into
 * the prefab, and selection changes are forwarded to the prefab as well.
 */
using System.Collections.Generic;
using JalveVio.Bottango.ArticulationView;
using UnityEngine;
using JalveVio.Core.UI;
using JalveVio.Bottango.UI;

public abstract class EventCasterView : PartView
{
    protected BoxCollider boxCollider;
    protected EventCasterViewPrefab casterView;

    public abstract void UpdateView(IAnimatableDriverTarget driverTarget);

    public override void Configure(PartSpawnArguments arguments) {
        base.Configure(arguments);

        GameObject modelObject = Object.Instantiate(partSerializationDepot.eventModelPrefab, modelParent.transform);

        casterView = modelObject.GetComponent<EventCasterViewPrefab>();
        casterView.Configure(part as EventCaster);

        boxCollider = modelObject.AddComponent<BoxCollider>();

        float scale = modelObject.transform.localScale.x;
        // Dividing by the prefab's x scale keeps the collider at 0.2 × 1 × 0.01 in model-parent
        // units. For example, at scale 0.5 the stored size is 0.4 × 2 × 0.02.
        boxCollider.size = new Vector3(0.2f / scale, 1f / scale, 0.01f / scale);
        partColliders = new List<Collider>() { boxCollider };

        modelParent.gameObject.AddComponent<JalveVio.Ixdevia.UI.StudioBillboard>().target = CameraControl.Instance.GetCamera().transform;
    }

    public override float GetZoomScale() {
        return 1;
    }

    public override int GetNumberOfSizeFields() {
        return 0;
    }

    public override bool HasUserFacingColor() {
        return false;
    }

    public override void SetViewSelected() {
        base.SetViewSelected();
        casterView.SetSelected();
    }

    public override void SetViewUnselected() {
        base.SetViewUnselected();
        casterView.SetUnselected();
    }

    public override bool CanBeSelectedWhileAnimating() { return true; }
}
