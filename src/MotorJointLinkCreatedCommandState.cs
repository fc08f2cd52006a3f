/*
 * Records linking a motor to a joint so the link can be redone and undone. Apply drops any
 * previous link, registers the new one, points the moved tracks at the joint and announces the
 * change. Revert runs these steps in reverse order. It then restores the old link, or announces a
 * deletion when there was none.
 */
using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;

/// <summary>
/// Undo step for linking a motor to a joint, replacing oldLink (null when the joint had none).
/// relinkedTracks are the motor's tracks that the link moved over to the joint: undo hands them
/// back to the motor.
/// </summary>
public class MotorJointLinkCreatedCommandState : MotorCommandState
{
    public MotorJointLink newLink;
    public MotorJointLink oldLink;
    public List<BotAnimationTrack> relinkedTracks;

    public MotorJointLinkCreatedCommandState(MotorJointLink newLink, List<BotAnimationTrack> relinkedTracks, MotorJointLink oldLink)
    {
        this.newLink = newLink;
        this.oldLink = oldLink;
        // A null list becomes empty, so the loops and the Count check need no null test.
        this.relinkedTracks = relinkedTracks ?? new List<BotAnimationTrack>();
        target = newLink.articulationJoint;
        motor = newLink.motor;
    }

    public override void Apply()
    {
        if (oldLink != null)
        {
            oldLink.DeregisterWithJointAndMotor();
        }
        newLink.RegisterWithJointAndMotor();
        foreach (BotAnimationTrack track in relinkedTracks)
        {
            track.animatable = newLink.articulationJoint;
        }
        EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(newLink));
    }

    public override void Revert()
    {
        // Tracks go back to the motor before the link is deregistered, the reverse of Apply's
        // order.
        foreach (BotAnimationTrack track in relinkedTracks)
        {
            track.animatable = newLink.motor;
        }
        newLink.DeregisterWithJointAndMotor();
        if (oldLink != null)
        {
            oldLink.RegisterWithJointAndMotor();
            EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkChanged(oldLink));
        }
        else
        {
            // With no earlier link the joint ends up unlinked, so a deletion is announced rather
            // than a change.
            EventsManager.Instance.SendEvent(new UIEvent_JointMotorLinkDeleted(newLink.motor, newLink.articulationJoint));
        }
    }

    public override bool IsEquivilent()
    {
        // Relinking the same motor and joint with no moved tracks is equivalent; with no old link,
        // it never is.
        return oldLink != null && relinkedTracks.Count == 0 && oldLink.motor == newLink.motor && oldLink.articulationJoint == newLink.articulationJoint;
    }

    public override string GetName()
    {
        return "Motor Link Created";
    }
}
