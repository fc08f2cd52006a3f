using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// A test on a data folder of its own; the scene it starts is shut down after it.
/// </summary>
[Collection("Scene start")]
public abstract class SceneTest : IDisposable
{
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "studio-test-" + Guid.NewGuid().ToString("N"));

    protected SceneTest()
    {
        Application.DataFolder = Directory.CreateDirectory(dataFolder).FullName;
    }

    public virtual void Dispose()
    {
        EngineLoop.Shutdown();
        Application.DataFolder = null;
        if (Directory.Exists(dataFolder))
        {
            Directory.Delete(dataFolder, true);
        }
    }

    /// <summary>
    /// Runs frames, each after the pause, until the condition holds or the frames run out: the
    /// serial clock that movements and playback run on is real time.
    /// </summary>
    protected static bool RunPacedUntil(Func<bool> reached, int pauseMilliseconds, int frames)
    {
        return EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(pauseMilliseconds);
            return reached();
        }, frames);
    }

    protected static void StartStudio(string file = null)
    {
        SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
        StudioSceneStart.Load(file);
        EngineLoop.RunFrames(3);
    }
}
