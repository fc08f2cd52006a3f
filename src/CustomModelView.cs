/*
 * Shows an imported custom model as a selectable part. UpdateMesh clears the model parent and asks
 * the model manager for a fresh clone. It reparents that clone and rebuilds the renderer list,
 * material cache, mesh-filter map, highlight targets and colliders. If no clone comes back, it
 * flags the model connection as lost. UpdateColor either restores the cached imported materials or
 * swaps in the shared part material tinted with the part color, and it does nothing until the
 * cache has been built. In ModelSolo mode the view supplies its own move gizmo, created once and
 * then reused.
 */
using RTG;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.UI;
using UnityEngine;

public class CustomModelView : StructureView
{
    /// <summary>
    /// Holds each renderer's imported materials, captured at load, so UpdateColor can restore them
    /// after tinting has replaced them.
    /// </summary>
    private Dictionary<MeshRenderer, Material[]> cachedMaterials = new Dictionary<MeshRenderer, Material[]>();
    /// <summary>
    /// Keyed by the renderer's GameObject and used to find the mesh for each generated
    /// MeshCollider.
    /// </summary>
    Dictionary<GameObject, MeshFilter> meshFilters = new Dictionary<GameObject, MeshFilter>();

    private CustomModel customModel;
    /// <summary>
    /// Gates UpdateColor. It is false from the start of UpdateMesh until the caches are filled, and
    /// stays false if no clone is found.
    /// </summary>
    private bool materialsCached = false;

    private RTG.MoveGizmo modelSoloGizmo;

    /// <summary>
    /// Set whenever the manager returns no clone for the model's path, and cleared after a
    /// successful load.
    /// </summary>
    public bool modelConnectionLost = false;

    public override int GetNumberOfSizeFields() {
        return 0;
    }

    public override void Configure(PartSpawnArguments arguments) {
        base.Configure(arguments);
        customModel = part as CustomModel;

        UpdateMesh();
    }

    public override void UpdateMesh() {
        // Every cache is reset before the old children are destroyed, so nothing keeps pointing at
        // destroyed renderers.
        materialsCached = false;
        cachedMaterials = new Dictionary<MeshRenderer, Material[]>();
        meshFilters = new Dictionary<GameObject, MeshFilter>();
        partColliders = new List<Collider>();
        meshRenderers = new List<MeshRenderer>();

        // The loop runs backwards because destroying a child shifts the indices of those after it.
        // DestroyImmediate removes the old model right away, so the GetComponentsInChildren call
        // below finds only the new clone.
        for (int i = modelParent.transform.childCount - 1; i >= 0; i--) {
            DestroyImmediate(modelParent.transform.GetChild(i).gameObject);
        }

        CustomModelHolder modelHolder = CustomModelManager.Instance.GetModelCloneWithPathOrigin(customModel.mediaPath, customModel.ModelInternalPath);

        if (modelHolder != null) {
            modelHolder.associatedGameobject.transform.SetParent(modelParent.transform);
            // The clone is placed exactly at the model parent's origin with no rotation.
            modelHolder.associatedGameobject.transform.localPosition = Vector3.zero;
            modelHolder.associatedGameobject.transform.localRotation = Quaternion.identity;

            List<MeshRenderer> newList = modelParent.GetComponentsInChildren<MeshRenderer>().ToList();

            meshRenderers = new List<MeshRenderer>();
            foreach (MeshRenderer renderer in newList) {
                // Models without an asset bundle path keep every renderer. Bundle models drop
                // renderers marked with SelectableComponentRendererIgnore.
                if (customModel.mediaPath.assetBundlePath == null || renderer.gameObject.GetComponent<SelectableComponentRendererIgnore>() == null) {
                    meshRenderers.Add(renderer);
                }
            }

            foreach (MeshRenderer renderer in meshRenderers) {
                // Reading renderer.materials gives per-renderer material instances, and these are
                // kept as the imported look.
                cachedMaterials.Add(renderer, renderer.materials);
                meshFilters.Add(renderer.gameObject, renderer.gameObject.GetComponent<MeshFilter>());
            }

            // The outline covers only the kept renderers.
            highlight.SetTargets(transform, meshRenderers.ToArray());
            highlight.outlineIndependent = false;
            materialsCached = true;

            base.UpdateMesh();

            partColliders = new List<Collider>();
            //Add colliders
            if (customModel.mediaPath.assetBundlePath == null) {
                foreach (MeshRenderer renderer in meshRenderers) {
                    MeshCollider collider = renderer.gameObject.AddComponent<MeshCollider>();
                    collider.sharedMesh = meshFilters[renderer.gameObject].mesh;
                    partColliders.Add(collider);
                }
            }
            else {
                List<Collider> fetchedColliders = modelParent.GetComponentsInChildren<Collider>().ToList();
                partColliders.AddRange(fetchedColliders);
            }

            modelConnectionLost = false;
        }
        else {
            // In this case the renderer list is still empty, so the highlight gets no targets,
            // IsEmpty returns true and UpdateColor returns early.
            modelConnectionLost = true;
            highlight.SetTargets(transform, meshRenderers.ToArray());
            UpdateColor();
        }
    }

    public void ScaleModelByFactor (float factorStrength) {
        // This multiplies the current scale, so calls compound. For example, 2 and then 0.5 brings
        // the scale back to where it started.
        modelParent.transform.localScale = modelParent.transform.localScale * factorStrength;
    }

    Vector3 cachePos;
    Quaternion cacheRot;

