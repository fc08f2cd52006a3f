using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Reference-counts AssetBundles by path. The shared bundle is loaded on the first checkout and
/// unloaded once no path-keyed bundle is left checked out.
/// </summary>
public class StreamingAssetManager : MonoBehaviour
{
    // current valid names that are used by Studio and StreamingAssetManager
    public static readonly string[] VALID_ASSET_BUNDLE_NAMES = { "louie", "sharedbolt", "bird", "tutorialVids", "pirate" };

    // path for the bundle that will be added to each scene as it's loaded.
    private const string SHARED_BUNDLE_PATH = "BoltProjectAssets/sharedbolt";

    private static StreamingAssetManager _instance;
    /// <summary>
    /// Looked up lazily with FindObjectOfType. This stays null if no StreamingAssetManager is in
    /// the scene.
    /// </summary>
    public static StreamingAssetManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<StreamingAssetManager>();
            }
            return _instance;
        }
    }

    // Keys are the paths of the AssetBundles that map to a list of those who have checked out the bundle
    private Dictionary<string, List<IAssetBundleCheckOut>> checkOuts = new Dictionary<string, List<IAssetBundleCheckOut>>();
    // Keys are the paths of the AssetBundles that map to the actual loaded bundle
    // NOTE: must be kept in sync with checkOuts.
    private Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();

    // shared bundles that should not be included in the checkouts and are always checked out when they are needed
    private AssetBundle sharedBundle;

    public int loadedBundlesCount;    // for use in debugging

    /// <summary>
    /// Called when a project bundle is request to be loaded and this will return the loaded bundle
    /// </summary>
    public AssetBundle CheckoutAssetBundle(string path, IAssetBundleCheckOut checkOut)
    {
        // The shared bundle is loaded on every first checkout, even if the requested bundle then
        // fails to load.
        if (sharedBundle == null)
        {
            // MAKE SURE WE LOAD THE SHARED BUNDLE FIRST so that other scripts don't error out when they make a request in awake
            sharedBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, SHARED_BUNDLE_PATH));
        }

        // is it loaded?
        if (loadedBundles.ContainsKey(path))
        {
            // add checkout
            if (!checkOuts[path].Contains(checkOut))
            {
                // The same owner checking out twice is counted once, so a single remove releases
                // it.
                checkOuts[path].Add(checkOut);
            }

            return loadedBundles[path];
        }

        // anybody care to load it?
        AssetBundle assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.streamingAssetsPath, path));
        loadedBundlesCount++;

        if (assetBundle == null)
        {
            Debug.LogError("Failed to load AssetBundle!");
            // A failed load is not tracked, so a later checkout of the same path retries the load.
            return null;
        }

        // track it
        loadedBundles.Add(path, assetBundle);
        // Both dictionaries gain the key together, and the removal below drops it from both
        // together.
        checkOuts.Add(path, new List<IAssetBundleCheckOut>() { checkOut });

        return assetBundle;
    }

    public void RemoveAssetBundleCheckout(string path, IAssetBundleCheckOut checkOut)
    {
        if (checkOuts.ContainsKey(path))
        {
            checkOuts[path].Remove(checkOut);

            // did we remove the last one?  If so we should unload the bundle and remove it from this class tracking
            if (checkOuts[path].Count == 0)
            {
                // Unload(true) also destroys assets already loaded from the bundle, so owners must
                // stop using them before their last checkout is removed.
                loadedBundles[path].Unload(true);
                loadedBundlesCount--;
                loadedBundles.Remove(path);
                checkOuts.Remove(path);
            }
        }
        

        // did we remove the last one?  If so we should unload the bundle and remove it from this class tracking
        if (checkOuts.Count == 0 && sharedBundle != null)
        {
            // This check runs on every remove, including removes for unknown paths, so the shared
            // bundle goes as soon as no project bundle is tracked.
            sharedBundle.Unload(true);
            sharedBundle = null;
        }
    }

    /// <summary>
    /// Reverse lookup by bundle reference, scanning every loaded bundle.
    /// </summary>
    public void RemoveAssetBundleCheckout(AssetBundle bundle, IAssetBundleCheckOut checkOut)
    {
        if (bundle == null)
        {
            Debug.LogError("Unable to Unload Bundle");
        }

        string path = string.Empty;
        foreach (string key in loadedBundles.Keys)
        {
            if (loadedBundles[key] == bundle)
            {
                path = key;
                break;
            }
        }

        if (path == string.Empty)
        {
            Debug.LogError("Unable to Unload Bundle");
        }

        // An unmatched bundle leaves path empty. The path overload then finds no key and only runs
        // the shared-bundle check.
        RemoveAssetBundleCheckout(path, checkOut);
    }

    /// <summary>
    /// The returned path is relative to streamingAssetsPath, like SHARED_BUNDLE_PATH. It is empty
    /// when this is not a Bolt project or the BoltKey is unrecognised.
    /// </summary>
    public string GetBoltProjectAssetBundlePath()
    {
        if (!ProjectDefaults.Instance.BoltProject)
        {
            return string.Empty;
        }

        string boltKey = ProjectDefaults.Instance.defaults.BoltKey;

        if (boltKey == "Louie_p1")
        {
            return "BoltProjectAssets/louie";
        }
        else if (boltKey == "Maxwell")
        {
            return "BoltProjectAssets/bird";
        }
        else if (boltKey == "Cogbrow")
        {
            return "BoltProjectAssets/pirate";
        }

        return string.Empty;
    }
}
