using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;

/// <summary>
/// A studio started on a temp data folder, and the steps a user takes on a joint: a joint with its
/// arm and motor, moving the playhead and jogging the joint in Animate mode as the joint's track
/// cell does.
/// </summary>
public abstract class JointRig : SceneTest
{
    protected JointRig()
    {
        StartStudio();
    }

    /// <summary>
    /// A joint inserted over an arm through the create tab, driven by a servo picked through the
    /// joint's motor cell, with the studio in Animate mode.
    /// </summary>
    protected static ArticulationJoint AnimatedJoint(out Servo servo)
    {
        StructureCube arm = Spawn(new StructureCube());
        servo = Spawn(new Servo());
        Select(arm);
        ClickCreateCell<CreateCellInsertJoint>();
        Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<MotorLinkCell>().SelectMotor();
        Select(servo);
        EngineLoop.RunFrames(2);
        ClickModeTab(ModeTabs.ModeType.Animate);
        return (ArticulationJoint)PartDepot.Instance.GetPartParent(arm);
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
