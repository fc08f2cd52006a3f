using JalveVio.Bottango.Articulation;
using Xunit;

public class KeyframeAnimationTests : JointRig
{
    [Fact]
    public void JoggingAJointInAnimateModeKeysItsTrackAtThePlayhead()
    {
        ArticulationJoint joint = AnimatedJoint(out _);
        Jog(joint, 0f);
        SetFrame(15);
        Jog(joint, 0.6f);
        // A second jog on a keyed frame changes that keyframe instead of adding one.
        Jog(joint, 1f);

        BotAnimationClip clip = AnimationManager.Instance.selectedAnimationClip;
        BotAnimationTrack track = Assert.Single(clip.animationTracks);
        Assert.Same(joint, track.animatable);
        Assert.Equal(2, track.GetKeyframeCount());
        Assert.Equal(1f, (track.GetKeyframeFromFrame(15) as MovementKeyframe).Movement);
        float Target(long ms) => (track.GetDriverTarget(ms) as MovementDriverTarget).targetMovement;
        Assert.Equal(0f, Target(0));
        Assert.Equal(0.5f, Target(250), 2);
        Assert.InRange(Target(100), 0.01f, Target(250));
        Assert.Equal(1f, Target(2000));

        StudioUndo.Instance.Undo();
        Assert.Null(track.GetKeyframeFromFrame(15));
    }
}
