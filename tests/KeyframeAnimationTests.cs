using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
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

        Undo();
        Assert.Null(track.GetKeyframeFromFrame(15));
    }

    [Fact]
    public void AKeyframeAndATangentDraggedOnTheGraphLandOnTheFrameTheyAreDroppedAt()
    {
        Servo servo = ServoClip();
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        panel.GetComponentInChildren<AnimationToolsPanel>().SetGraph(true);
        EngineLoop.RunFrames(2);
        BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(servo);
        MovementKeyframe first = (MovementKeyframe)track.GetKeyframeFromFrame(0);
        MovementKeyframe second = (MovementKeyframe)track.GetKeyframeFromFrame(30);

        // Where the row draws the keyframes of frames 0 and 30; frame 15 lies halfway, 45 half as
        // far again.
        ConsolidatedTrackKeyframesView row = panel.GetComponentInChildren<ConsolidatedGraphTrackKeyframesView>();
        ConsolidatedTrackKeyframesImageBuilder keys = row.GetComponentInChildren<ConsolidatedTrackKeyframesImageBuilder>();
        Vector3 Drawn(int key)
        {
            UIVertex corner = default, opposite = default;
            keys.mesh.PopulateUIVertex(ref corner, key * 4);
            keys.mesh.PopulateUIVertex(ref opposite, key * 4 + 2);
            return keys.transform.TransformPoint((corner.position + opposite.position) / 2);
        }
        Vector3 at0 = Drawn(0), at30 = Drawn(1);
        Vector3 At(int frame) => Vector3.LerpUnclamped(at0, at30, frame / 30f);
        void Drag(Vector3 from, Vector3 to)
        {
            Input.mousePosition = from;
            row.clickHandler.OnPointerDown(new PointerEventData(null) { position = from });
            row.clickHandler.OnBeginDrag(new PointerEventData(null) { position = from });
            row.clickHandler.OnDrag(new PointerEventData(null) { position = to });
            row.clickHandler.OnEndDrag(new PointerEventData(null) { position = to });
            row.clickHandler.OnPointerUp(new PointerEventData(null) { position = to });
            EngineLoop.RunFrames(2);
        }

        // The first keyframe clicked shows its handles; its out handle, pressed 3 px off where it
        // is drawn, is dropped at frame 15.
        Drag(at0, at0);
        GraphTrackHandlesView handles = row.GetComponentInChildren<GraphTrackHandlesView>();
        Vector3 handle = handles.transform.Find("selectionContainer").TransformPoint(handles.GetAllCurrentHandleView().Single().GetHandlePositions(true, false).Item2.Value);
        Drag(handle + new Vector3(3, 3, 0), new Vector3(At(15).x, handle.y, 0));
        Assert.Equal(500, first.OutTangent.X);

        Drag(at30, At(45));
        Assert.Equal(45, second.Frame);
        Assert.Null(EngineLoop.LastException);
    }
}
