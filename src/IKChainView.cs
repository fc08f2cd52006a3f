using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.ArticulationView;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using RTG;
using UnityEngine;

/// <summary>
/// Scene view of an IK chain: the target marker the chain's tip reaches for. In Configure mode it
/// is handled like any part; in Animate mode its move and rotate handles drag the target, which
/// solves the chain and jogs its joints. The chain's IK equivalents are built on entering Animate
/// mode and cleared on entering Configure mode.
/// </summary>
public class IKChainView : PartView
{
    private IKChain chain;
    private GameObject model;
    private BoxCollider boxCollider;

    private Gizmo ikMoveGizmo;
    private Gizmo ikRotateGizmo;

    public override void Configure(PartSpawnArguments arguments)
    {
        base.Configure(arguments);

        chain = part as IKChain;

        model = Instantiate(partSerializationDepot.ikTargetPrefab, modelParent.transform);
        model.transform.localPosition = Vector3.zero;
        model.transform.localRotation = Quaternion.identity;

        meshRenderers = model.GetComponentsInChildren<MeshRenderer>(true).ToList();
        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            if (meshRenderer.sharedMaterial == null)
            {
                meshRenderer.material = mat;
            }
        }

        boxCollider = model.AddComponent<BoxCollider>();
        boxCollider.size = new Vector3(0.25f, 0.25f, 0.25f);
        partColliders = new List<Collider>() { boxCollider };

        highlight.SetTargets(transform, meshRenderers.ToArray());
        UpdateColor();
        UpdateViewSize();

        // A chain spawned while animating gets its IK equivalent at once.
        if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
        {
            BuildEquivilent();
        }
    }

    /// <summary>
    /// Puts the target on the chain's tip, so it shows where the joints have taken the tip. The
    /// rotation follows the tip only when the chain matches the target's rotation. Does nothing for
    /// a chain without a tip.
    /// </summary>
    public void UpdatePositionToTarget()
    {
        if (chain == null || chain.TipPoint == null || chain.TipPoint.partView == null)
        {
            return;
        }

        Transform tip = chain.TipPoint.partView.transform;
        transform.position = tip.position;
        if (chain.matchTargetRotation)
        {
            transform.rotation = tip.rotation;
        }

        if (activeGizmo != null)
        {
            gizmosToTransformGizmo[activeGizmo].RefreshPositionAndRotation();
        }
    }

    private void BuildEquivilent()
    {
        if (IKManager.Instance == null || IKManager.Instance.GetIKEquivilent(chain) != null)
        {
            return;
        }
        if (chain.ValidateChain() == IKChain.ErrorState.None)
        {
            UpdatePositionToTarget();
            IKManager.Instance.BuildChainEquivilent(chain);
        }
    }

    public override void HandleEvent(BaseEvent baseEvent)
    {
        base.HandleEvent(baseEvent);

        if (baseEvent is UIEvent_SetModeAnimate)
        {
            BuildEquivilent();
            RefreshHandleForMode();
        }
        else if (baseEvent is UIEvent_SetModeConfigure)
        {
            // Clears every chain's equivalent; the views after the first find nothing left.
            if (IKManager.Instance != null)
            {
                IKManager.Instance.ClearAllChains();
            }
            ResetViewTransformToHomeTransform();
            RefreshHandleForMode();
        }
        else if (baseEvent is UIEvent_IKMatchRotationChanged matchRotationChanged)
        {
            if (matchRotationChanged.iKChain == chain)
            {
                UpdatePositionToTarget();
            }
        }
    }

    /// <summary>
    /// Each mode has its own handles, so a selected chain swaps them when the mode changes.
    /// </summary>
    private void RefreshHandleForMode()
    {
        HideHandle();
        if (isSelected && StudioSelectionManager.Instance.PartSelectionSet.CurrentSelection.Count == 1)
        {
            ShowHandle();
        }
    }

    protected override Gizmo GetDesiredGizmo()
    {
        if (EventsDispatcherManager.Instance.GetCurrentMode() != EventsDispatcherManager.Mode.Animate)
        {
            return base.GetDesiredGizmo();
        }

        switch (ToolsManager.Instance.activeTool)
        {
            case ToolsManager.Tool.Move:
                if (ikMoveGizmo == null)
                {
                    ikMoveGizmo = CreateIKGizmo(MonoSingleton<RTGizmosEngine>.Get.CreateMoveGizmo().Gizmo, ObjectTransformGizmo.Channels.Position);
                }
                return ikMoveGizmo;
            case ToolsManager.Tool.Rotate:
                if (ikRotateGizmo == null)
                {
                    ikRotateGizmo = CreateIKGizmo(MonoSingleton<RTGizmosEngine>.Get.CreateRotationGizmo().Gizmo, ObjectTransformGizmo.Channels.Rotation);
                }
                return ikRotateGizmo;
            default:
                return null;
        }
    }

    private Gizmo CreateIKGizmo(Gizmo gizmo, ObjectTransformGizmo.Channels channels)
    {
        IKTargetTransformGizmo targetGizmo = gizmo.AddBehaviour<IKTargetTransformGizmo>();
        targetGizmo.chain = chain;
        targetGizmo.SetTargetObject(gameObject);
        targetGizmo.SetTransformSpace(ToolsManager.Instance.GetActiveSpace());
        targetGizmo.SetTargetPivotObject(gameObject);
        targetGizmo.SetTransformChannelFlags(channels);
        gizmosToTransformGizmo.Add(gizmo, targetGizmo);

        // Like the part handles, it starts disabled and is enabled in the next LateUpdate.
        gizmo.SetEnabled(false);
        enableHackGizmo = gizmo;
        allCreatedGizmos.Add(gizmo);
        return gizmo;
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
        modelParent.transform.localScale = new Vector3(part.Size.x, part.Size.x, part.Size.x);
    }

    public override bool CanBeSelectedWhileAnimating()
    {
        return true;
    }
}
