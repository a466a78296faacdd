// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): an in-memory key store, written to a file under persistentDataPath on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        /// <summary>
        /// Every access takes this lock, so any thread may use the store; Unity allows PlayerPrefs
        /// calls only from the main thread and throws otherwise.
        /// </summary>
        static readonly object sync = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    var saved = JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath));
                    foreach (var kv in saved)
                        values[kv.Key] = kv.Value.type == "int" ? (object)(int)kv.Value.i : kv.Value.type == "float" ? (object)kv.Value.f : kv.Value.s;
                }
                return values;
            }
        }

        sealed class Entry { public string type; public long i; public float f; public string s; }

        public static void SetInt(string key, int value) { lock (sync) Values[key] = value; }
        public static void SetFloat(string key, float value) { lock (sync) Values[key] = value; }
        public static void SetString(string key, string value) { lock (sync) Values[key] = value; }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (sync) return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (sync) return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (sync) return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { lock (sync) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (sync) Values.Remove(key); }
        public static void DeleteAll() { lock (sync) Values.Clear(); }

        public static void Save()
        {
            lock (sync)
            {
                var saved = new Dictionary<string, Entry>();
                foreach (var kv in Values)
                    saved[kv.Key] = kv.Value is int i ? new Entry { type = "int", i = i } : kv.Value is float f ? new Entry { type = "float", f = f } : new Entry { type = "string", s = (string)kv.Value };
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(saved, Formatting.Indented));
            }
        }

        // Tests: forget the in-memory values and the saved file (the next use reads the file again, as a new launch does).
        internal static void ResetAll()
        {
            lock (sync)
            {
                values = null;
                if (File.Exists(FilePath)) File.Delete(FilePath);
            }
        }
    }
}
