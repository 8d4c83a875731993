// Stand-in for UnityEngine.SceneManagement: not the engine; only what the game calls.
// A scene is a builder the host registers with Host.RegisterScene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static string pending;
        internal static string activeName = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(activeName);

        // Done at the end of the frame: every root not kept by DontDestroyOnLoad is destroyed, the
        // scene's builder runs, objects it destroyed go, then sceneLoaded is raised.
        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !builders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pending = sceneName;
        }

        internal static void Register(string name, Action build) => builders[name] = build;

        internal static void LoadPending()
        {
            if (pending == null) return;
            string name = pending;
            pending = null;
            World.UnloadScene();
            activeName = name;
            try { builders[name](); }
            catch (Exception e) { Debug.LogException(e); }
            World.FlushDestroys(); // what the new scene destroyed in Awake is gone before sceneLoaded
            if (sceneLoaded == null) return;
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
            {
                try { h(new Scene(name), LoadSceneMode.Single); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // Handlers of objects (now all gone) are dropped; others stay.
        internal static void Reset()
        {
            pending = null;
            activeName = "";
            if (sceneLoaded == null) return;
            foreach (Delegate h in sceneLoaded.GetInvocationList())
                if (h.Target is Object) sceneLoaded -= (Action<Scene, LoadSceneMode>)h;
        }
    }
}
