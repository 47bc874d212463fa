// Stand-in for the Unity engine (not Unity's code): scenes, Debug, PlayerPrefs and Application-level helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    /// <summary>
    /// Holds only a name; Unity's Scene also has a build index, a path, a handle and validity
    /// checks.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
        private static string pending;
        private static Scene active;
        private static bool initialised;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => pending = sceneName;

        internal static void RunPendingLoad()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            Load(name);
        }

        internal static void Load(string name)
        {
            if (!Builders.TryGetValue(name, out Action build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings. Registered: {string.Join(", ", Builders.Keys)}");
                return;
            }
            foreach (GameObject go in World.AllObjects().Where(g => g.transform.parent == null && !g.dontDestroy))
                World.DestroyNow(go);
            if (!initialised) RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            active = new Scene { name = name };
            build();
            if (!initialised) { initialised = true; RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad); }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        private static void RunInitializers(RuntimeInitializeLoadType when)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !a.FullName.StartsWith("System") && !a.FullName.StartsWith("Microsoft")))
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute a && a.loadType == when)
                            m.Invoke(null, null);
            }
        }

        internal static void Reset()
        {
            pending = null;
            active = default;
            initialised = false;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Writes plain console lines with a text prefix, where Unity sends warnings and errors to
        /// its console as separate entry types.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    // Saved as one JSON file whose path the host or a test sets; kept in memory until then.
    public static class PlayerPrefs
    {
        private static Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();
        internal static string FilePath;

        internal static void Open(string path)
        {
            FilePath = path;
            values = path != null && File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                : new Dictionary<string, JsonElement>();
        }

        /// <summary>
        /// Every set, and also DeleteKey and DeleteAll, rewrites the whole file at once when a path
        /// is set, whereas Unity's PlayerPrefs keeps changes in memory until Save is called or the
        /// application quits.
        /// </summary>
        private static void Put(string key, object value)
        {
            values[key] = JsonSerializer.SerializeToElement(value);
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, value);
        public static void SetString(string key, string value) => Put(key, value);
        public static void DeleteKey(string key) { values.Remove(key); Save(); }
        public static void DeleteAll() { values.Clear(); Save(); }
        public static void Save()
        {
            if (FilePath != null)
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }
    }
}
