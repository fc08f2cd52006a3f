using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: loads a scene through the program's start class, runs frames at about 60 a
/// second until the frame count is reached or Ctrl+C, then quits and destroys the scene's objects.
/// </summary>
public static class Program
{
    const string USAGE = "usage: Player studio [--open FILE] | builder  [--frames N] [--file-dialog PATH] [--data DIR]";
    const float FRAME_TIME = 1f / 60f;

    public static int Main(string[] args)
    {
        string scene = null, open = null;
        long frames = long.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--open": open = value; i++; break;
                case "--frames": frames = long.Parse(value ?? "x"); i++; break;
                case "--file-dialog": Crosstales.FB.FileBrowser.NextAnswer = value; i++; break;
                case "--data": Application.DataFolder = value; i++; break;
                case "studio":
                case "builder": scene = args[i]; break;
                default: Console.Error.WriteLine(USAGE); return 2;
            }
        }
        if (scene == null || (open != null && scene != "studio"))
        {
            Console.Error.WriteLine(USAGE);
            return 2;
        }

        // A scene the program asks for is built by its start class, as the engine loads it.
        SceneManager.BuildSceneNames = new[] { StudioSceneStart.SCENE_NAME, BuilderSceneStart.SCENE_NAME };
        SceneManager.SceneLoader = (loaded, mode) => Build(loaded.buildIndex, null);
        if (scene == "studio")
        {
            SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
            Build(StudioSceneStart.BUILD_INDEX, open);
        }
        else
        {
            SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
            Build(BuilderSceneStart.BUILD_INDEX, null);
        }

        bool stop = false;
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
        Stopwatch clock = Stopwatch.StartNew();
        for (long frame = 0; frame < frames && !stop && !Application.QuitRequested; frame++)
        {
            EngineLoop.RunFrame(FRAME_TIME);
            int wait = (int)((frame + 1) * FRAME_TIME * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
        // Closing asks the program as a closing window would (wantsToQuit), then the objects go.
        if (!Application.QuitRequested)
        {
            Application.Quit();
        }
        EngineLoop.Shutdown();
        return 0;
    }

    static void Build(int buildIndex, string open)
    {
        if (buildIndex == StudioSceneStart.BUILD_INDEX)
        {
            StudioSceneStart.Load(open);
        }
        else if (buildIndex == BuilderSceneStart.BUILD_INDEX)
        {
            BuilderSceneStart.Load();
        }
        else
        {
            UnityEngine.Debug.LogWarning("No scene with build index " + buildIndex);
        }
    }
}
