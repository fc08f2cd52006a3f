/*
 * Wraps Unity PlayerPrefs with typed getters and setters that reject null or empty keys with a
 * warning, plus JSON storage of objects through Newtonsoft.Json. Typed getters return null, or an
 * empty string for text, when the key is absent or the read throws, so callers can tell an unset
 * key from a stored zero. Tag lists are kept as JSON string lists that AddTagToKey reads, extends
 * and writes back. Bools are stored as ints, 1 for true.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class PlayerPrefsHelper
{
    public static void AddTagToKey(string key, string tag)
    {
        if (tag == string.Empty || tag == null)
        {
            Debug.LogWarning("invalid tag: " + tag);
            return;
        }

        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        // A missing key, an empty stored string or JSON that fails to parse all come back null, so
        // the list starts empty and the bad data is overwritten on write.
        List<string> existingTags = GetTagsForKey(key);
        if (existingTags == null)
        {
            existingTags = new List<string>();
        }

        // Duplicates are skipped: adding a tag twice leaves one copy, though the list is still
        // written back.
        if (!existingTags.Contains(tag))
        {
            existingTags.Add(tag);
        }

        // SetObjectForKey does not check the key itself, so the checks above are the only guard.
        SetObjectForKey(key, existingTags);
    }

    public static List<string> GetTagsForKey(string key)
    {
        return GetObjectForKey<List<string>>(key);
    }

    public static string GetSingleTagForKey(string key)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return string.Empty;
        }

        if (!PlayerPrefs.HasKey(key))
        {
            return string.Empty;
        }

        try
        {
            return PlayerPrefs.GetString(key, string.Empty);
        }
        catch
        {
            return string.Empty;
        }
    }


    public static void SetSingleTagForKey(string key, string tag)
    {
        if (tag == string.Empty || tag == null)
        {
            Debug.LogWarning("invalid tag: " + tag);
            return;
        }

        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        PlayerPrefs.SetString(key, tag);
    }

    /// <summary>
    /// The nullable result separates an unset key (null) from a stored 0.
    /// </summary>
    public static float? GetSingleFloatForKey(string key)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return null;
        }

        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }

        try
        {
            return PlayerPrefs.GetFloat(key);
        }
        catch
        {
            return null;
        }
    }

    public static void SetSingleFloatForKey(string key, float value)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        PlayerPrefs.SetFloat(key, value);
    }

    public static int? GetSingleIntForKey(string key)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return null;
        }

        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }

        try
        {
            return PlayerPrefs.GetInt(key);
        }
        catch
        {
            return null;
        }
    }

    public static void SetSingleIntForKey(string key, int value)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        PlayerPrefs.SetInt(key, value);
    }

    public static bool? GetSingleBoolForKey(string key)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return null;
        }

        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }

        try
        {
            // Any nonzero int reads as true, so a stored 2 gives true and only 0 gives false.
            return PlayerPrefs.GetInt(key) == 0 ? false : true;
        }
        catch
        {
            return null;
        }
    }

    public static void SetSingleBoolForKey(string key, bool value)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        int intVal = value ? 1 : 0;

        PlayerPrefs.SetInt(key, intVal);
    }

    /// <summary>
    /// Returns default(T) for an invalid or absent key, an empty stored string, or JSON that fails
    /// to deserialize. A warning is logged only for the invalid key and the failed parse.
    /// </summary>
    public static T GetObjectForKey<T>(string key) 
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return default;
        }

        if (!PlayerPrefs.HasKey(key))
        {
            return default;
        }

        string serialized = PlayerPrefs.GetString(key, string.Empty);

        if (serialized == string.Empty || serialized == null)
        {
            return default;
        }

        try {
            return JsonConvert.DeserializeObject<T>(serialized);
        }
        catch {
            Debug.LogWarning("invalid serialized prefs data: " + key);
            return default;
        }
    }

    public static void SetObjectForKey(string key, object target)
    {
        // SetSettings runs before StudioSaveLoad.settings is read, on every write. Unlike the
        // other setters, no key check is made here.
        StudioSaveLoad.SetSettings();

        string serialized = JsonConvert.SerializeObject(target, Formatting.None, StudioSaveLoad.settings);
        PlayerPrefs.SetString(key, serialized);
    }

    public static void ResetKey(string key)
    {
        if (key == string.Empty || key == null)
        {
            Debug.LogWarning("invalid key: " + key);
            return;
        }

        // A key that is absent is a silent no-op.
        if (PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.DeleteKey(key);
        }
    }

    public static void ResetAll()
    {
        // Deletes every PlayerPrefs entry, including entries this helper never wrote.
        PlayerPrefs.DeleteAll();
    }
}
