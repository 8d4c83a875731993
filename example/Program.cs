using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

// The tests load the same scenes and run the same commands.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Game.Tests")]

// The start: loads MainMenu, then runs one command a line from standard input (see Commands).
static class Program
{
    static void Main()
    {
        Console.OutputEncoding = Encoding.UTF8;
        string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
        if (!string.IsNullOrEmpty(dir)) { Directory.CreateDirectory(dir); Application.persistentDataPath = Path.GetFullPath(dir); }
        if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SEED"), out int seed)) UnityEngine.Random.InitState(seed);
        Scenes.Register();
        SceneManager.LoadScene("MainMenu");
        Host.Frame();
        Host.Frame(); // the menu has run Start, as on its first drawn frame
        Console.WriteLine(Commands.Usage);
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line.Trim());
            Commands.Run(line, Console.Out);
        }
    }
}
