/*
 * Makes gizmo moves, rotations and scales of a part update the part's stored home local position
 * and rotation. Each change is announced with a UIEvent_PartHomeLocalTransformChanged that carries
 * the earlier values. An edit to a locked part is refused and reported through the part's view.
 * While child lock is active, the children's world poses are recorded before the base transform
 * runs and restored afterwards. Children therefore stay in place in the world, and their home
 * local values are recomputed against the moved parent. Moves are blocked for IK chains that have
 * a tip point, and rotations for IK chains that are not the only item selected.
 */
using RTG;
using System.Collections.Generic;
using JalveVio.Bottango;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

public class PartTransformGizmo : ObjectTransformGizmo
{
    protected override void MoveObject(GameObject gameObject, Vector3 moveVector)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);

        // Returns silently, with no locked-edit notice and no event.
        if(part is IKChain && (part as IKChain).TipPoint != null)
        {
            //not allowed to move chains that have a target connected
            return;
        }

        if (part != null && part.Locked)
        {
            part.partView.HandleLockedEditAttempted();
            return;
        }

        List<Vector3> childStartPositions = new List<Vector3>();
        List<Quaternion> childStartRotations = new List<Quaternion>();

        // When the object is not a part, there are no children to keep, but the base move below
        // still moves the object.
        List<Part> childrenParts = part != null ? PartDepot.Instance.GetAllChildParts(part) : new List<Part>();
        if (ToolsManager.Instance.childLockActive)
        {
            foreach (Part childPart in childrenParts)
            {
                if (childPart.Locked)
                {
                    part.partView.HandleLockedEditAttempted();
                    return;
                }
                childStartPositions.Add( childPart.partView.transform.position);
                childStartRotations.Add(childPart.partView.transform.rotation);
            }
        }

        base.MoveObject(gameObject, moveVector);

        if (part != null)
        {
            // Only the old position is captured. The event's old rotation is read after the
            // update.
            Vector3 startLocalPos = part.HomeLocalPosition;

            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, part.HomeLocalRotation, startLocalPos));
        }

        if (ToolsManager.Instance.childLockActive)
        {
            for (int i = 0; i < childrenParts.Count; i++)
            {
                // Index i lines up with the recorded lists because both were filled from
                // childrenParts in the same order.
                Vector3 oldPos = childrenParts[i].HomeLocalPosition;
                Quaternion oldRot = childrenParts[i].HomeLocalRotation;
                // Restoring the world pose after the parent moved shifts the child's local values.
                // For example, a child at world x 3 under a parent moved from x 1 to x 2 goes from
                // local x 2 to local x 1.
                childrenParts[i].partView.transform.position = childStartPositions[i];
                childrenParts[i].partView.transform.rotation = childStartRotations[i];
                childrenParts[i].HomeLocalPosition = childrenParts[i].partView.transform.localPosition;
                childrenParts[i].HomeLocalRotation = childrenParts[i].partView.transform.localRotation;

                EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(childrenParts[i], oldRot, oldPos));
            }
        }
    }

    protected override void RotateObject(GameObject gameObject, Quaternion rotation, Vector3 rotationPivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);

        if (part != null && part.Locked)
        {
            part.partView.HandleLockedEditAttempted();
            return;
        }

        if (part is IKChain && StudioSelectionManager.Instance.PartSelectionSet.GetSingleSelectedItemIfOnlySelected() == null)
        {
            // can't allow multi selected rotation of ik chains because the tip rotation desireds couldn't actually be set and the IK equivlent will enter a error a state
            return;
        }

        List<Vector3> childStartPositions = new List<Vector3>();
        List<Quaternion> childStartRotations = new List<Quaternion>();

        List<Part> childrenParts = part != null ? PartDepot.Instance.GetAllChildParts(part) : new List<Part>();
        if (ToolsManager.Instance.childLockActive)
        {
            foreach (Part childPart in childrenParts)
            {
                // Recorded so that each child can be put back in its world pose after the parent
                // rotates about the pivot.
                childStartPositions.Add(childPart.partView.transform.position);
                childStartRotations.Add(childPart.partView.transform.rotation);
            }
        }

        base.RotateObject(gameObject, rotation, rotationPivot);

        if (part != null)
        {
            Vector3 startLocalPos = part.HomeLocalPosition;
            Quaternion startLocalRot = part.HomeLocalRotation;

            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, startLocalRot, startLocalPos));
        }

        if (ToolsManager.Instance.childLockActive)
        {
            for (int i = 0; i < childrenParts.Count; i++)
            {
                Vector3 oldPos = childrenParts[i].HomeLocalPosition;
                Quaternion oldRot = childrenParts[i].HomeLocalRotation;

                // Restores the child's world pose, then stores the resulting local values as its
                // new home transform.
                childrenParts[i].partView.transform.position = childStartPositions[i];
                childrenParts[i].partView.transform.rotation = childStartRotations[i];
                childrenParts[i].HomeLocalPosition = childrenParts[i].partView.transform.localPosition;
                childrenParts[i].HomeLocalRotation = childrenParts[i].partView.transform.localRotation;
                EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(childrenParts[i], oldRot, oldPos));
            }
        }
    }

    protected override void ScaleObject(GameObject gameObject, Vector3 scaleFactor, Vector3 scalePivot)
    {
        Part part = PartDepot.Instance.GetPart(gameObject);

        if(part != null)
        {
            Vector3 oldPos = part.HomeLocalPosition;
            Quaternion oldRot = part.HomeLocalRotation;

            // Only the part's view position is moved as if scaled. Size is scaled per axis, so a
            // size of (2, 1, 1) with a factor of (1.5, 1, 1) becomes (3, 1, 1).
            TransformEx.MoveAsIfScaled(part.partView.transform, scaleFactor, scalePivot);

            part.HomeLocalPosition = part.partView.transform.localPosition;
            part.HomeLocalRotation = part.partView.transform.localRotation;
            part.Size = Vector3.Scale(part.Size, scaleFactor);

            EventsManager.Instance.SendEvent(new UIEvent_PartHomeLocalTransformChanged(part, oldRot, oldPos));
        }
    }

    /// <summary>
    /// Returns the base class's _canBeginDrag flag unchanged.
    /// </summary>
    public override bool OnGizmoCanBeginDrag(int handleId)
    {
        return _canBeginDrag;
    }
}
