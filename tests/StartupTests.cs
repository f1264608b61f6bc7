/*
 * Runs the whole start through the host against generated game folders. It checks the console
 * lines, the Korean file written into PoV's translations folder, the plug-in's settings file and
 * its state folder. Cases cover a normal start, the plug-in switched off, two PoV installs, and a
 * user edit combined with changed English and a custom backup folder.
 */
using System.IO;
using PoVKoreanAutoPatcher;
using Xunit;

/// <summary>The plug-in's start through the host: settings, finding PoV, the merge and PoV's reload.</summary>
public class StartupTests
{
    private const string Korean = "BepInEx/config/treextr.pathofvalheiman.translations/korean.txt";

    [Fact]
    public void StartWritesReviewedKoreanThatPovShowsAfterItsReload()
    {
        var game = Host.Game();
        var output = Host.Run(game, "P");
        // "P" shows the tree window after the merge, so its title appears in the Korean just
        // written to the file.
        Assert.Contains("한국어 처리 완료. 추가 2,", output);
        Assert.Equal("패시브 트리", PatchEngine.Read(Path.Combine(game, Korean))["@ui.tree.title"]);
        Assert.Contains("\n  패시브 트리\n", output);
    }

    [Fact]
    public void SettingsAreWrittenAndTurningThePlugInOffStopsEverything()
    {
        var game = Host.Game();
        Host.Write(game, "BepInEx/config/korean.pov.autopatcher.cfg", "[일반]\n사용 = false\n");
        var output = Host.Run(game, "P");
        var settings = File.ReadAllText(Path.Combine(game, "BepInEx/config/korean.pov.autopatcher.cfg"));
        // Even when switched off, the settings file gains every default entry: the backup path,
        // and the comparison switch and F1 shortcut.
        foreach (var entry in new[] { "사용 = false", "보관경로 = ", "사용 = true", "단축키 = F1" }) Assert.Contains(entry, settings);
        Assert.DoesNotContain("PoVKoreanAutoPatcher]", output);
        Assert.False(File.Exists(Path.Combine(game, Korean)));
        // With nothing merged, the tree window keeps its English title.
        Assert.Contains("\n  Passive Tree\n", output);
    }

    [Fact]
    public void TwoPovEnglishFilesLogTheCountAndWriteNothing()
    {
        var game = Host.Game();
        Host.Run(game);
        File.Delete(Path.Combine(game, Korean));
        var plugins = Path.Combine(game, "BepInEx/plugins");
        // A second folder holding both english.txt and the dll gives two candidates. The start
        // logs the count of 2 and writes no Korean file.
        Host.Write(game, "BepInEx/plugins/Copy/PoV/Translations/english.txt", File.ReadAllText(Path.Combine(plugins, "PathOfValheiman/Translations/english.txt")));
        File.Copy(Path.Combine(plugins, "PathOfValheiman/PathOfValheiman.dll"), Path.Combine(plugins, "Copy/PoV/PathOfValheiman.dll"));
        Assert.Contains("PoV 영어 파일을 하나로 특정할 수 없습니다: 2", Host.Run(game));
        Assert.False(File.Exists(Path.Combine(game, Korean)));
    }

    [Fact]
    public void EditsSurviveAndChangedEnglishFallsBackForReviewWithABackup()
    {
        var game = Host.Game();
        Host.Run(game);
        var korean = Path.Combine(game, Korean);
        // The Korean title is edited, the English points line is changed, and the backup path
        // points at a folder inside the game. The run keeps the edit and records it in manual.tsv.
        // It shows the changed line in English, lists it in review.tsv, and backs up the old
        // Korean points line to the configured folder.
        File.WriteAllText(korean, File.ReadAllText(korean).Replace("패시브 트리", "내 트리"));
        var english = Path.Combine(game, "BepInEx/plugins/PathOfValheiman/Translations/english.txt");
        File.WriteAllText(english, File.ReadAllText(english).Replace("Points left", "Points remaining"));
        var backups = Path.Combine(game, "mine");
        Host.Write(game, "BepInEx/config/korean.pov.autopatcher.cfg", "[백업]\n보관경로 = " + backups + "\n");

        var output = Host.Run(game, "P");
        Assert.Contains("새 문장이나 원문 변경을 확인하세요: " + Path.Combine(game, "BepInEx/config/PoVKoreanAutoPatcher/review.tsv"), output);
        Assert.Contains("\n  내 트리\n  Points remaining: 12\n", output);
        Assert.Contains("@ui.tree.points\t원문 변경\tPoints remaining: {0}", File.ReadAllText(Path.Combine(game, "BepInEx/config/PoVKoreanAutoPatcher/review.tsv")));
        Assert.Equal("내 트리", PatchEngine.Read(Path.Combine(game, "BepInEx/config/PoVKoreanAutoPatcher/manual.tsv"))["@ui.tree.title"]);
        Assert.Contains("남은 포인트: {0}", File.ReadAllText(Assert.Single(Directory.GetFiles(backups))));
    }
}
