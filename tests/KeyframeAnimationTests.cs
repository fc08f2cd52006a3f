using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using UnityEngine;
using UnityEngine.EventSystems;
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

    [Fact]
    public void ATangentDraggedOnTheGraphTakesTheTimeItIsDraggedTo()
    {
        Servo servo = ServoClip();
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        panel.GetComponentInChildren<AnimationToolsPanel>().SetGraph(true);
        MovementKeyframe first = (MovementKeyframe)AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(servo).GetKeyframeFromFrame(0);
        StudioSelectionManager.Instance.KeyframeSelectionSet.SetSelection(first);
        EngineLoop.RunFrames(2);

        // Pressed 3 px off the first keyframe's out handle, dragged to the place of frame 15.
        GraphTrackHandlesView handles = panel.GetComponentInChildren<GraphTrackHandlesView>();
        Transform drawn = handles.transform.Find("selectionContainer");
        Vector2 handle = handles.GetAllCurrentHandleView().Single().GetHandlePositions(true, false).Item2.Value;
        float to = panel.GetComponentInChildren<TimeStampView>().GetRectTransformPositionFromFrame(15);
        handles.OnPointerDown(new PointerEventData(null) { position = drawn.TransformPoint(handle + new Vector2(3, 3)) });
        handles.OnBeginDrag(new PointerEventData(null));
        handles.OnDrag(new PointerEventData(null) { position = drawn.TransformPoint(new Vector2(to, handle.y)) });
        handles.OnEndDrag(new PointerEventData(null));

        Assert.Equal(500, first.OutTangent.X);
        Assert.Null(EngineLoop.LastException);
    }
}
