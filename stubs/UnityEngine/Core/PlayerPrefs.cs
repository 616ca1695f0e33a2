// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in a JSON file under Application.persistentDataPath
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Values are read from PlayerPrefs.json in Application.persistentDataPath the first time they are needed
    /// (again if that folder changes) and the file is written on every change and on Save.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, JValue> s_Values;
        private static string s_LoadedFrom;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, JValue> Values
        {
            get
            {
                string file = FilePath;
                if (s_Values != null && s_LoadedFrom == file) return s_Values;
                s_Values = new Dictionary<string, JValue>();
                s_LoadedFrom = file;
                if (File.Exists(file))
                {
                    try
                    {
                        JObject stored = JObject.Parse(File.ReadAllText(file));
                        foreach (KeyValuePair<string, JToken> pair in stored)
                            if (pair.Value is JValue) s_Values[pair.Key] = (JValue)pair.Value;
                    }
                    catch (JsonException e)
                    {
                        Debug.LogWarning("PlayerPrefs file could not be read, starting empty: " + e.Message);
                    }
                }
                return s_Values;
            }
        }

        public static void SetInt(string key, int value) { Set(key, new JValue(value)); }

        public static void SetString(string key, string value) { Set(key, new JValue(value ?? "")); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JValue v;
            if (!Values.TryGetValue(key, out v) || v.Type != JTokenType.Integer) return defaultValue;
            return v.Value<int>();
        }

        public static void Save()
        {
            JObject stored = new JObject();
            foreach (KeyValuePair<string, JValue> pair in Values) stored[pair.Key] = pair.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, stored.ToString(Formatting.Indented));
        }

        private static void Set(string key, JValue value)
        {
            Values[key] = value;
            Save();
        }

        /// <summary>PlayerLoopRunner.Reset: forget what was read, so it is read again from the file.</summary>
        internal static void Reset()
        {
            s_Values = null;
            s_LoadedFrom = null;
        }
    }
}
