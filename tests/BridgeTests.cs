/*
 * Runs the example host twice, once with the default Korean setting and once with Raw turned on.
 * Each bridge's installed message and reviewed Korean line are then checked against the first
 * output, and its own English line against the second.
 */
using System;
using Xunit;

/// <summary>PoV's hard-coded texts through the startup: Korean when it is selected, PoV's own text with Raw on.</summary>
public class BridgeTests
{
    /// <summary>
    /// Lazy statics run each configuration's host process once and share it across every InlineData
    /// row, rather than starting a process per row.
    /// </summary>
    private static readonly Lazy<string> korean = new Lazy<string>(() => Host.Run(Host.Game(), "P"));
    private static readonly Lazy<string> raw = new Lazy<string>(() => Host.Run(Host.Game("Korean\nRaw = true"), "P"));

    [Theory]
    [InlineData("여러 줄 원문 연결: 1개", "왼쪽 클릭: 배우기\n  오른쪽 클릭: 잊기", "Left click: learn\n  Right click: forget")]
    [InlineData("능력치 보조 명칭 연결: 1개", "공격 속도", "attack speed")]
    [InlineData("구버전 표시 1곳을 PoV의 언어 조회에 연결했습니다.", "구버전", "Legacy")]
    [InlineData("장비창의 검수된 고정 문구를", "양손", "Two-handed")]
    [InlineData("구버전 속성 설명의 검수된 고정 문구를", "공격에 화염 피해 추가", "Adds fire damage to attacks")]
    public void BridgeShowsReviewedKoreanAndLeavesRawTextAlone(string installed, string reviewed, string own)
    {
        Assert.Contains(installed, korean.Value);
        // The leading newline with two-space indent and the trailing newline match one whole
        // printed screen line, so the same text inside a longer line does not pass.
        Assert.Contains("\n  " + reviewed + "\n", korean.Value);
        Assert.Contains("\n  " + own + "\n", raw.Value);
    }
}
