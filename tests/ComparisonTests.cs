/*
 * Drives the comparison window by piping key and click lines into the host, then reads which
 * printed screens carry the window title. The tests cover the shortcut, the settings file that
 * changes or disables it, and a non-English reference file that supplies the current-language
 * column.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The English comparison window over PoV's tree window, through the startup.</summary>
public class ComparisonTests
{
    private const string Title = "영어 원문 대조 · 화면 문구는 변경하지 않습니다";

    /// <summary>
    /// Each printed screen begins with "[screen]\n", and Skip(1) drops the text before the first
    /// one, so the result holds one flag per screen, in print order.
    /// </summary>
    private static bool[] Opened(string output) => output.Split("[screen]\n").Skip(1).Select(x => x.Contains(Title)).ToArray();

    [Fact]
    public void ShortcutTogglesTheComparisonOnlyOverTheOpenPovWindowAndNotWhileTyping()
    {
        var output = Host.Run(Host.Game(), "F1", "P", "click Search", "F1", "click Bugs", "F1", "click 다시 읽기", "click 닫기", "F1", "F1", "P", "F1");
        Assert.Equal(new[] { false, true, false, true, false, false }, Opened(output));
        Assert.Contains("\n  F1\n  누르면 영어 대조창을 열거나 닫습니다. (오역 확인)\n", output);
        Assert.Contains("\n  현재: 패시브 트리\n  영어: Passive Tree\n", output);
        Assert.Contains("\n  현재: 남은 포인트: 12\n  영어: Points left: 12\n", output);
        Assert.DoesNotContain("[host]", output.Substring(output.IndexOf("[screen]")));
    }

    [Fact]
    public void ShortcutAndSwitchComeFromTheSettings()
    {
        var game = Host.Game();
        // Writing only the shortcut key leaves the switch at its default, so F1 no longer toggles
        // the window and F2 does.
        Host.Write(game, "BepInEx/config/korean.pov.autopatcher.cfg", "[번역 비교]\n단축키 = F2\n");
        Assert.Equal(new[] { false, true }, Opened(Host.Run(game, "P", "F1", "F2")));
        Assert.Contains("\n  F2\n", Host.Run(game, "P"));
        Host.Write(game, "BepInEx/config/korean.pov.autopatcher.cfg", "[번역 비교]\n사용 = false\n");
        Assert.DoesNotContain("누르면", Host.Run(game, "P", "F1"));
    }

    [Fact]
    public void AnotherLanguageFileBesideEnglishFeedsTheComparisonAndItsBadRowsAreWarned()
    {
        var game = Host.Game("Russian");
        Host.Run(game);
        // The file holds one usable title row, the same key twice with different text, and a line
        // without a tab. The expected warning counts one duplicate key and one bad row, and the
        // title row still fills the current column.
        Host.Write(game, "BepInEx/plugins/PathOfValheiman/Translations/russian.txt",
            "@ui.tree.title\tПассивное дерево\n@ui.tree.points\tОчки: {0}\n@ui.tree.points\tОсталось: {0}\nбез табуляции\n");
        var output = Host.Run(game, "P", "F1");
        Assert.Contains("참고 언어 파일 russian.txt: 서로 다른 중복 1키, 잘못된 형식 1행 제외.", output);
        Assert.Contains("\n  현재: Пассивное дерево\n  영어: Passive Tree\n", output);
    }
}
