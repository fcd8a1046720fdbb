/*
 * Turns an already computed compatibility result and two charts into one multi-section plain-text
 * report. Generate resolves the two display names, then calls the Append helpers in a fixed order
 * on a shared StringBuilder. Each helper writes a bracketed heading, its lines, and a closing
 * blank line. Generate trims the trailing blank lines at the end.
 */
using System;
using System.Linq;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text;

/// <summary>
/// 相性鑑定の<b>算出済み結果</b>（<see cref="CompatibilityResult"/>）から、総合所見の本文を合成する。
/// </summary>
public sealed class CompatibilityReadingTextGenerator : ICompatibilityReadingTextGenerator
{
    public string Generate(ChartResult chartA, ChartResult chartB, CompatibilityResult result)
    {
        ArgumentNullException.ThrowIfNull(chartA);
        ArgumentNullException.ThrowIfNull(chartB);
        ArgumentNullException.ThrowIfNull(result);

        // Null, empty or whitespace-only display names all get the generic label, so every later
        // sentence has a name to use.
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? "お一人目" : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? "お二人目" : chartB.Input.DisplayName;

        var sb = new System.Text.StringBuilder();

        // The section order set here is the order of the finished text. Each helper ends with a
        // blank line, which keeps the sections apart.
        AppendOverview(sb, nameA, nameB, result);
        AppendIsouRelations(sb, result);
        AppendThemes(sb, result);
        AppendElementComplement(sb, result);
        AppendTenchusatsu(sb, result);
        AppendFindings(sb, nameA, nameB, result);

        // TrimEnd removes the blank lines left by the final section, so the text does not end with
        // empty lines.
        return sb.ToString().TrimEnd();
    }

    /// <summary>総合所見（相性）：結果の総括と、相性の読み方の冒頭。</summary>
    private static void AppendOverview(System.Text.StringBuilder sb, string nameA, string nameB, CompatibilityResult result)
    {
        // The headline grade comes from the theme named 総合, and the score comes from TotalScore.
        // If no theme has that name, the grade prints as a dash.
        var overall = result.Themes.FirstOrDefault(t => t.Theme == "総合");
        sb.AppendLine("【総合所見（相性）】");
        sb.AppendLine(
            $"{nameA}様と{nameB}様の相性は、総合{result.TotalScore}点（{overall?.Grade ?? "—"}）です。" +
            "算命学の相性鑑定（位相法ベース）で、日干・日支の縁、天中殺グループの重なり、五行の補い合いから読み解きます。");
        sb.AppendLine(result.Summary);
        AppendBlank(sb);
    }

    private static void AppendIsouRelations(System.Text.StringBuilder sb, CompatibilityResult result)
    {
        sb.AppendLine("【位相法（干合・支合・三合・冲刑害破など）】");
        // An empty relations list still gets one sentence, so the heading is never left bare.
        if (result.Relations.Count == 0)
        {
            sb.AppendLine("際立った合・冲は見つかりませんでした。");
        }
        else
        {
            foreach (var r in result.Relations)
            {
                sb.AppendLine($"・{r.Category}｜{r.Relation}（{r.Members}）：{r.Note}");
            }
        }

        AppendBlank(sb);
    }

    private static void AppendThemes(System.Text.StringBuilder sb, CompatibilityResult result)
    {
        sb.AppendLine("【テーマ別相性】");
        // Themes print in list order, and 総合 appears again here. An empty list leaves only the
        // heading.
        foreach (var theme in result.Themes)
        {
            sb.AppendLine($"・{theme.Theme}：{theme.Score}点（{theme.Grade}） — {theme.Comment}");
        }

        AppendBlank(sb);
    }

    private static void AppendElementComplement(System.Text.StringBuilder sb, CompatibilityResult result)
    {
        sb.AppendLine("【五行の補完】");
        sb.AppendLine(result.ElementComplementNote);
        AppendBlank(sb);
    }

    private static void AppendTenchusatsu(System.Text.StringBuilder sb, CompatibilityResult result)
    {
        sb.AppendLine("【天中殺】");
        sb.AppendLine(result.TenchusatsuNote);
        AppendBlank(sb);
    }

    private static void AppendFindings(System.Text.StringBuilder sb, string nameA, string nameB, CompatibilityResult result)
    {
        sb.AppendLine("【総括ポイント】");
        foreach (var f in result.Findings)
        {
            sb.AppendLine($"・{f}");
        }

        // This blank line separates the bullet list from the closing paragraph.
        sb.AppendLine();
        sb.AppendLine(
            $"{nameA}様と{nameB}様、それぞれの個性と天中殺・五行の違いを尊重しながら、" +
            "上記のポイントを日々の関わり方に役立ててください。" +
            "守護神論など流派差の大きい参考技法は、断定を避けた参考情報としてご覧ください。");
        AppendBlank(sb);
    }

    private static void AppendBlank(System.Text.StringBuilder sb)
    {
        sb.AppendLine();
    }
}
