// Stand-in for the Unity engine: application paths (under STUDIO_DATA_DIR or a per-user folder), quit and log events.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static int mainThreadId = Environment.CurrentManagedThreadId;
        private static string dataFolderOverride;

        public static event LogCallback logMessageReceived;

        public static event Func<bool> wantsToQuit;

        /// <summary>The root folder of every path below: set by the host/tests, else STUDIO_DATA_DIR, else a folder in the user's local app data (or the temp folder).</summary>
        public static string DataFolder
        {
            get
            {
                string folder = dataFolderOverride;
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.GetEnvironmentVariable("STUDIO_DATA_DIR");
                }
                if (string.IsNullOrEmpty(folder))
                {
                    string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    folder = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "AnimatronicsStudio");
                }
                return folder;
            }
            set { dataFolderOverride = value; }
        }

        private static string Folder(string sub)
        {
            string path = sub == null ? DataFolder : Path.Combine(DataFolder, sub);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string persistentDataPath
        {
            get { return Folder("Persistent"); }
        }

        public static string streamingAssetsPath
        {
            get { return Folder(Path.Combine("Data", "StreamingAssets")); }
        }

        public static string version { get; set; } = "1.0.0";

        /// <summary>True once Quit was called and no wantsToQuit handler refused (the host then stops its loop).</summary>
        public static bool QuitRequested { get; private set; }

        public static void Quit()
        {
            Quit(0);
        }

        public static void Quit(int exitCode)
        {
            Func<bool> handlers = wantsToQuit;
            if (handlers != null)
            {
                foreach (Func<bool> handler in handlers.GetInvocationList())
                {
                    if (!handler())
                    {
                        return;
                    }
                }
            }
            QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        /// <summary>Clears the quit state (EngineLoop.Shutdown ends a run).</summary>
        internal static void ResetQuit()
        {
            QuitRequested = false;
        }

        /// <summary>Called at the start of each frame on the frame loop's thread, the main thread.</summary>
        internal static void BeginFrameOnMainThread()
        {
            mainThreadId = Environment.CurrentManagedThreadId;
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            // logMessageReceived is raised on the main thread only: a log made on another thread
            // goes to the console alone.
            if (Environment.CurrentManagedThreadId != mainThreadId)
            {
                return;
            }
            DeliverLog(condition, stackTrace, type);
        }

        private static void DeliverLog(string condition, string stackTrace, LogType type)
        {
            LogCallback handlers = logMessageReceived;
            if (handlers == null)
            {
                return;
            }
            foreach (LogCallback handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(condition, stackTrace, type);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception in a log handler: " + e);
                }
            }
        }
    }
}
