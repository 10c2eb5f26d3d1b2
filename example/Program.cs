using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The host: `dotnet run --project example -- [seed] [save folder] [PC|Android]`. Loads the game scene, steps
/// one frame, then runs the commands read from standard input (see Shell) until quit or EOF.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        int seed = args.Length > 0 ? int.Parse(args[0]) : 1;
        string save = args.Length > 1 ? args[1]
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".norriro");
        if (args.Length > 2) GameScene.Device = Enum.Parse<NorriRo.InputManager.DeviceType>(args[2], true);
        Shell shell = Start(seed, save, Console.Out);
        string line;
        while (!shell.HasQuit && (line = Console.ReadLine()) != null) shell.Execute(line);
        if (!shell.HasQuit) shell.Execute("quit");
    }

    /// <summary>Seeds Random, sets the save folder, loads scene 0 and steps its first frame.</summary>
    public static Shell Start(int seed, string saveFolder, TextWriter output)
    {
        Directory.CreateDirectory(saveFolder);
        UnityEngine.Random.InitState(seed);
        EngineHost.PersistentDataPath = saveFolder;
        EngineHost.RegisterScene(0, GameScene.Build);
        EngineHost.LoadScene(0);
        Shell shell = new Shell(output);
        shell.Frames(1);
        return shell;
    }
}
