/*
 * Drives an articulation joint from a transform gizmo drag. On drag begin, if the joint belongs to
 * an anim-locked IK chain with no cached error, the chain's IK equivalent stops syncing with parts
 * and the joint's equivalent is held at its current movement. During the drag, move and rotate
 * turn the gizmo's unrotated amount into an absolute joint offset. In Animate mode or while
 * setting a target pose they send an instant, uncurved jog for the joint and for any chain joints
 * the solver moved; otherwise they rewrite the stored offset. draggedChain and iKJointEquivilent
 * carry the state from drag begin through the handlers to drag end.
 */
using RTG;
using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using CalveVan;
using static ArticulationJoint;

public class JointOffsetGizmo : ObjectTransformGizmo
{
    /// <summary>
    /// When true, drags jog the joint even outside Animate mode and send pose-eligible jog events
    /// instead of editing the offset.
    /// </summary>
    public bool settingTargetPose;
    /// <summary>
    /// Names the offset that ModifyOffset changes when a drag edits the joint's offset rather than
    /// jogging it.
    /// </summary>
    public OffsetType offsetToModify;
    public ArticulationJoint joint;

    /// <summary>
    /// Set on drag begin when a qualifying chain is found, updated while dragging, and read on drag
    /// end to widen the limits again.
    /// </summary>
    private IKJointEquivilent iKJointEquivilent;
    /// <summary>
    /// Non-null only from a drag begin that found a qualifying chain until drag end; a non-null
    /// value makes the move and rotate handlers run the IK solver and jog the other chain joints.
    /// </summary>
    private IKChain draggedChain;

    public override void OnGizmoDragBegin(int handleId)
    {
        base.OnGizmoDragBegin(handleId);

        //find if this joint is in an active IK chain. If so, setup the ik equivilent join for it
        //so we limit the joint to only it's current restrictions and syncronize moving the ik target
        //with the joint
        IKChain[] activeChains = PartDepot.Instance.GetParts<IKChain>().ToArray();
        // The first matching chain wins and the loop breaks, so a joint that sits in several
        // qualifying chains is tied to only one.
        for (int i = 0; i < activeChains.Length; i++)
        {
            if (activeChains[i].animLocked && activeChains[i].cachedErrorState == IKChain.ErrorState.None && activeChains[i].GetAllJointsFromRootToTip().Contains(joint))
            {
                JalveVio.Bottango.IKEquivilent iKEquivilent = IKManager.Instance.GetIKEquivilent(activeChains[i]);
                // Syncing stays off for the whole drag and is turned back on in OnGizmoDragEnd.
                iKEquivilent.SetSyncronizeWithParts(false);
                draggedChain = activeChains[i];
                iKJointEquivilent = iKEquivilent.GetJointEquivilentForJoint(joint);
                MovementDriverTarget currentTarget = joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget;
                // Narrows the joint equivalent to the joint's present movement so the solver keeps
                // it there; the drag handlers later move this restriction to each jogged value.
                iKJointEquivilent.RestrictLimitsToMovement(currentTarget.targetMovement);
                iKEquivilent.UpdateSolver();
                break;
            }
        }
    }

    public override void OnGizmoDragEnd(int handleId)
    {
        base.OnGizmoDragEnd(handleId);
        if (draggedChain != null)
        {
            // Turns syncing back on for the chain that was switched off in OnGizmoDragBegin.
            IKManager.Instance.GetIKEquivilent(draggedChain).SetSyncronizeWithParts(true);
            draggedChain = null;
            //restore the resticitons on the limits on the joint
        }

        if (iKJointEquivilent != null)
        {
            // Restores the joint equivalent's limits to its full offset range, undoing the
            // restriction set at drag begin and during the drag.
            iKJointEquivilent.SetLimitsToOffsetRange();
        }
    }

    protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);
        if (part is ArticulationJoint)
        {
            ArticulationJoint joint = part as ArticulationJoint;
            // The relative drag amount is negated for the negative-axis sliders, so it is always
            // measured along the joint's positive direction.
            float currentUnrotatedPos = Gizmo.DragInfo.RelativeUnrotatedOffset;

            if (Gizmo.DragHandleId == GizmoHandleId.NXSlider || Gizmo.DragHandleId == GizmoHandleId.NYSlider || Gizmo.DragHandleId == GizmoHandleId.NZSlider)
            {//negatave
                currentUnrotatedPos = -currentUnrotatedPos;
            }
            // Adding the offset for the current movement makes the value absolute. For example, a
            // current offset of 10 plus a drag of 2 gives 12.
            currentUnrotatedPos += (joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetOffsetForCurrentMovement();

            EventsDispatcherManager.Mode currentMode = EventsDispatcherManager.Instance.GetCurrentMode();
            if (currentMode == EventsDispatcherManager.Mode.Animate || settingTargetPose)
            {
                //do live jog
                float lerp = Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, currentUnrotatedPos);
                // Nothing is jogged or sent when the new movement is approximately the current
                // target, so a drag that leaves the value the same sends nothing.
                if (!Mathf.Approximately(lerp, (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
                {
                    IAnimatableDriverTarget draggedDriverTarget = (joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(lerp);
                    List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget> { draggedDriverTarget };
                    if (draggedChain != null)
                    {
                        //update the ik equivilent based off what we've jogged the joint to
                        iKJointEquivilent.RestrictLimitsToMovement(lerp);
                        IKManager.Instance.GetIKEquivilent(draggedChain).UpdateSolver();
                        driverTargets.AddRange(GetIKInfluencedTargets());
                    }

                    Jogger.JogParams jogParams = new Jogger.JogParams(driverTargets);
                    jogParams.curved = false;
                    jogParams.instant = true;
                    Jogger.SendJog(jogParams);

                    // The mode is read again here. Animate takes precedence over settingTargetPose
                    // when deciding which eligibility event goes out.
                    if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(driverTargets));
                    }
                    else if (settingTargetPose)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(driverTargets));
                    }
                }
            }
            else
            {
                // Outside Animate mode, and when no target pose is being set, the drag changes the
                // joint's stored offset instead of moving it live.
                joint.ModifyOffset(currentUnrotatedPos, offsetToModify);
                EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
            }
        }
    }

    protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);
        if (part is ArticulationJoint)
        {
            ArticulationJoint joint = part as ArticulationJoint;

            float currentUnrotatedRotation = Gizmo.DragInfo.RelativeUnrotatedRotation;

            // RotY joints have their drag rotation negated before the current offset is added;
            // every other axis uses the rotation unchanged.
            if(joint.axis == AxisType.RotY)
            {
                currentUnrotatedRotation = -currentUnrotatedRotation;
            }
            currentUnrotatedRotation += (joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetOffsetForCurrentMovement();

            EventsDispatcherManager.Mode currentMode = EventsDispatcherManager.Instance.GetCurrentMode();
            if (currentMode == EventsDispatcherManager.Mode.Animate || settingTargetPose)
            {
                //do live jog
                float lerp = Mathf.InverseLerp(joint.offsetMin, joint.offsetMax, currentUnrotatedRotation);
                //do a simple clamping because inverselerp extrapolates
                if (lerp > 1)
                {
                    lerp = 1;
                }
                if (lerp < 0)
                {
                    lerp = 0;
                }

                List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();
                IAnimatableDriverTarget draggedDriverTarget = null;
                // The dragged joint's own target is added only when its value changes, but the IK
                // block below still runs, so the other chain joints can be jogged on their own.
                if (!Mathf.Approximately(lerp, (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
                {
                    draggedDriverTarget = (joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(lerp);
                    
                    driverTargets.Add(draggedDriverTarget);
                    
                }

                if (draggedChain != null)
                {
                    //update the ik equivilent based off what we've jogged the joint to
                    iKJointEquivilent.RestrictLimitsToMovement(lerp);
                    IKManager.Instance.GetIKEquivilent(draggedChain).UpdateSolver();
                    driverTargets.AddRange(GetIKInfluencedTargets());
                }
                    
                // If nothing changed and no IK target moved, no jog and no event is sent.
                if (driverTargets.Count > 0)
                {
                    Jogger.JogParams jogParams = new Jogger.JogParams(driverTargets);
                    jogParams.curved = false;
                    jogParams.instant = true;
                    if (draggedDriverTarget != null)
                    {
                        // Only the dragged joint's target gets a zero duration; targets added from
                        // the IK solve keep their normal driver delay.
                        jogParams.targetDurationOverrides.Add(draggedDriverTarget, 0);//don't add in the driver delay for the direct target we're dragging
                    }
                    
                    Jogger.SendJog(jogParams);

                    if (EventsDispatcherManager.Instance.GetCurrentMode() == EventsDispatcherManager.Mode.Animate)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(driverTargets));
                    }
                    else if (settingTargetPose)
                    {
                        EventsManager.Instance.SendEvent(new UIEvent_PoseEligableJogBegan(driverTargets));
                    }
                }
            }
            else
            {
                joint.ModifyOffset(currentUnrotatedRotation, offsetToModify);
                EventsManager.Instance.SendEvent(new UIEvent_JointOffsetsChanged(joint));
            }
        }
    }

    /// <summary>
    /// Returns the base class's _canBeginDrag flag unchanged.
    /// </summary>
    public override bool OnGizmoCanBeginDrag(int handleId)
    {
        return _canBeginDrag;
    }

    /// <summary>
    /// Returns true if any serial controller is connected, waiting for a handshake, timed out on
    /// its handshake, or resetting. Returns false when there are no controllers.
    /// </summary>
    private bool IsOnline()
    {
        bool isOnline = false;
        SerialController[] boards = SerialCommsManager.Instance.GetAllControllers().ToArray();
        for (int i = 0; i < boards.Length; i++)
        {
            SerialControllerStatus status = SerialCommsManager.Instance.GetMetaDataForController(boards[i]).Status;
            if (status == SerialControllerStatus.Connected || 
                status == SerialControllerStatus.WaitingForHandshake ||
                status == SerialControllerStatus.HandshakeTimedOut ||
                status == SerialControllerStatus.Resetting)
            {
                isOnline = true;
            }
        }
        return isOnline;
    }

    /// <summary>
    /// Builds jog targets for each chain joint other than the dragged one whose solver-computed
    /// movement differs from its current target. It requires draggedChain to be set.
    /// </summary>
    private List<IAnimatableDriverTarget> GetIKInfluencedTargets()
    {
        List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();
        JalveVio.Bottango.IKEquivilent iKEquivilent = IKManager.Instance.GetIKEquivilent(draggedChain);

        ArticulationJoint[] joints = draggedChain.GetAllJointsFromRootToTip().ToArray();
        for (int i = 0; i < joints.Length; i++)
        {
            // The dragged joint is skipped because the caller adds or omits its own target.
            if (joints[i] != joint)
            {
                IKJointEquivilent jointEquivilent = iKEquivilent.GetJointEquivilentForJoint(joints[i]);
                float newMovement = jointEquivilent.GetTargetMovementForJoint();
                MovementDriverTarget movementTarget = joints[i].GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget;
                if (!Mathf.Approximately(newMovement, movementTarget.targetMovement))
                {
                    driverTargets.Add((joints[i].GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(newMovement));
                }
            }
        }

        return driverTargets;
    }
}
