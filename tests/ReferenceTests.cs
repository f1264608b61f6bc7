/*
 * Covers ReferenceLanguageAliases reading and loading reference language files. It also covers
 * ComparisonPage.Build, which turns captured screen texts into current and English pairs for the
 * comparison window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PoVKoreanAutoPatcher;
using Xunit;

/// <summary>Reference language files and the comparison text built from them.</summary>
public class ReferenceTests
{
    [Fact]
    public void ParseDropsConflictingKeysAndCountsMalformedRows()
    {
        // "@a" appears twice with the same text and is kept. "@b" has B1, B2, B1, so it is dropped
        // and counted once. The empty key, the tab-less line and the three-field row make three
        // malformed rows.
        var result = ReferenceLanguageAliases.Parse("\uFEFF# note\r\n@a\tA\n@b\tB1\n@b\tB2\n@b\tB1\n\tno key\nno tab\n@c\tC\tD\n@a\tA\n");
        Assert.Equal(new Dictionary<string, string> { ["@a"] = "A" }, result.Rows);
        Assert.Equal(1, result.ConflictingKeys);
        Assert.Equal(3, result.MalformedRows);
    }

    [Fact]
    public void AddDirectoryMapsEachFilesRowsToTheEnglishAndSkipsTheTemplate()
    {
        var dir = Directory.CreateTempSubdirectory("pov-reference-").FullName;
        File.WriteAllText(Path.Combine(dir, "russian.txt"), "@a\tАльфа\n@unknown\tX\n");
        File.WriteAllText(Path.Combine(dir, "template.txt"), "@a\tTEMPLATE\n");
        var native = new Dictionary<string, string>();
        var english = new Dictionary<string, string>();
        var warnings = new List<string>();
        // Rows are keyed as "local:" plus file name plus ":" plus key in both tables. "@unknown"
        // has no English row and template.txt is skipped, so only one entry results.
        ReferenceLanguageAliases.AddDirectory(dir, new Dictionary<string, string> { ["@a"] = "Alpha" }, native, english, warnings.Add);
        Assert.Equal(new Dictionary<string, string> { ["local:russian.txt:@a"] = "Альфа" }, native);
        Assert.Equal("Alpha", english["local:russian.txt:@a"]);
        Assert.Empty(warnings);
        // A missing folder gives one warning instead of an exception.
        ReferenceLanguageAliases.AddDirectory(Path.Combine(dir, "missing"), english, native, english, warnings.Add);
        Assert.StartsWith("추가 언어 참고자료를 읽지 못했습니다.", Assert.Single(warnings));
    }

    [Fact]
    public void BuildShowsEachDistinctTextOnceWithoutTagsConvertedLineByLine()
    {
        var lookup = new DisplayLookup(
            new Dictionary<string, string> { ["@t"] = "패시브 트리", ["@l"] = "첫 줄" },
            new Dictionary<string, string> { ["@t"] = "Passive Tree", ["@l"] = "First line" });
        // Repeated and blank texts are skipped, tags are removed, and "\\n" splits a text into
        // lines converted one at a time, so the unknown "모름" stays. The limit of 2 leaves out the
        // third distinct text.
        var page = ComparisonPage.Build(new[] { "<b>패시브 트리</b>", "<b>패시브 트리</b>", " ", "첫 줄\\n모름", "셋째" }, lookup, 2);
        Assert.Equal("현재: 패시브 트리\n영어: Passive Tree\n\n현재: 첫 줄\n모름\n영어: First line\n모름\n\n", page);
        // When every text is blank, Build returns the fixed empty message instead of pairs.
        Assert.Equal("비교할 문구가 없습니다. 툴팁을 띄운 뒤 다시 읽어주세요.", ComparisonPage.Build(new[] { "", " " }, lookup));
    }
}
