// Stand-in for UnityEngine (headless): PlayerPrefs kept in <persistentDataPath>/PlayerPrefs.json, written at
// every change (read again when persistentDataPath changes).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
    public static class PlayerPrefs {
        class Store {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Store Data {
            get {
                string path = FilePath;
                if (loadedFrom != path) {
                    loadedFrom = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        static void Write() {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static int GetInt(string key, int defaultValue) {
            int v;
            return Data.ints.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue) {
            float v;
            return Data.floats.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue) {
            string v;
            return Data.strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) {
            Remove(key);
            store.ints[key] = value;
            Write();
        }

        public static void SetFloat(string key, float value) {
            Remove(key);
            store.floats[key] = value;
            Write();
        }

        public static void SetString(string key, string value) {
            Remove(key);
            store.strings[key] = value;
            Write();
        }

        static void Remove(string key) {
            Data.ints.Remove(key);
            store.floats.Remove(key);
            store.strings.Remove(key);
        }

        public static bool HasKey(string key) {
            return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);
        }
    }
}
