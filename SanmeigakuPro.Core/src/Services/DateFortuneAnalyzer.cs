/*
 * Rates one calendar day for a person's chart. It takes the day's pillar and collects combinations
 * and clashes against the chart's year, month and day pillars. It also checks the day branch
 * against the chart's void group and compares the day's elements with the guardian stems'
 * elements. These results become a score, a mark, a headline, a calendar note and a list of
 * reasons.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>指定日の運勢（意思決定支援）の結果。</summary>
/// <param name="IsNeutral">命式との強い作用も守護神の気もない穏やかな日なら true。</param>
/// <param name="IsTenchusatsuDay">空亡日（天中殺）に当たる日なら true。</param>
public sealed record DateFortune(
    string DateLabel,
    string Kanji,
    string Mark,
    string Headline,
    IReadOnlyList<string> Reasons,
    string CalendarNote = "",
    bool IsNeutral = false,
    bool IsTenchusatsuDay = false);

/// <summary>
/// 指定日の運勢。生年月日だけでは出せない「この日は？」を、
/// その日の干支を絡めて評価する。既存の <see cref="IsouAnalyzer"/> を流用して
/// 合・冲・刑害破を拾い、命式で色付けして ○◎△ に落とす。
/// </summary>
public static class DateFortuneAnalyzer
{
    public static DateFortune Analyze(ChartResult chart, DateOnly date)
    {
        var p = SanmeigakuCalculationEngine.DayPillar(date);
        var hits = IsouAnalyzer.AnalyzeAgainstFull(
            chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "この日", p);
        var isVoid = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, p.Branch);
        // Missing guardian data gives an empty element list, so neither highlight flag can be set.
        var guardianElements = (chart.Shugojin?.PrimaryStems ?? "").Select(c => Sexagenary.StemElement(c.ToString())).Distinct().ToArray();
        var highlightsStem = guardianElements.Contains(Sexagenary.StemElement(p.Stem));
        var highlightsBranch = guardianElements.Contains(Sexagenary.BranchElement(p.Branch));

        var meaningful = hits.Any(h => h.Kind is "干合" or "支合" or "正気半会" or "雑気半会" or "三合会局");
        var moved = hits.Any(h => h.Kind == "支冲");
        var friction = hits.Any(h => h.Kind is "刑" or "害" or "破");

        var reasons = new List<string>();
        foreach (var h in hits) reasons.Add(h.Kind + "（" + h.Members + "）");

        // A combination adds 2, a guardian element adds 1, a clash subtracts 2, friction subtracts
        // 1 and a void day subtracts 2, so a combination plus a guardian element gives 3.
        int score = 0;
        if (meaningful) score += 2;
        if (highlightsStem || highlightsBranch)
        {
            score += 1;
            reasons.Add("守護神の気が巡る日");
        }
        if (moved) score -= 2;
        if (friction) score -= 1;
        if (isVoid)
        {
            score -= 2;
            reasons.Add(chart.Profile.VoidLabel + "の日");
        }

        // A clash or a void day forces △ whatever the score. Otherwise a score of 2 or more gives
        // ◎, so a combination alone earns ◎, while a guardian element alone stays ○.
        string mark = (moved || isVoid) ? "△" : score >= 2 ? "◎" : "○";
        // The headline and the note follow the same priority, void first and then clash. A
        // combination whose score fell below 2 because of friction gets the friction text.
        string headline = isVoid
            ? chart.Profile.VoidLabel + "の日。大きな決断より、整える・見送るのに向きます"
            : moved ? "変動の日。環境が動きやすく、大事は慎重に"
            : meaningful && score >= 2 ? "縁・好機の日。人と会う・始めるのに向きます"
            : friction ? "摩擦に注意の日。足元を固めて進めましょう"
            : (highlightsStem || highlightsBranch) ? "追い風の日。守護神の気が後押しします"
            : "穏やかな日。平常どおり進められます";

        var hasGuardianElement = highlightsStem || highlightsBranch;
        var isNeutral = !isVoid && !moved && !meaningful && !friction && !hasGuardianElement;

        var note = isVoid
            ? chart.Profile.VoidLabel + "日（新規の決断・契約は控えめに）"
            : moved
                ? "命式と対冲（予定変更が起きやすい）"
                : meaningful && score >= 2
                    ? "命式と合（縁談・契約・スタートに吉）"
                    : friction
                        ? "刑・害・破（摩擦に注意）"
                        : meaningful ? "命式と合（縁が動きやすい）"
                        : hasGuardianElement ? "守護神の気が巡る日"
                        : "";

        // Reasons hold only hit names, the guardian line and the void line, so a day with none of
        // these gets a calm default line.
        if (reasons.Count == 0) reasons.Add("命式と強い作用はなく、穏やかに過ごせる日です");

        return new DateFortune(date.ToString("yyyy年M月d日"), p.Kanji, mark, headline, reasons, note, isNeutral, isVoid);
    }
}
