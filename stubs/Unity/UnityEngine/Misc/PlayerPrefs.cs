// Stand-in for UnityEngine.PlayerPrefs: named int, float and string settings, kept in a JSON file.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>The settings live in "&lt;Application.persistentDataPath&gt;/PlayerPrefs.json" (read through reflection, so this file
    /// does not depend on Application's stand-in; before that exists, "&lt;AppDomain base folder&gt;/persistent/PlayerPrefs.json").
    /// The file is read when first needed or when that folder changes, and written after every change, so a later run finds them.
    /// A key holds one value: asking for it as another type gives that type's default.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JToken> values;
        static string loadedFrom;

        static string FilePath
        {
            get
            {
                string folder = null;
                Type app = typeof(PlayerPrefs).Assembly.GetType("UnityEngine.Application");
                var prop = app?.GetProperty("persistentDataPath");
                if (prop != null) folder = prop.GetValue(null, null) as string;
                if (string.IsNullOrEmpty(folder)) folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "persistent");
                return Path.Combine(folder, "PlayerPrefs.json");
            }
        }

        static Dictionary<string, JToken> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || path != loadedFrom)
                {
                    values = new Dictionary<string, JToken>();
                    loadedFrom = path;
                    if (File.Exists(path))
                    {
                        try
                        {
                            foreach (var p in JObject.Parse(File.ReadAllText(path)))
                                values[p.Key] = p.Value;
                        }
                        catch (JsonException) { }
                    }
                }
                return values;
            }
        }

        static void Write()
        {
            string path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var o = new JObject();
            foreach (var p in Values) o[p.Key] = p.Value;
            File.WriteAllText(path, o.ToString(Formatting.Indented));
        }

        static JToken Find(string key, JTokenType type)
        {
            JToken v;
            return Values.TryGetValue(key ?? "", out v) && v.Type == type ? v : null;
        }

        public static void SetInt(string key, int value) { Values[key] = new JValue((long)value); Write(); }
        public static void SetString(string key, string value) { Values[key] = new JValue(value ?? ""); Write(); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { JToken v = Find(key, JTokenType.Integer); return v != null ? (int)v : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { JToken v = Find(key, JTokenType.Float); return v != null ? (float)v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { JToken v = Find(key, JTokenType.String); return v != null ? (string)v : defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key ?? ""); }
        public static void DeleteKey(string key) { if (Values.Remove(key ?? "")) Write(); }
        public static void DeleteAll() { Values.Clear(); Write(); }
        public static void Save() { Write(); }
    }
}
