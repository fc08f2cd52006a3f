// Stand-in for the Unity engine: the open scenes; LoadSceneAsync records a request that the next frame carries out (the host builds the objects).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        internal sealed class SceneInfo
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded = true;
        }

        private sealed class LoadRequest
        {
            public string name;
            public int buildIndex;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        private const int DontDestroyHandle = -1;
        private static readonly List<SceneInfo> scenes = new List<SceneInfo>();
        private static readonly List<LoadRequest> pending = new List<LoadRequest>();
        private static readonly SceneInfo dontDestroyInfo = new SceneInfo { handle = DontDestroyHandle, name = "DontDestroyOnLoad", buildIndex = -1 };
        private static int nextHandle = 1;
        private static int activeHandle;

        static SceneManager()
        {
            Reset();
        }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host setting: the scene names in build order (index = build index).</summary>
        public static string[] BuildSceneNames { get; set; } = new string[0];

        /// <summary>Host setting: called when a requested scene is loaded, to create that scene's objects.</summary>
        public static Action<Scene, LoadSceneMode> SceneLoader { get; set; }

        public static int sceneCount
        {
            get { return scenes.Count; }
        }

        internal static SceneInfo Info(int handle)
        {
            if (handle == DontDestroyHandle)
            {
                return dontDestroyInfo;
            }
            return scenes.Find(s => s.handle == handle);
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (Info(scene.handle) == null || scene.handle == DontDestroyHandle)
            {
                return false;
            }
            activeHandle = scene.handle;
            return true;
        }

        /// <summary>Host: makes a scene of that name and build index the only open and active scene, without destroying anything.</summary>
        public static Scene SetActiveScene(string name, int buildIndex)
        {
            scenes.Clear();
            SceneInfo info = new SceneInfo { handle = nextHandle++, name = name, buildIndex = buildIndex };
            scenes.Add(info);
            activeHandle = info.handle;
            return new Scene(info.handle);
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index].handle);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // A name that is not in BuildSceneNames still queues a load, with build index -1,
            // unlike Unity, which logs that the scene is not in the build settings and loads
            // nothing.
            return Request(sceneName, Array.IndexOf(BuildSceneNames, sceneName), mode).operation;
        }

        private static LoadRequest Request(string name, int buildIndex, LoadSceneMode mode)
        {
            LoadRequest request = new LoadRequest { name = name, buildIndex = buildIndex, mode = mode, operation = new AsyncOperation() };
            pending.Add(request);
            // Unity writes no log line when a load is requested; this stub logs every request.
            Debug.Log("Scene load requested: " + name + " (" + mode + ")");
            return request;
        }

        /// <summary>Carries out the scene loads requested since the last frame (called at the start of each frame).</summary>
        internal static void ProcessPendingLoad()
        {
            while (pending.Count > 0)
            {
                LoadRequest request = pending[0];
                pending.RemoveAt(0);
                Load(request);
                request.operation?.Complete();
            }
        }

        private static Scene Load(LoadRequest request)
        {
            if (request.mode == LoadSceneMode.Single)
            {
                foreach (SceneInfo open in scenes.ToArray())
                {
                    Unload(new Scene(open.handle));
                }
            }
            SceneInfo info = new SceneInfo { handle = nextHandle++, name = request.name, buildIndex = request.buildIndex };
            scenes.Add(info);
            Scene scene = new Scene(info.handle);
            if (request.mode == LoadSceneMode.Single)
            {
                SetActiveScene(scene);
            }
            SceneLoader?.Invoke(scene, request.mode);
            sceneLoaded?.Invoke(scene, request.mode);
            return scene;
        }

        private static void Unload(Scene scene)
        {
            SceneInfo info = Info(scene.handle);
            if (info == null || info.handle == DontDestroyHandle)
            {
                return;
            }
            EngineLoop.DestroyScene(info.handle);
            info.loaded = false;
            scenes.Remove(info);
        }

        /// <summary>Back to one open scene (build index 0) and no pending loads; host settings stay.</summary>
        internal static void Reset()
        {
            pending.Clear();
            scenes.Clear();
            SceneInfo first = new SceneInfo { handle = nextHandle++, name = BuildSceneNames.Length > 0 ? BuildSceneNames[0] : "Main", buildIndex = 0 };
            scenes.Add(first);
            activeHandle = first.handle;
        }
    }
}
