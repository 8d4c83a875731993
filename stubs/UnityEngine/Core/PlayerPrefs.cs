// Stand-in for UnityEngine.PlayerPrefs: not the engine; only what the game calls.
// Kept in PlayerPrefs.json under Application.persistentDataPath, written on each change so it outlives
// a run; read again whenever persistentDataPath has changed.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, float> floats = new Dictionary<string, float>();
        }

        static Store store;
        static string loadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                string file = FilePath;
                if (store != null && loadedFrom == file) return store;
                loadedFrom = file;
                store = null;
                try { if (File.Exists(file)) store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)); }
                catch (JsonException e) { Debug.LogWarning($"PlayerPrefs: unreadable {file}: {e.Message}"); }
                return store ??= new Store();
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static void SetFloat(string key, float value) { Data.floats[key] = value; Save(); }
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented));
    }
}