    /// <summary>
    /// Saves the model parent's world pose. EndPivotOffset restores it, undoing any movement of the
    /// model parent made between the two calls, so the calls must come in that order.
    /// </summary>
    public void PrepareForPivotOffset() {
        Debug.Log("unparent");
        cachePos = this.modelParent.transform.position;
        cacheRot = this.modelParent.transform.rotation;
    }

    public void EndPivotOffset() {
        Debug.Log("parent");
        this.modelParent.transform.position = cachePos;
        this.modelParent.transform.rotation = cacheRot;
    }

    public bool IsEmpty() {
        return meshRenderers.Count == 0;
    }

    public float GetCurrentModelScale() {
        // Reads only x, so a uniform scale is assumed. ScaleModelByFactor keeps a uniform scale
        // uniform.
        return modelParent.transform.localScale.x;
    }

    private void UpdateCollidersPosAndSize () {
        foreach (Collider collider in this.partColliders) {
            Bounds colliderBounds = meshFilters[collider.gameObject].mesh.bounds;
            (collider as BoxCollider).center = colliderBounds.center;
            (collider as BoxCollider).size = colliderBounds.size;
        }
    }

    public override void UpdateColor() {

        if (!materialsCached) {
            return;
        }

        // Refetches the cast in case this runs before Configure has stored it.
        if (customModel == null) {
            customModel = part as CustomModel;
        }

        if (highlight != null) {
            // The outline is the part color moved a quarter of the way to white. For example, red
            // (1,0,0) gives (1,0.25,0.25).
            highlight.outlineColor = Color.Lerp(this.part.Color, Color.white, 0.25f);
            highlight.UpdateMaterialProperties(false);
        }

        if (customModel.useImportedMaterial) {
            foreach (MeshRenderer renderer in meshRenderers) {
                renderer.materials = cachedMaterials[renderer];
            }
        }
        else {
            foreach (MeshRenderer renderer in meshRenderers) {
                // Each renderer gets a one-slot array holding the shared part material. It is then
                // tinted through renderer.material, which gives the renderer its own instance.
                renderer.materials = new Material[] { partSerializationDepot.mat };
                renderer.material.SetColor("_Color", this.part.Color);
            }
        }
    }

    public CustomModelHolder GetHolderForSpawnedModel() {
        // Returns null when no model has been spawned. Otherwise it wraps the first child, which
        // is the clone placed by UpdateMesh.
        if (modelParent.transform.childCount == 0) {
            return null;
        }

        return new CustomModelHolder(null, 0, modelParent.transform.GetChild(0).gameObject);
    }

    protected override Gizmo GetDesiredGizmo()
    {
        // Only ModelSolo mode uses the custom gizmo; every other mode falls back to the base
        // gizmo.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.ModelSolo) {

            Gizmo gizmo = RTGizmosEngine.Get.CreateGizmo();
            if (modelSoloGizmo == null) {
                modelSoloGizmo = gizmo.AddBehaviour<MoveGizmo>();

                // Hiding the plane sliders, greying the axes and setting drag sensitivity to zero
                // leaves arrows that look like a move gizmo but cannot drag the part.
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.XY, false);
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.YZ, false);
                modelSoloGizmo.LookAndFeel3D.SetDblSliderVisible(RTG.PlaneId.ZX, false);
                modelSoloGizmo.LookAndFeel3D.SetSliderLineType(RTG.GizmoLine3DType.Cylinder);
                modelSoloGizmo.LookAndFeel3D.SetCylinderSliderRadius(0.2f);
                modelSoloGizmo.LookAndFeel3D.SetSliderShadeMode(RTG.GizmoShadeMode.Lit);
                modelSoloGizmo.LookAndFeel3D.SetSliderCapShadeMode(RTG.GizmoShadeMode.Lit);

                modelSoloGizmo.LookAndFeel3D.SetAxisColor(0, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetAxisColor(1, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetAxisColor(2, Color.gray);
                modelSoloGizmo.LookAndFeel3D.SetHoveredColor(Color.gray);

                modelSoloGizmo.Settings3D.SetDragSensitivity(0);
                modelSoloGizmo.Use2DModeEnableHotkey = false;

                PartTransformGizmo transformGizmo = modelSoloGizmo.Gizmo.AddBehaviour<PartTransformGizmo>();
                transformGizmo.SetTargetObject(this.gameObject);
                transformGizmo.SetTransformSpace(GizmoSpace.Local);
                transformGizmo.SetTargetPivotObject(this.gameObject);
                // The transform gizmo is also barred from starting a drag or changing position,
                // and its space and pivot are bound to this part.
                transformGizmo.SetCanBeginDrag(false);
                transformGizmo.SetCanAffectPosition(false);

                // Registered in the inherited gizmo map and list like the other gizmos, and starts
                // disabled.
                gizmosToTransformGizmo.Add(modelSoloGizmo.Gizmo, transformGizmo);
                modelSoloGizmo.Gizmo.SetEnabled(false);
                enableHackGizmo = modelSoloGizmo.Gizmo;

                allCreatedGizmos.Add(modelSoloGizmo.Gizmo);
            }
            return modelSoloGizmo.Gizmo;
        }
        return base.GetDesiredGizmo();
    }

    public override void SetViewSelected() {
        base.SetViewSelected();
        // Uses a high-quality outline only while selected, and the fastest one otherwise.
        highlight.outlineQuality = HighlightPlus.QualityLevel.High;
    }

    public override void SetViewUnselected() {
        base.SetViewUnselected();
        highlight.outlineQuality = HighlightPlus.QualityLevel.Fastest;
    }
}
