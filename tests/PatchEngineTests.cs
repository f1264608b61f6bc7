/*
 * Calls PatchEngine directly on temp folders, passing English source, Korean seed and per-key
 * English hashes as text. It then reads back the target file, manual.tsv and review.tsv in the
 * state folder, and the backups folder. The tests fix when a seed row is written, when a user's
 * edit in the target wins, which rows go to review with what reason, and when a backup is made.
 */
using System.IO;
using System.Linq;
using PoVKoreanAutoPatcher;
using Xunit;

public class PatchEngineTests
{
    private static string Temp() => Directory.CreateTempSubdirectory("pov-patch-").FullName;

    /// <summary>
    /// Builds "key\thash\n" lines from key and English pairs. This is the review record Run takes,
    /// and a seed row counts as reviewed only against the English whose hash is listed.
    /// </summary>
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

        // Editing the target between runs stands for a user's change. The next run keeps it,
        // copies it into manual.tsv and counts one manual row.
        File.WriteAllText(target, File.ReadAllText(target).Replace("안녕", "반가워"));
        var second = PatchEngine.Run(source, seed, hashes, target, state, Path.Combine(dir, "backups"));
        Assert.Equal("반가워", PatchEngine.Read(target)["@a"]);
        Assert.Equal("반가워", PatchEngine.Read(Path.Combine(state, "manual.tsv"))["@a"]);
        Assert.Equal(1, second.Manual);

