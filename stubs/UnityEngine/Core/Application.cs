// Stand-in for UnityEngine.Application and QualitySettings: not the engine; only what the game calls.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;

        // The setter is stand-in only: the host and tests pick the folder (created if missing).
        // By default a folder under the temp directory.
        public static string persistentDataPath
        {
            get => dataPath ??= Prepare(Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData"));
            set => dataPath = Prepare(value);
        }
        static string Prepare(string path) { Directory.CreateDirectory(path); return path; }

        public static int targetFrameRate { get; set; } = -1;

        // Stand-in only: set once Quit was called (a host may end its loop on it).
        public static bool quitRequested { get; private set; }
        public static void Quit()
        {
            Debug.Log("Application.Quit()");
            quitRequested = true;
        }
        internal static void ResetQuit() { quitRequested = false; }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
