using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The start: what the engine's player does. Lays out the scenes through Scenes, loads the menu
/// (build index 0) and runs frames as the typed commands ask.
/// Options: --data DIR (PlayerPrefs folder), --gpu NAME (graphics device), --platform NAME.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".heli-rescue");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--data": data = args[i + 1]; break;
                case "--gpu": Engine.GraphicsDeviceName = args[i + 1]; break;
                case "--platform": Engine.Platform = Enum.Parse<RuntimePlatform>(args[i + 1], true); break;
                default: Console.Error.WriteLine("usage: Host [--data DIR] [--gpu NAME] [--platform NAME]"); return 2;
            }
        }
        Directory.CreateDirectory(data);
        Engine.Log = s => Console.Error.WriteLine(s);
        Engine.DataFolder = data;
        Scenes.RegisterAll();
        Engine.LoadScene((int)CGame.eApplicationLevel.menu);
        Engine.Frame();

        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            if (!Commands.Run(line, Console.Out))
                break;
        }
        if (!Engine.QuitRequested)
            Engine.SetFocus(false); // the player leaves the game: it loses the focus first, as on a device
        Engine.Quit();
        return 0;
    }
}
