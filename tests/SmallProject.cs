using System.Collections.Generic;
using JalveVio.Bottango.Articulation;
using JalveVio.Bottango.UI;
using JalveVio.Core.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the studio with a new project and builds a small one the way a user does: a servo on the
/// default driver, and in Animate mode two keyframes of the default clip (0.2 at frame 0, 0.9 at
/// frame 30, i.e. 1000 ms), each set by moving the playhead and typing the servo's movement.
/// </summary>
public static class SmallProject
{
    public static Servo StartWithServoClip()
    {
        SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
        StudioSceneStart.Load();
        EngineLoop.RunFrames(3);
        Servo servo = new Servo();
        PartSpawner.Instance.SpawnNew(new List<PartSpawnArguments> { new PartSpawnArguments { part = servo } }, false, servo);
        EventsDispatcherManager.Instance.SetMode(EventsDispatcherManager.Mode.Animate);
        foreach (var (frame, movement) in new[] { (0, 0.2f), (30, 0.9f) })
        {
            EventsManager.Instance.SendEvent(new UIEvent_AttemptSetPlaytime(frame, false));
            EventsManager.Instance.SendEvent(new UIEvent_KeyframeEligableJogBegan(new List<IAnimatableDriverTarget> { new MovementDriverTarget(servo.GetAnimatableDriver(), movement) }));
            EngineLoop.RunFrames(2);
        }
        return servo;
    }
}
