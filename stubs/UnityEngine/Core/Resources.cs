// Stand-in for the Unity engine: loads files from the Resources folder next to the running program (copied from src/Resources).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The folder Load reads from: AppContext.BaseDirectory/Resources unless the host sets another.</summary>
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(Folder))
            {
                return null;
            }
            string relative = path.Replace('\\', '/').Trim('/');
            string directory = Path.Combine(Folder, Path.GetDirectoryName(relative) ?? string.Empty);
            if (!Directory.Exists(directory))
            {
                return null;
            }
            string fileName = Path.GetFileName(relative);
            foreach (string file in Directory.GetFiles(directory))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                // A path that includes the file extension also matches here; Unity expects the
                // path without an extension and finds nothing with one.
                if (string.Equals(Path.GetFileNameWithoutExtension(file), fileName, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileName(file), fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return file;
                }
            }
            return null;
        }

        private static Object LoadFile(string file, Type type)
        {
            // Every file loads only as a TextAsset here, so asking for any other type, such as a
            // Sprite or a GameObject, gives null where Unity would load that asset.
            if (type != null && !type.IsAssignableFrom(typeof(TextAsset)))
            {
                return null;
            }
            lock (cache)
            {
                if (!cache.TryGetValue(file, out Object asset) || !asset)
                {
                    asset = new TextAsset(File.ReadAllBytes(file));
                    asset.name = Path.GetFileNameWithoutExtension(file);
                    cache[file] = asset;
                }
                return asset;
            }
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            string file = FindFile(path);
            return file == null ? null : LoadFile(file, systemTypeInstance);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }
    }
}
