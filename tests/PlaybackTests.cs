using System.Collections.Generic;
using System.Threading;
using JalveVio.Bottango.Articulation;
using UnityEngine;
using Xunit;

[Collection("Scene start")]
public class PlaybackTests : JointRig
{
    [Fact]
    public void PlayingTheClipMovesTheJointAndItsServoAlongTheKeyframes()
    {
        ArticulationJoint joint = AnimatedJoint(out Servo servo);
        Jog(joint, 0f);
        SetFrame(15);
        Jog(joint, 1f);
        SetFrame(0);
        Assert.Equal(0f, Movement(joint));
        BotAnimationTrack track = Assert.Single(AnimationManager.Instance.selectedAnimationClip.animationTracks);
        AnimationPlayer player = AnimationManager.Instance.animationPlayer;
        player.WorkAreaEnd = 20;

        // Playback runs on the serial clock (real milliseconds), so frames are spread over time.
        player.StartPlay();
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
}
