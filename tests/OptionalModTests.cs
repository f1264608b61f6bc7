/*
 * Runs the host with the optional PoV UI and Beyond folders present, and again after deleting
 * them, checking their messages and screen lines. After removal the main Korean merge must still
 * report completion with no warning and no mention of either mod.
 */
using System.IO;
using Xunit;

/// <summary>PoV UI and Beyond through the startup, when installed and when removed.</summary>
public class OptionalModTests
{
    [Fact]
    public void PovUiLabelAndGemWordShowTheReviewedKorean()
    {
        var output = Host.Run(Host.Game(), "I");
        Assert.Contains("선택 설치된 PoV UI의 검수 문구를 연결했습니다.", output);
        Assert.Contains("\n  장비\n  루비\n", output);
    }

    [Fact]
    public void BeyondGetsOnlyItsMissingKoreanKeysAndTheTabletLines()
    {
        var game = Host.Game();
        Host.Write(game, "BepInEx/config/brom8.beyond.cfg", "[General]\nLanguage = Korean\n");
        // The first run lays out the plug-in folders. The Korean file then holds one existing key,
        // so the next run must add only the missing keys and keep the existing "tablet.title"
        // text.
        Host.Run(game);
        Host.Write(game, "BepInEx/plugins/Beyond/Korean.json", "{\"tablet.title\": \"내 석판\"}");
        var output = Host.Run(game, "B");
        Assert.Contains("비욘드 한국어 1키를 추가했습니다.", output);
        Assert.Contains("\n  내 석판\n  석판에 아이템을 올려 그 속성을 비춰 보세요\n  ‘넘치는’ 효과로 속성을 옮길 확률: 12%\n  추가 속성을 옮길 확률 증가: 8%\n", output);
    }

    [Fact]
    public void RemovedModsAreSkippedWithoutAWarning()
    {
        var game = Host.Game();
        Host.Run(game);
        Directory.Delete(Path.Combine(game, "BepInEx/plugins/Beyond"), true);
        Directory.Delete(Path.Combine(game, "BepInEx/plugins/PovUI"), true);
        var output = Host.Run(game, "I", "B");
        Assert.Contains("한국어 처리 완료.", output);
        Assert.DoesNotContain("Warning", output);
        Assert.DoesNotContain("PoV UI", output);
        Assert.DoesNotContain("비욘드", output);
    }
}