        // Putting "@b" back to its English removes it from manual.tsv, so the seed Korean is
        // written again.
        File.WriteAllText(target, "@a\t반가워\n@b\tBye\n");
        PatchEngine.Run(source, seed, hashes, target, state, Path.Combine(dir, "backups"));
        Assert.Equal("잘 가", PatchEngine.Read(target)["@b"]);
        Assert.False(PatchEngine.Read(Path.Combine(state, "manual.tsv")).ContainsKey("@b"));
    }

    [Fact]
    public void ParseSkipsCommentsAndBadLinesButRefusesBrokenRows()
    {
        // The byte-order mark, the "#" comment, the line without a tab and the blank line are
        // skipped. An empty value is kept, and an identical repeated row is accepted.
        var rows = PatchEngine.Parse("\uFEFF# note\r\n@a\tA\r\nno tab\n\n@empty\t\n@a\tA\n");
        Assert.Equal(new[] { "@a", "@empty" }, rows.Keys.OrderBy(x => x));
        Assert.Equal("", rows["@empty"]);
        // A row with two tabs, an empty key, or the same key with a different value throws
        // InvalidDataException rather than being skipped.
        Assert.Throws<InvalidDataException>(() => PatchEngine.Parse("@a\tA\tB\n"));
        Assert.Throws<InvalidDataException>(() => PatchEngine.Parse("\tA\n"));
        Assert.Throws<InvalidDataException>(() => PatchEngine.Parse("@a\tA\n@a\tB\n"));
    }

    [Fact]
    public void ValidKeepsTokensAndOneLine()
    {
        // Brace slots, numbers, tags and escaped "\\n" breaks must match between the two texts, in
        // any order. A real newline or tab in the translation fails, as does 3 against 4.
        Assert.True(PatchEngine.Valid("Deal {0} to 3 foes\\n<b>x</b>", "<b>적</b> 3명에게\\n{0}"));
        Assert.False(PatchEngine.Valid("Deal {0} to 3 foes", "적 4명에게 {0}"));
        Assert.False(PatchEngine.Valid("Deal {0}", "피해"));
        Assert.False(PatchEngine.Valid("A\\nB", "가\n나"));
        Assert.False(PatchEngine.Valid("A", "가\t나"));
    }

    [Fact]
    public void RunUsesOnlySeedRowsReviewedAgainstThisEnglish()
    {
        var dir = Temp();
        var target = Path.Combine(dir, "korean.txt");
        var source = "@same\tHello\n@stale\tNew text\n@tokens\tDeal {0}\n@number\tLevel 5\n@plain\tLevel 5\n@word.forms\tfoe|foes {0}\n";
        var seed = "@same\t안녕\n@stale\t옛 문장\n@tokens\t피해\n@number\t레벨 6\n@plain\t레벨 6\n@word.forms\t적|적들\n@extra\t추가\n";
        var hashes = Hashes("@same", "Hello", "@stale", "Old text", "@tokens", "Deal {0}", "@number", "Level 5", "@plain", "Level 5", "@word.forms", "foe|foes {0}");
        // A numeric record line is the key, then the hash of the English and the hash of the
        // Korean joined by "|". It allows "@number" to change 5 to 6, while "@plain", identical
        // but unlisted, is refused.
        var numeric = "@number\t" + PatchEngine.Hash("Level 5") + "|" + PatchEngine.Hash("레벨 6") + "\n";

        var result = PatchEngine.Run(source, seed, hashes, target, Path.Combine(dir, "state"), Path.Combine(dir, "backups"), numeric);
        var written = PatchEngine.Read(target);
        // "@stale" was hashed as "Old text", so its current English is kept, and "@tokens" falls
        // back to English because "피해" lacks "{0}". "@word.forms" is accepted without "{0}", and
        // "@extra" is written though the source has no such row.
        Assert.Equal(new[] { "안녕", "New text", "Deal {0}", "레벨 6", "Level 5", "적|적들", "추가" },
            new[] { "@same", "@stale", "@tokens", "@number", "@plain", "@word.forms", "@extra" }.Select(x => written[x]));
        Assert.Equal(3, result.Added);
        Assert.Equal(3, result.Review);
        // No target existed before this run, so there is nothing to back up.
        Assert.Null(result.Backup);
        var reasons = File.ReadAllText(Path.Combine(dir, "state", "review.tsv"));
        Assert.Contains("@stale\t번역 대조 자료 없음\tNew text", reasons);
        Assert.Contains("@tokens\t보호 기호 불일치\tDeal {0}", reasons);
        Assert.Contains("@plain\t보호 기호 불일치\tLevel 5", reasons);
    }

    [Fact]
    public void RunFlagsChangedAndVanishedEnglishAndBacksUpOnlyAChangedTarget()
    {
        var dir = Temp();
        var target = Path.Combine(dir, "korean.txt");
        var state = Path.Combine(dir, "state");
        var backups = Path.Combine(dir, "backups");
        var seed = "@a\t안녕\n@gone\t잘 가\n@mine\t{0} 내 것\n";
        var hashes = Hashes("@a", "Hello", "@gone", "Bye", "@mine", "Mine {0}");
        PatchEngine.Run("@a\tHello\n@gone\tBye\n@mine\tMine {0}\n", seed, hashes, target, state, backups);
        File.WriteAllText(target, File.ReadAllText(target).Replace("{0} 내 것", "나의 것"));

        // The new source changes "@a"'s English and drops "@gone", while the target's "@mine" edit
        // removed "{0}". "@a" falls back to English, "@gone" keeps its Korean, and the edit stays
        // but is flagged, each with its own reason.
        var changed = PatchEngine.Run("@a\tHello there\n@mine\tMine {0}\n", seed, hashes, target, state, backups);
        var written = PatchEngine.Read(target);
        Assert.Equal("Hello there", written["@a"]);
        Assert.Equal("잘 가", written["@gone"]);
        Assert.Equal("나의 것", written["@mine"]);
        var reasons = File.ReadAllText(Path.Combine(state, "review.tsv"));
        Assert.Contains("@a\t원문 변경\tHello there", reasons);
        Assert.Contains("@gone\t원문에서 사라짐: 번역 보존\t잘 가", reasons);
        Assert.Contains("@mine\t수동 번역 보호 기호 검토\tMine {0}", reasons);
        Assert.True(changed.Changed);
        Assert.Contains("@a\t안녕", File.ReadAllText(changed.Backup));

        // Rerunning on unchanged inputs writes nothing new: no backup, the earlier change reason
        // leaves review.tsv, and the backups folder still holds one file.
        var again = PatchEngine.Run("@a\tHello there\n@mine\tMine {0}\n", seed, hashes, target, state, backups);
        Assert.False(again.Changed);
        Assert.Null(again.Backup);
        Assert.DoesNotContain("원문 변경", File.ReadAllText(Path.Combine(state, "review.tsv")));
        Assert.Single(Directory.GetFiles(backups));
    }

    [Fact]
    public void RunRefusesAnEmptySourceBeforeWritingAnything()
    {
        var dir = Temp();
        // A source holding only a comment has no rows. Run throws before creating the target,
        // state or backups, and dir doubles as the backups folder so it must stay empty.
        Assert.Throws<InvalidDataException>(() => PatchEngine.Run("# nothing\n", "@a\t가\n", "", Path.Combine(dir, "korean.txt"), Path.Combine(dir, "state"), dir));
        Assert.Empty(Directory.GetFileSystemEntries(dir));
    }
}
