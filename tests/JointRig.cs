using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// A studio started on a temp data folder, and the steps a user takes on a joint: spawning parts
/// as the create cells do, linking a motor as the joint's motor cell does, moving the playhead and
/// jogging the joint in Animate mode as the joint's track cell does.
/// </summary>
public abstract class JointRig : SceneTest
{
    protected JointRig()
    {
        StartStudio();
    }

    /// <summary>
    /// A joint over an arm, driven by a servo, with the studio in Animate mode.
    /// </summary>
    protected static ArticulationJoint AnimatedJoint(out Servo servo)
    {
        StructureCube arm = Spawn(new StructureCube());
        servo = Spawn(new Servo());
        ArticulationJoint joint = Spawn(new ArticulationJoint());
        PartDepot.Instance.ReparentPart(arm, joint);
        new MotorJointLink(joint, servo).RegisterWithJointAndMotor();
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
        return joint;
    }

    protected static void SetFrame(int frame)
    {
        EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame, false));
        EngineLoop.RunFrames(2);
    }

    protected static void Jog(ArticulationJoint joint, float movement)
    {
        List<IAnimatableDriverTarget> targets = new List<IAnimatableDriverTarget> { new MovementDriverTarget(joint.GetAnimatableDriver(), movement) };
        Jogger.SendJog(targets);
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(targets));
        EngineLoop.RunFrames(2);
    }
}
