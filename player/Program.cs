/*
 * Parses the command line into a scene choice and options, points the engine's scene loading at
 * the two start classes, and builds the chosen scene. It then steps the engine loop on a fixed
 * schedule until a frame limit, a quit request, Ctrl+C or SIGTERM. Bad or missing arguments print
 * the usage line and return exit code 2. A normal run quits, shuts the engine down and returns 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The engine's part: loads a scene through the program's start class, runs frames at about 60 a
/// second until the frame count is reached or Ctrl+C, then quits and destroys the scene's objects.
/// </summary>
public static class Program
{
    const string USAGE = "usage: Player (studio [--open FILE] | builder) [--frames N] [--file-dialog PATH] [--data DIR] [--audio-input FILE.wav]";
    /// <summary>
    /// Build names a scene by indexing this array with its build index, so position i must hold the
    /// name for build index i.
    /// </summary>
    static readonly string[] SCENES = { StudioSceneStart.SCENE_NAME, BuilderSceneStart.SCENE_NAME };
    /// <summary>
    /// One frame is 1/60 s, about 16.67 ms.
    /// </summary>
    const float FRAME_TIME = 1f / 60f;

    public static int Main(string[] args)
    {
        string scene = null, open = null;
        // With no --frames the loop is in effect unbounded.
        long frames = long.MaxValue;
        for (int i = 0; i < args.Length; i++)
        {
            // An option takes the next argument as its value; the value is null when the option is
            // the last argument.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--open": open = value; i++; break;
                case "--frames":
                    if (!long.TryParse(value, out frames))
                    {
                        Console.Error.WriteLine(USAGE);
                        return 2;
                    }
                    i++;
                    break;
                case "--file-dialog": Crosstales.FB.FileBrowser.NextAnswer = value; i++; break;
                case "--data": Application.DataFolder = value; i++; break;
                case "--audio-input":
                    if (!File.Exists(value))
                    {
                        Console.Error.WriteLine("No such file: " + value);
                        return 2;
                    }
                    // --audio-input may be given more than once; each file is appended to the
                    // device list in order.
                    Microphone.DeviceFiles = (Microphone.DeviceFiles ?? new string[0]).Append(value).ToArray();
                    i++;
                    break;
                case "studio":
                // If both scene words are given, the last one wins.
                case "builder": scene = args[i]; break;
                default: Console.Error.WriteLine(USAGE); return 2;
            }
        }
        // A scene is required, and --open is accepted only with studio.
        if (scene == null || (open != null && scene != "studio"))
        {
            Console.Error.WriteLine(USAGE);
            return 2;
        }
        if (open != null && !File.Exists(open))
        {
            Console.Error.WriteLine("No such file: " + open);
            return 2;
        }

        // A scene the program asks for is built by its start class, as the engine loads it.
        SceneManager.BuildSceneNames = SCENES;
        // Later loads made through SceneManager build with no file to open.
        SceneManager.SceneLoader = (loaded, mode) => Build(loaded.buildIndex, null);
        if (scene == "studio")
        {
            // The active scene is set before its start class builds it.
            SceneManager.SetActiveScene(StudioSceneStart.SCENE_NAME, StudioSceneStart.BUILD_INDEX);
            Build(StudioSceneStart.BUILD_INDEX, open);
        }
        else
        {
            SceneManager.SetActiveScene(BuilderSceneStart.SCENE_NAME, BuilderSceneStart.BUILD_INDEX);
            Build(BuilderSceneStart.BUILD_INDEX, null);
        }

        bool stop = false;
        // Cancelling the default exit lets the loop end on its own, so the quit and shutdown below
        // still run.
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop = true; };
        using PosixSignalRegistration terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop = true; });
        Stopwatch clock = Stopwatch.StartNew();
        long frame = 0;
        for (; frame < frames && !stop && !Application.QuitRequested; frame++)
        {
            EngineLoop.RunFrame(FRAME_TIME);
            // The wait aims at a fixed timeline measured from the start, not from the end of each
            // frame. After frame 2 the target is 3 × 16.67 = 50 ms, so at 45 ms elapsed it sleeps
            // 5 ms. A late frame gives zero or less and no sleep, so later frames catch up.
            int wait = (int)((frame + 1) * FRAME_TIME * 1000 - clock.ElapsedMilliseconds);
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }
        // frame now holds the number of frames run.
        UnityEngine.Debug.Log("Stopping after " + frame + " frames");
        // Closing asks the program as a closing window would (wantsToQuit); shutting down then
        // destroys the scene's objects, newest first, so their OnDisable and OnDestroy run.
        if (!Application.QuitRequested)
        {
            Application.Quit();
        }
        EngineLoop.Shutdown();
        return 0;
    }

    static void Build(int buildIndex, string open)
    {
        // An index outside SCENES is logged as its number.
        UnityEngine.Debug.Log("Loading scene " + (buildIndex >= 0 && buildIndex < SCENES.Length ? SCENES[buildIndex] : buildIndex.ToString()) + (open != null ? ", opening " + open : string.Empty));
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
