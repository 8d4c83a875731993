using System;
using System.Collections;
using System.Reflection;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Each test starts from a fresh world: the menu loaded, a new save folder, a seeded draw.
public abstract class Play : IDisposable
{
    readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter output = new StringWriter();

    protected Play()
    {
        Host.Reset();
        // The game's statics start clean, as in a new run of the program.
        SaveManager.ResetAllStatics();
        ((IDictionary)typeof(NPCProgressionManager).GetField("lastInteractionTimes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = dataDir;
        UnityEngine.Random.InitState(4);
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
        Host.Frame();
    }

    public void Dispose()
    {
        Host.Reset();
        Time.timeScale = 1f;
        try { Directory.Delete(dataDir, true); } catch (IOException) { }
    }

    protected void Do(params string[] lines) { foreach (string l in lines) Commands.Run(l, output); }

    // Start a new game and click through the opening monologue; time runs again afterwards.
    protected void StartAndSkipOpening()
    {
        Do("click StartButton", "wait 0.5", "click MonologueNextButton", "wait 3.7");
        for (int i = 0; i < 7; i++) Do("click MonologueNextButton");
        Do("wait 0.2");
    }

    protected static GameObject Active(string name) => GameObject.Find(name);
    protected static string Text(string name) => GameObject.Find(name)?.GetComponent<TextMeshProUGUI>()?.text;
    protected static T The<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
    protected static PlayerStats Stats => The<PlayerStats>();
    protected static void NoExceptions() => Assert.Empty(Host.Exceptions);
}
