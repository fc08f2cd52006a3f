using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PlaybackTests : JointRig
{
    [Fact]
    public void PlayingTheClipMovesTheJointAndItsServoAlongTheKeyframes()
    {
        ArticulationJoint joint = AnimatedJoint(out Servo servo);
        Jog(joint, 0f);
        SetFrame(15);
        Jog(joint, 1f);
        // The work area ends where the playhead is, at frame 20.
        AnimationToolsPanel tools = Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<AnimationToolsPanel>();
        SetFrame(20);
        tools.SetWorkAreaEnd();
        SetFrame(0);
        Assert.Equal(0f, Movement(joint));
        BotAnimationTrack track = Assert.Single(AnimationManager.Instance.selectedAnimationClip.animationTracks);
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;

        // Playback runs on the serial clock (real milliseconds), so frames are spread over time.
        tools.HandlePlayClicked();
        List<float> seen = new List<float>();
        while (player.Playing)
        {
            Thread.Sleep(15);
            EngineLoop.RunFrame();
            float expected = (track.GetDriverTarget(player.GetCurrentPlaytime()) as MovementDriverTarget).targetMovement;
            Assert.Equal(expected, Movement(joint), 2);
            Assert.Equal(Movement(joint), Movement(servo));
            seen.Add(Movement(joint));
            Assert.True(seen.Count < 200);
        }

        Assert.Contains(seen, m => m > 0.2f && m < 0.8f);
        Assert.Equal(1f, Movement(joint));
        Assert.Equal(20, player.selectedFrame);
        Assert.Equal(45f, joint.partView.transform.localRotation.eulerAngles.y, 2);
    }

    [Fact]
    public void AClickOnTheRulerMovesThePlayheadToTheNearestFrame()
    {
        ClickModeTab(ModeTabs.ModeType.Animate);
        EngineLoop.RunFrames(2);
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        TimeStampClickHandler ruler = panel.GetComponentInChildren<TimeStampClickHandler>();
        // Seven tenths of the way from frame 20's x to frame 21's.
        TimeStampView view = panel.GetComponentInChildren<TimeStampView>();
        Vector2 at = ruler.transform.TransformPoint(new Vector3(Mathf.Lerp(view.GetRectTransformPositionFromFrame(20), view.GetRectTransformPositionFromFrame(21), 0.7f), 0, 0));
        ruler.OnPointerDown(new PointerEventData(EventSystem.current) { position = at });
        ruler.OnPointerUp(new PointerEventData(EventSystem.current) { position = at });
        EngineLoop.RunFrames(2);
        Assert.Equal(21, AnimationManager.Instance.animationPlayer.selectedFrame);
    }

    [Fact]
    public void WithFullScreenVideoOnPlayingAClipWithAVideoTrackShowsTheVideoUntilStopped()
    {
        // A 320x240 video of 60 frames over 2 s (its header boxes only), added through the media
        // menu's Add Media and made a track of the clip through the track modal.
        string file = Path.Combine(dataFolder, "clip.mp4");
        File.WriteAllBytes(file, Box("moov", Box("trak", Box("tkhd", Words(new int[19].Concat(new[] { 320 << 16, 240 << 16 }).ToArray())),
            Box("mdia", Box("mdhd", Words(0, 0, 0, 30, 60)), Box("hdlr", Words(0, 0), Encoding.ASCII.GetBytes("vide")),
                Box("minf", Box("stbl", Box("stts", Words(0, 1, 60, 1))))))));
        ClickModeTab(ModeTabs.ModeType.Media);
        EngineLoop.RunFrames(2);
        Crosstales.FB.FileBrowser.NextAnswer = file;
        Menu<MediaMenuSpawner, MediaMenu>().AddMedia();
        Assert.True(EngineLoop.RunUntil(() => MediaManager.Instance.mediaEffectors.Count == 1, 100));
        ClickModeTab(ModeTabs.ModeType.Animate);
        EngineLoop.RunFrames(2);
        AnimationPanel panel = Menu<AnimationPanelSpawner, AnimationPanel>();
        panel.GetComponentInChildren<AnimationTracksView>().CreateNewTrackClicked();
        EngineLoop.RunFrames(2);
        Menu<MenuSpawner_MediaSelectModal, Menu_MediaSelectModal>().GetComponentInChildren<Button>().onClick.Invoke();
        EngineLoop.RunFrames(2);

        // The tool panel's full-screen switch, then its play button, which stops when pressed again.
        AnimationToolsPanel tools = panel.GetComponentInChildren<AnimationToolsPanel>();
        tools.HandleToggleLockFullscreen(true);
        GameObject video = UnityEngine.Object.FindObjectOfType<TakeoverVideoView>().transform.Find("viewParent").gameObject;
        tools.HandlePlayClicked();
        Assert.True(EngineLoop.RunUntil(() => video.activeSelf, 100));
        tools.HandlePlayClicked();
        Assert.True(EngineLoop.RunUntil(() => !video.activeSelf, 100));
    }

    // An MP4 box: its size, its type, then its body.
    private static byte[] Box(string type, params byte[][] body)
    {
        return Words(body.Sum(b => b.Length) + 8).Concat(Encoding.ASCII.GetBytes(type)).Concat(body.SelectMany(b => b)).ToArray();
    }

    private static byte[] Words(params int[] words)
    {
        return words.SelectMany(w => BitConverter.GetBytes(BinaryPrimitives.ReverseEndianness(w))).ToArray();
    }

    [Fact]
    public void SimulatingTheClipRecordsAChainedJointFollowingItsServo()
    {
        ArticulationJoint joint = AnimatedJoint(out Servo servo);
        // In Configure mode the joint's row is dragged onto a stand's; the create tab's Physics
        // Chain cell roots a chain at the picked stand; once the stand is selected again, its
        // chain cell's Add Joints makes the picked joint a node.
        ClickModeTab(ModeTabs.ModeType.Configure);
        StructureCube stand = Spawn(new StructureCube());
        DragRow(joint, stand);
        Assert.Same(stand, PartDepot.Instance.GetPartParent(joint));
        ClickCreateCell<CreateCellPhysicsChain>();
        Select(stand);
        Select();
        Select(stand);
        EngineLoop.RunFrames(2);
        PhysicsChainRootConfigCell chain = Spawner<InspectorPanelSpawner>().GetClone().GetComponentInChildren<PhysicsChainRootConfigCell>();
        // The advanced type picked in its dropdown, then undone: the dropdown shows simple again.
        TMPro.TMP_Dropdown type = chain.transform.Find("configTypeDropdown").GetComponent<TMPro.TMP_Dropdown>();
        type.value = 1;
        chain.SetConfigType(type.value);
        Undo();
        Assert.Equal(PhysicsChain.ConfigType.Simple, stand.associatedChainRoot.parentChain.configType);
        Assert.Equal(0, type.value);
        chain.AddJoints();
        Select(joint);
        ClickModeTab(ModeTabs.ModeType.Animate);
        Jog(joint, 0f);
        SetFrame(30);
        Jog(joint, 1f);

        Menu<AnimationPanelSpawner, AnimationPanel>().GetComponentInChildren<AnimationToolsPanel>().Simulate();
        PhysicsChainNodeView view = SimulationManager.Instance.GetNodeViewForArticulationJoint(joint);
        Assert.True(EngineLoop.RunUntil(() => view.frameCaptures.Count == 1000, 500));
        Assert.Equal(-45f, view.frameCaptures[0].simulatedOffset, 1);
        Assert.True(view.frameCaptures[999].simulatedOffset > 40f);

        // Scrubbing shows the step recorded at the playtime; the body counts from the start pose.
        EventsManager.Instance.SendEvent(new UIEvent_ScrubToPlaytime(500));
        Assert.Equal(view.frameCaptures[50].simulatedOffset + 45f, view.body.jointPosition[0] * Mathf.Rad2Deg, 1);
    }
}
