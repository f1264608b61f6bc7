/*
 * Gives tests a throwaway game folder holding only a PoV config with the chosen language, lets
 * them write extra files into it by relative path, and runs the built example program on it with
 * the given lines piped to standard input. Input is closed before output is read to the end, so a
 * run has finished printing before its text is returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

/// <summary>Runs the example host on a game folder, one frame per input line, and returns what it printed.</summary>
static class Host
{
    public static string Game(string povLanguage = "Korean")
    {
        var game = Directory.CreateTempSubdirectory("pov-game-").FullName;
        Write(game, "BepInEx/config/treextr.pathofvalheiman.cfg", "[General]\nLanguage = " + povLanguage + "\n");
        return game;
    }

    public static void Write(string game, string path, string text)
    {
        path = Path.Combine(game, path);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    public static string Run(string game, params string[] lines)
    {
        // AppContext.BaseDirectory ends in the configuration and framework folders. For
        // ".../tests/bin/Debug/net10.0/" the trim and GetDirectoryName give ".../tests/bin/Debug",
        // so configuration is "Debug" and the example build of the same configuration is used.
        var output = AppContext.BaseDirectory.TrimEnd('/');
        var configuration = Path.GetFileName(Path.GetDirectoryName(output));
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            StandardInputEncoding = new UTF8Encoding(false),
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.ArgumentList.Add(Path.Combine(output, "../../../../example/bin", configuration, "net10.0/example.dll"));
        start.ArgumentList.Add(game);
        using var process = Process.Start(start);
        process.StandardInput.Write(string.Join("\n", lines) + "\n");
        process.StandardInput.Close();
        var printed = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return printed;
    }
}
