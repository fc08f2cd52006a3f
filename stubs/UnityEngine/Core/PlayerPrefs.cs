// Stand-in for the Unity engine: small typed settings kept in a JSON file (PlayerPrefs.json) in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object sync = new object();
        private static Dictionary<string, JValue> values;
        private static string loadedFrom;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        private static Dictionary<string, JValue> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    values = new Dictionary<string, JValue>();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        try
                        {
                            JObject stored = JObject.Parse(File.ReadAllText(path));
                            foreach (var pair in stored)
                            {
                                if (pair.Value is JValue v)
                                {
                                    values[pair.Key] = v;
                                }
                            }
                        }
                        catch (JsonException e)
                        {
                            Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
                        }
                    }
                }
                return values;
            }
        }

        private static void Set(string key, JValue value)
        {
            lock (sync)
            {
                Values[key] = value;
                // Every Set call writes the file at once, and so do DeleteKey and DeleteAll. Unity
                // keeps changes in memory until Save is called or the application quits.
                Save();
            }
        }

        public static void SetInt(string key, int value)
        {
            Set(key, new JValue((long)value));
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, new JValue((double)value));
        }

        public static void SetString(string key, string value)
        {
            Set(key, new JValue(value ?? string.Empty));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.Integer ? (int)(long)v.Value : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out JValue v) && (v.Type == JTokenType.Float) ? Convert.ToSingle(v.Value) : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (sync)
            {
                return Values.TryGetValue(key, out JValue v) && v.Type == JTokenType.String ? (string)v.Value : defaultValue;
            }
        }

        public static bool HasKey(string key)
        {
            lock (sync)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key))
                {
                    Save();
                }
            }
        }

        public static void DeleteAll()
        {
            lock (sync)
            {
                Values.Clear();
                Save();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                JObject stored = new JObject();
                foreach (var pair in Values)
                {
                    stored[pair.Key] = pair.Value;
                }
                string path = FilePath;
                string temp = path + ".tmp";
                File.WriteAllText(temp, stored.ToString(Formatting.Indented));
                File.Move(temp, path, true);
            }
        }
    }
}
