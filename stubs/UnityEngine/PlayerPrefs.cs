// Stands in for the Unity engine: PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Data
        {
            get
            {
                if (store == null)
                    store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                return store;
            }
        }

        static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }

        static T Get<T>(Dictionary<string, T> values, string key, T defaultValue)
        {
            T value;
            return values.TryGetValue(key, out value) ? value : defaultValue;
        }

        static void Set<T>(Dictionary<string, T> values, string key, T value)
        {
            Data.ints.Remove(key);
            Data.floats.Remove(key);
            Data.strings.Remove(key);
            values[key] = value;
            // Every set rewrites the JSON file at once, unlike Unity, which keeps changes in
            // memory until PlayerPrefs.Save is called or the application quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue) { return Get(Data.ints, key, defaultValue); }
        public static float GetFloat(string key, float defaultValue) { return Get(Data.floats, key, defaultValue); }
        public static string GetString(string key, string defaultValue) { return Get(Data.strings, key, defaultValue); }
        public static void SetInt(string key, int value) { Set(Data.ints, key, value); }
        public static void SetFloat(string key, float value) { Set(Data.floats, key, value); }
        public static void SetString(string key, string value) { Set(Data.strings, key, value); }
    }
}
