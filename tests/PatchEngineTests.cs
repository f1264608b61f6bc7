using System.IO;
using PoVKoreanAutoPatcher;
using Xunit;

public class PatchEngineTests
{
    private static string Temp() => Directory.CreateTempSubdirectory("pov-patch-").FullName;

    private static string Hashes(params string[] rows)
    {
        var text = "";
        for (var index = 0; index < rows.Length; index += 2) text += rows[index] + "\t" + PatchEngine.Hash(rows[index + 1]) + "\n";
        return text;
    }

    [Fact]
    public void RunWritesReviewedRowsAndKeepsTheUsersEditOnTheNextRun()
    {
        var dir = Temp();
        var target = Path.Combine(dir, "korean.txt");
        var state = Path.Combine(dir, "state");
        var source = "@a\tHello\n@b\tBye\n";
        var seed = "@a\t안녕\n@b\t잘 가\n";
        var hashes = Hashes("@a", "Hello", "@b", "Bye");

        var first = PatchEngine.Run(source, seed, hashes, target, state, Path.Combine(dir, "backups"));
        Assert.Equal(2, first.Added);
        Assert.Equal("안녕", PatchEngine.Read(target)["@a"]);

        File.WriteAllText(target, File.ReadAllText(target).Replace("안녕", "반가워"));
        var second = PatchEngine.Run(source, seed, hashes, target, state, Path.Combine(dir, "backups"));
        Assert.Equal("반가워", PatchEngine.Read(target)["@a"]);
        Assert.Equal("반가워", PatchEngine.Read(Path.Combine(state, "manual.tsv"))["@a"]);
        Assert.Equal(1, second.Manual);
    }
}
