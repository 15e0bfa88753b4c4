// Stand-in for the Unity engine's PlayerPrefs: key/value pairs kept in a JSON file under persistentDataPath,
// written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load() =>
            s_Values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
        /// <summary>
        /// Every change is written to the file at once, whereas Unity keeps changes in memory until
        /// Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { s_Values[key] = value; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Values));

        public static int GetInt(string key, int defaultValue = 0) => s_Values.TryGetValue(key, out var v) && v is long l ? (int)l : v is int i ? i : defaultValue;
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static string GetString(string key, string defaultValue = "") => s_Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
        public static bool HasKey(string key) => s_Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (s_Values.Remove(key)) Save(); }
        public static void DeleteAll() { s_Values.Clear(); Save(); }
    }
}
