using System.Collections.Generic;
using System.Linq;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using JalveVio.Ixdevia.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class KeyframeAnimationTests : JointRig
{
    /// <summary>
    /// Where the graphic draws the quad: its middle and its width.
    /// </summary>
    private static (Vector2 middle, float width) Drawn(Graphic graphic, int quad)
    {
        UIVertex corner = default, opposite = default;
        graphic.mesh.PopulateUIVertex(ref corner, quad * 4);
        graphic.mesh.PopulateUIVertex(ref opposite, quad * 4 + 2);
        Vector2 min = graphic.transform.TransformPoint(corner.position), max = graphic.transform.TransformPoint(opposite.position);
        return ((min + max) / 2, max.x - min.x);
    }

    /// <summary>
    /// The events the event system sends the row for a press at one point released at another.
    /// </summary>
    private static void Drag(ConsolidatedTrackKeyframesView row, Vector2 from, Vector2 to)
    {
        Input.mousePosition = from;
        row.clickHandler.OnPointerDown(new PointerEventData(null) { position = from, pressPosition = from });
        row.clickHandler.OnBeginDrag(new PointerEventData(null) { position = from, pressPosition = from });
        row.clickHandler.OnDrag(new PointerEventData(null) { position = to, pressPosition = from });
        row.clickHandler.OnEndDrag(new PointerEventData(null) { position = to, pressPosition = from });
        row.clickHandler.OnPointerUp(new PointerEventData(null) { position = to, pressPosition = from });
        EngineLoop.RunFrames(2);
    }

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

        // Where the row draws the keyframes of frames 0 and 30, at their values' height between
        // the graph's marks of 0 and 1; frame 15 lies halfway across, 45 half as far again.
        ConsolidatedTrackKeyframesView row = panel.GetComponentInChildren<ConsolidatedGraphTrackKeyframesView>();
        ConsolidatedTrackKeyframesImageBuilder keys = row.GetComponentInChildren<ConsolidatedTrackKeyframesImageBuilder>();
        Vector2 at0 = Drawn(keys, 0).middle, at30 = Drawn(keys, 1).middle;
        float At(int frame) => Mathf.LerpUnclamped(at0.x, at30.x, frame / 30f);
        Transform axis = panel.GetComponentInChildren<AnimationKeyframesView_Graph>().transform;
        Assert.Equal(0.9f, Mathf.InverseLerp(axis.Find("yMin").position.y, axis.Find("yMax").position.y, at30.y), 3);

        // A box over the band of values about 0.9, from before frame 0 to past frame 30, selects
        // the keyframe in it alone.
        Drag(row, new Vector2(at0.x - 20, at30.y + 10), new Vector2(At(45), at30.y - 10));
        Assert.Same(second, Assert.Single(StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection));

        // The first keyframe clicked shows its handles; its out handle, drawn as large as it is
        // hit and pressed 3 px off where it is drawn, is dropped at frame 15.
        Drag(row, at0, at0);
        (Vector2 handle, float width) = Drawn(row.GetComponentInChildren<ConsolidatedTrackHandleCellsView>(), 0);
        Assert.Equal(12, width, 3);
        // Its line runs from the keyframe to the handle, and the curve (drawn by the copy after the
        // lines' template) from the keyframe.
        Assert.InRange(Vector2.Distance(Drawn(row.GetComponentInChildren<OptimizedLineListRenderer>(), 0).middle, (at0 + handle) / 2), 0, 0.01f);
        Assert.InRange(Vector2.Distance(Drawn(row.GetComponentsInChildren<TrackLineImageBuilder>().Last(), 0).middle, at0), 0, 3);
        Drag(row, handle + new Vector2(3, 3), new Vector2(At(15), handle.y));
        Assert.Equal(500, first.OutTangent.X);

        // The second, dropped at frame 45 at the height it is drawn at, keeps its value.
        Drag(row, at30, new Vector2(At(45), at30.y));
        Assert.Equal(45, second.Frame);
        Assert.Equal(0.9f, second.Movement, 3);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void UndoingAKeyDraggedInTimeBringsBackItsNeighboursAutoHandle()
    {
        Servo servo = ServoClip();
        BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(servo);
        MovementKeyframe first = (MovementKeyframe)track.GetKeyframeFromFrame(0);
        var handle = first.OutTangent;

        // The key of frame 30 dragged on the dope sheet to frame 45 stretches the auto handle of
        // the key of frame 0; undo puts both back.
        ConsolidatedTrackKeyframesView row = Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<ConsolidatedTrackKeyframesView>();
        ConsolidatedTrackKeyframesImageBuilder keys = row.GetComponentInChildren<ConsolidatedTrackKeyframesImageBuilder>();
        Vector2 at0 = Drawn(keys, 0).middle, at30 = Drawn(keys, 1).middle;
        Drag(row, at30, new Vector2(Mathf.LerpUnclamped(at0.x, at30.x, 1.5f), at30.y));
        Assert.NotNull(track.GetKeyframeFromFrame(45));
        Assert.NotEqual(handle, first.OutTangent);
        Undo();
        Assert.NotNull(track.GetKeyframeFromFrame(30));
        Assert.Equal(handle, first.OutTangent);
        Assert.Null(EngineLoop.LastException);
    }

    [Fact]
    public void ABoxOverTwoOfATracksThreeKeysOnTheDopeSheetSelectsThoseTwo()
    {
        // Two servos keyed at frames 0 and 30, then both at 60.
        Servo servo = ServoClip(), other = ServoClip();
        SetFrame(60);
        EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(servo.GetAnimatableDriver(), 0.5f), new MovementDriverTarget(other.GetAnimatableDriver(), 0.5f) }));
        EngineLoop.RunFrames(2);
        BotAnimationTrack track = AnimationManager.Instance.selectedAnimationClip.GetAnimationTrackForAnimatable(servo);
        ConsolidatedTrackKeyframesView row = Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentsInChildren<ConsolidatedTrackKeyframesView>().Single(r => ((BotKeyframe)r.keyframes[0]).animationTrack == track);

        // A box from between the servo's keys of frames 0 and 30, over their height, to just past
        // its key of frame 60.
        ConsolidatedTrackKeyframesImageBuilder keys = row.GetComponentInChildren<ConsolidatedTrackKeyframesImageBuilder>();
        Vector2 at0 = Drawn(keys, 0).middle, at60 = Drawn(keys, 2).middle;
        Drag(row, new Vector2(Mathf.Lerp(at0.x, at60.x, 0.25f), at0.y + 4), at60 + new Vector2(8, -4));
        Assert.Equal(new[] { track.GetKeyframeFromFrame(30), track.GetKeyframeFromFrame(60) }, StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.OrderBy(k => ((BotKeyframe)k).Frame));
        // A box starting just right of the key of frame 0 leaves that key out.
        (Vector2 middle, float width) = Drawn(keys, 0);
        Drag(row, new Vector2(middle.x + width / 2 + 0.15f, at0.y + 4), at60 + new Vector2(8, -4));
        Assert.Equal(new[] { 30, 60 }, StudioSelectionManager.Instance.KeyframeSelectionSet.CurrentSelection.Select(k => ((BotKeyframe)k).Frame).Order());

        // Each track's keys are drawn on its cell's keyframe line.
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        foreach (ConsolidatedTrackKeyframesView each in panel.GetComponentsInChildren<ConsolidatedTrackKeyframesView>())
        {
            AnimationTrackCell cell = panel.GetComponentsInChildren<AnimationTrackCell>().Single(c => c.animationTrack == ((BotKeyframe)each.keyframes[0]).animationTrack);
            Assert.Equal(cell.keyframeCenter.position.y, Drawn(each.GetComponentInChildren<ConsolidatedTrackKeyframesImageBuilder>(), 0).middle.y, 1);
        }

        // Delete, with the servo selected, deletes the boxed keys and not the part.
        Select(servo);
        Input.PressKey(KeyCode.Delete);
        EngineLoop.RunFrame();
        Input.ReleaseKey(KeyCode.Delete);
        EngineLoop.RunFrames(2);
        Assert.Equal(new[] { 0 }, track.GetAllKeyframes().Select(k => k.Frame));
        Assert.False(JalveVio.Core.UI.BaseMenuSpawner.ModalOpen);
        Assert.Null(EngineLoop.LastException);
    }
}
