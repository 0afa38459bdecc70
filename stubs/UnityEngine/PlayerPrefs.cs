// Stand-in for UnityEngine.PlayerPrefs (Unity engine), written for this project: the keys are
// kept in a JSON file under persistentDataPath, written on Save and when the host stops.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;
        private static string s_File;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null || s_File != FilePath)
                {
                    s_File = FilePath;
                    s_Values = File.Exists(s_File)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(s_File)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Values;
            }
        }

        internal static void Forget() { s_Values = null; }

        public static void SetInt(string key, int value) { Values[key] = (long)value; }
        public static void SetString(string key, string value) { Values[key] = value; }

        public static int GetInt(string key) { return GetInt(key, 0); }
        /// <summary>
        /// The overloads that take a default value are private here; Unity makes them public.
        /// </summary>
        private static int GetInt(string key, int defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue;
        }

        public static string GetString(string key) { return GetString(key, ""); }
        private static string GetString(string key, string defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void Save()
        {
            if (s_Values == null) return;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values, Formatting.Indented));
        }
    }
}
