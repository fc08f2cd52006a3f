// Stand-in for the Unity engine: an asset bundle. Bundle contents can't be read here: a missing or
// non-bundle file fails to load (null, as in the engine), and a real bundle opens with no assets found in it.
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly System.Collections.Generic.List<AssetBundle> loaded = new System.Collections.Generic.List<AssetBundle>();
        private string path;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) || !StartsWithSignature(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            foreach (AssetBundle open in loaded)
            {
                if (open.path == path)
                {
                    Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
            }
            AssetBundle bundle = new AssetBundle();
            bundle.path = path;
            bundle.name = Path.GetFileName(path);
            loaded.Add(bundle);
            return bundle;
        }

        private static bool StartsWithSignature(string path)
        {
            byte[] head = new byte[7];
            using (FileStream stream = File.OpenRead(path))
            {
                return stream.Read(head, 0, 7) == 7 && System.Text.Encoding.ASCII.GetString(head) == "UnityFS";
            }
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
            Destroy(this);
        }
    }
}
