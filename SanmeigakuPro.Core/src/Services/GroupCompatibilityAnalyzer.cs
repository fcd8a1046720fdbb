/*
 * Scores every unordered pair in a group with the two-person compatibility analysis, labels each
 * pair by score band, and builds a summary from the truncated average and the strongest pair.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>グループ相性（3名以上の組）の結果。</summary>
public sealed record GroupCompatibilityAnalysis(
    IReadOnlyList<GroupPair> Pairs, string Summary);

/// <summary>
/// グループ相性解析。既存 2者相性を全組に適用し、
/// 平均・全体サマリを算出する。
/// </summary>
public static class GroupCompatibilityAnalyzer
{
    public static GroupCompatibilityAnalysis Analyze(
        IReadOnlyList<(string Label, ChartResult Chart)> members)
    {
        var pairs = new List<GroupPair>();
        for (var i = 0; i < members.Count; i++)
        {
            // Starting j at i + 1 visits each pair once and skips self-pairs, so four members give
            // six pairs.
            for (var j = i + 1; j < members.Count; j++)
            {
                var pair = CompatibilityAnalyzer.Analyze(members[i].Chart, members[j].Chart);
                // Bands: 70 or more is good, 50 to 69 is standard, below 50 needs effort, so a
                // score of 69 falls to standard.
                pairs.Add(new GroupPair(members[i].Label, members[j].Label, pair.TotalScore,
                    pair.TotalScore >= 70 ? "好相性" : pair.TotalScore >= 50 ? "標準" : "要工夫"));
            }
        }
        // Fewer than two members leave no pairs, so the average is guarded and the summary asks
        // for more members.
        var avg = pairs.Count == 0 ? 0 : (int)pairs.Average(p => p.Score);
        var best = pairs.OrderByDescending(p => p.Score).FirstOrDefault();
        var summary = pairs.Count == 0
            ? "メンバーを2名以上選んでください。"
            : $"{members.Count}名・{pairs.Count}組の平均 {avg} 点。" +
              (best is null ? "" : $"最も結びつきが強いのは {best.NameA}×{best.NameB}（{best.Score}点）。");
        return new GroupCompatibilityAnalysis(pairs, summary);
    }
}
