/*
 * Builds the lookup types straight from small in-memory tables of key and text, Korean first and
 * English second, without touching files. Each test pins which rows a lookup accepts, and what it
 * returns or leaves unchanged when nothing safely matches. It also checks how the language name,
 * the Raw flag or a differing English text can block a result.
 */
using System;
using System.Collections.Generic;
using PoVKoreanAutoPatcher;
using Xunit;

/// <summary>The lookups behind the comparison window and the bridges.</summary>
public class LookupTests
{
    /// <summary>
    /// Pairs are read as key, value, key, value. A repeated key keeps its last value, and an odd
    /// count throws on the missing value.
    /// </summary>
    private static Dictionary<string, string> Rows(params string[] pairs)
    {
        var rows = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 0; index < pairs.Length; index += 2) rows[pairs[index]] = pairs[index + 1];
        return rows;
    }

    [Fact]
    public void ConvertWholeTriesExactThenNumberShapeThenTheMostSpecificPattern()
    {
        var lookup = new DisplayLookup(
            Rows("@title", "패시브 트리", "@life", "체력 10 증가", "@damage", "{0} 피해", "@fire", "화염 {0} 피해", "@multi", "첫 줄\\n둘째 줄", "@unit.forms", "개"),
            Rows("@title", "Passive Tree", "@life", "Life +10", "@damage", "{0} damage", "@fire", "{0} fire damage", "@multi", "First\\nSecond", "@unit.forms", "piece"));
        Assert.Equal("Passive Tree", lookup.ConvertWhole("패시브 트리"));
        Assert.Equal("First\nSecond", lookup.ConvertWhole("첫 줄\n둘째 줄"));
        // "체력 25 증가" has no exact row, but with its number treated as a slot it has the same shape
        // as the "@life" row, so 25 replaces 10 in "Life +10".
        Assert.Equal("Life +25", lookup.ConvertWhole("체력 25 증가"));
        // Only the "{0} 피해" pattern fits, so "냉기" fills its slot unchanged.
        Assert.Equal("냉기 damage", lookup.ConvertWhole("냉기 피해"));
        // Both "{0} 피해" and "화염 {0} 피해" fit; the more specific one wins, giving 12 in "{0} fire
        // damage".
        Assert.Equal("12 fire damage", lookup.ConvertWhole("화염 12 피해"));
        // The "@unit.forms" row does not convert "개", which comes back unchanged.
        Assert.Equal("개", lookup.ConvertWhole("개"));
        Assert.Equal("모르는 말", lookup.ConvertWhole("모르는 말"));
    }

    [Fact]
    public void ConvertWholeLeavesAmbiguousTextAsItIs()
    {
        var lookup = new DisplayLookup(
            Rows("@a", "확인", "@b", "확인", "@and", "{0} 및 {1}", "@or", "{1} 및 {0}", "@hp", "체력 5", "@mp", "체력 6"),
            Rows("@a", "OK", "@b", "Check", "@and", "{0} and {1}", "@or", "{0} or {1}", "@hp", "Life 5", "@mp", "Health 6"));
        // "@a" and "@b" share the Korean "확인" but have different English, so the text stays as it
        // is.
        Assert.Equal("확인", lookup.ConvertWhole("확인"));
        // Both patterns fit "가 및 나" with their slots in opposite order and different English, so
        // no single answer exists and the text is kept.
        Assert.Equal("가 및 나", lookup.ConvertWhole("가 및 나"));
        // "체력 7" fits the number shape of both "체력 5" and "체력 6", whose English differs, so it is
        // kept.
        Assert.Equal("체력 7", lookup.ConvertWhole("체력 7"));
    }

    [Fact]
    public void FallbackStatNamesNeedKoreanTheExactEnglishAndTheirRebuiltMasteryName()
    {
        var lookup = new FallbackStatLookup(
            Rows("@fallback.stat.AttackSpd_Flat", "공격 속도", "@fallback.stat.MasteryAxe2", "도끼 숙련", "@fallback.stat.MasterySword2", "검 숙련", "@fallback.stat.MasteryCritChance2", "치명타 확률 숙련",
                "@fallback.stat.Life_Flat", "Life", "@fallback.stat.Armour_Pct", "방어구 {0}", "@fallback.stat.Block_Pct", "막기 3"),
            Rows("@fallback.stat.AttackSpd_Flat", "attack speed", "@fallback.stat.MasteryAxe2", "mastery axe2", "@fallback.stat.MasterySword2", "sword mastery 2", "@fallback.stat.MasteryCritChance2", "mastery critical strike chance2",
                "@fallback.stat.Life_Flat", "life", "@fallback.stat.Armour_Pct", "armour", "@fallback.stat.Block_Pct", "block 2"));
        // Only three of seven rows count. Life_Flat's value is not Korean, Armour_Pct and
        // Block_Pct differ from their English in slots or numbers, and MasterySword2's English
        // does not follow the "mastery ... 2" form used by the other mastery rows.
        Assert.Equal(3, lookup.Count);
        Assert.True(lookup.TryTranslate("MasteryCritChance2", "mastery critical strike chance2", "Korean", false, out _));
        Assert.True(lookup.TryTranslate("MasteryAxe2", "mastery axe2", "Korean", false, out var mastery));
        Assert.Equal("도끼 숙련", mastery);
        // The language name is compared without case. Any other language, Raw set to true, or an
        // English text that differs in any way gives false with a null result.
        Assert.True(lookup.TryTranslate("AttackSpd_Flat", "attack speed", "korean", false, out _));
        Assert.False(lookup.TryTranslate("AttackSpd_Flat", "attack speed", "English", false, out _));
        Assert.False(lookup.TryTranslate("AttackSpd_Flat", "attack speed", "Korean", true, out _));
        Assert.False(lookup.TryTranslate("AttackSpd_Flat", "attack rate", "Korean", false, out var none));
        Assert.Null(none);
    }

    [Fact]
    public void RawTextServesOnlyReviewedMultiLineKoreanRequests()
    {
        var lookup = new RawTextLookup(Rows("Fire\\nDamage", "화염\\n피해", "@key\\nline", "키\\n줄", "Cold\\nDamage", "Cold\\nDamage", "Lone\\nLine", "한 줄"));
        // Only the "Fire\nDamage" row qualifies. The "@key" row is keyed like a translation key,
        // Cold's value equals its English, and "Lone\nLine" maps to a single line.
        Assert.Equal(1, lookup.Count);
        // A "\r\n" in the request is matched as a line break, and the stored "\\n" comes back as a
        // real newline.
        Assert.True(lookup.TryTranslate("Fire\r\nDamage", "Korean", false, out var value));
        Assert.Equal("화염\n피해", value);
        Assert.False(lookup.TryTranslate("Fire\nDamage", "English", false, out _));
        Assert.False(lookup.TryTranslate("Fire\nDamage", "korean", true, out _));
        // A request holding a literal backslash and n, rather than a line break, does not match.
        Assert.False(lookup.TryTranslate("Fire\\nDamage", "korean", false, out _));
    }

    [Fact]
    public void ReviewedLabelsNeedTheirPrefixTheSameEnglishAndRevisionOne()
    {
        Assert.Throws<ArgumentException>(() => new ReviewedLabelLookup("@ui.", Rows(), Rows()));
        var ko = Rows("@gear.words.two", "양손\\n무기", "@gear.words.bad", "Bad", "@legacy.loot.affix.fire.rev1", "화염 {0}");
        var en = Rows("@gear.words.two", "Two\\nhanded", "@gear.words.bad", "Bad", "@legacy.loot.affix.fire.rev1", "Fire {0}");
        var gear = new ReviewedLabelLookup("@gear.words.", ko, en);
        // The key is given without its prefix, the English may use "\r\n" for the stored "\\n",
        // and the language name is compared without case.
        Assert.True(gear.TryGet("two", "Two\r\nhanded", "KOREAN", false, out var value));
        Assert.Equal("양손\n무기", value);
        Assert.False(gear.TryGet("two", "Two handed", "Korean", false, out _));
        Assert.False(gear.TryGet("two", "Two\nhanded", "Korean", true, out _));
        // "Bad" is the same in both tables, so the row is refused.
        Assert.False(gear.TryGet("bad", "Bad", "Korean", false, out _));
        var affix = new LegacyAffixLabelLookup(ko, en);
        // Affix rows are keyed with a ".rev" suffix, and only revision 1 is found; revision 2
        // returns false with a null result.
        Assert.True(affix.TryGet("fire", 1, "Fire {0}", "Korean", false, out _));
        Assert.False(affix.TryGet("fire", 2, "Fire {0}", "Korean", false, out var other));
        Assert.Null(other);
    }
}
