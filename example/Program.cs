// The host: stands in for the game with BepInEx. On first use it installs the built plug-ins into
// GAMEFOLDER/BepInEx/plugins, then starts the chainloader and runs one frame per line of standard
// input (the keys pressed in that frame, or "click NAME"), printing the screen when it changes.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.EventSystems;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- GAMEFOLDER");
    return 2;
}
var game = Path.GetFullPath(args[0]);
Paths.PluginPath = Path.Combine(game, "BepInEx", "plugins");
Paths.ConfigPath = Path.Combine(game, "BepInEx", "config");
if (!Directory.Exists(Paths.PluginPath))
{
    var built = Path.Combine(AppContext.BaseDirectory, "plugins");
    foreach (var file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
    {
        var copy = Path.Combine(Paths.PluginPath, Path.GetRelativePath(built, file));
        Directory.CreateDirectory(Path.GetDirectoryName(copy));
        File.Copy(file, copy);
    }
    Console.WriteLine("[host] installed the plug-ins into " + Paths.PluginPath);
}
new GameObject("EventSystem", typeof(EventSystem));
Chainloader.Start();
var shown = "";
for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    var keys = new List<KeyCode>();
    var name = line.StartsWith("click ") ? line.Substring(6).Trim() : null;
    if (name != null)
    {
        if (!Engine.Click(name)) Console.WriteLine("[host] nothing active is named " + name);
    }
    else
    {
        foreach (var word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (Enum.TryParse<KeyCode>(word, true, out var key)) keys.Add(key);
            else Console.WriteLine("[host] no key is named " + word);
        }
    }
    Engine.Frame(keys);
    var screen = Engine.Render();
    if (screen == shown) continue;
    Console.Write("[screen]\n" + screen);
    shown = screen;
}
Engine.Quit();
return 0;
