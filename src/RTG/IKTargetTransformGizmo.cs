/*
 * Transform gizmo for an IK chain target. While the target is dragged, it moves or rotates the
 * target, re-solves the chain and jogs each joint whose solved movement changed. Drag begin turns
 * off the IK equivalent's syncing with parts, and drag end turns it back on. Each of these steps
 * first checks the chain's cached error state and, on drag begin and on each move or rotate step,
 * shows a modal when the chain is misconfigured.
 */
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

namespace RTG
{
    public class IKTargetTransformGizmo : ObjectTransformGizmo
    {
        public IKChain chain;

        /// <summary>
        /// Fetched at drag begin and kept between drags; a drag that begins while the chain is in
        /// error leaves the previous value in place.
        /// </summary>
        private IKEquivilent iKEquivilent;

        public override void OnGizmoDragBegin(int handleId)
        {
            base.OnGizmoDragBegin(handleId);

            // On error it returns before fetching the equivalent, so syncing is not turned off for
            // this drag.
            if (chain.cachedErrorState != IKChain.ErrorState.None)
            {
                GenericModalData data = new GenericModalData(
                       "Unconfigured IK Chain",
                       "This IK Chain is not correctly configured. Edit it in \"Build\" mode to get it ready for animation.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));
                return;
            }

            iKEquivilent = IKManager.Instance.GetIKEquivilent(chain);
            if (iKEquivilent != null)
            {
                iKEquivilent.SetSyncronizeWithParts(false);
            }
        }

        public override void OnGizmoDragEnd(int handleId)
        {
            base.OnGizmoDragEnd(handleId);

            if (chain.cachedErrorState != IKChain.ErrorState.None)
            {
                return;
            }

            if (iKEquivilent != null)
            {
                iKEquivilent.SetSyncronizeWithParts(true);
            }
        }

        private bool ValidateChain()
        {
            if (chain.cachedErrorState != IKChain.ErrorState.None)
            {
                GenericModalData data = new GenericModalData(
                       "Unconfigured IK Chain",
                       "This IK Chain is not correctly configured. Edit it in \"Build\" mode to get it ready for animation.");
                EventsManager.Instance.SendEvent(new UIEvent_ShowGenericModal(data));                
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Validation runs on each move or rotate step, so a misconfigured chain shows the modal on
        /// every step and the target does not move.
        /// </summary>
        protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
        {
            if (!ValidateChain())
            {
                return;
            }
            base.MoveObject(gameObject, moveVector);
            // Runs after the base move, so the solver uses the target's new transform.
            SolveIKAndJog();
        }
        protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
        {
            if (!ValidateChain())
            {
                return;
            }
            base.RotateObject(gameObject, rotation, rotationPivot);
            SolveIKAndJog();
        }

        private void SolveIKAndJog()
        {          
            if(iKEquivilent == null)
            {
                return;
            }

            iKEquivilent.UpdateSolver();

            List<IAnimatableDriverTarget> driverTargets = new List<IAnimatableDriverTarget>();          
            // A joint is jogged only when its solved movement differs from its driver's current
            // target by more than Mathf.Approximately's tolerance.
            foreach (ArticulationJoint joint in chain.GetAllJointsFromRootToTip())
            {
                float targetMovement = iKEquivilent.GetJointEquivilentForJoint(joint).GetTargetMovementForJoint();
                if (!Mathf.Approximately(targetMovement, (joint.GetAnimatableDriver().GetCurrentTarget() as MovementDriverTarget).targetMovement))
                {
                    driverTargets.Add((joint.GetAnimatableDriver() as ArticulationJointAnimatableDriver).GetJogDriverTargetForMovement(targetMovement));
                }
            }

            // When no joint changed, neither the jog nor the keyframe-eligible event is sent;
            // otherwise both carry the same target list, and the jog is instant and not curved.
            if (driverTargets.Count > 0)
            {
                Jogger.SendJog(new Jogger.JogParams(driverTargets) { curved = false, instant = true });
                EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(driverTargets));
            }
        }
        public override bool OnGizmoCanBeginDrag(int handleId)
        {
            // Returns the inherited _canBeginDrag flag unchanged.
            return _canBeginDrag;
        }
    }
}
