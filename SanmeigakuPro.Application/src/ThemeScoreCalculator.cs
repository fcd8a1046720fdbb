/*
 * Turns a chart's luck cycles and yearly fortunes into a level per theme and year, with a reason
 * code and a Japanese reason text, and builds a profile summary per theme. Compute matches each
 * year to the decade cycle covering that age and builds up to two layers, decade and annual. A
 * Tenchusatsu flag on any layer forces LevelAdjust; otherwise the level is the number of layers
 * whose star is in the theme's set. ComputeCompatibilityOverlap runs Compute per person for the
 * relationship theme only and merges the years both share. All state is read-only lookup tables.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>大運・年運の星からテーマ別の吉凶を計算する静的クラス。</summary>
public static class ThemeScoreCalculator
{
    /// <summary>
    /// Star-based levels equal a hit count over at most two layers, so 0–2 map to these three;
    /// LevelAdjust is only ever set by a Tenchusatsu layer, never by counting.
    /// </summary>
    public const int LevelNormal = 0;
    public const int LevelRising = 1;
    public const int LevelStrong = 2;
    public const int LevelAdjust = 3;

    public const string DisclaimerText =
        "流れの目安であり、出来事を断定するものではありません。";

    public const string HealthDisclaimerText =
        "体調を整えたい年・生活で気をつけたい傾向の目安です。病名・体の部位・発症時期を示すものではありません。";

    public const string RelationshipDisclaimerText =
        "関係が動きやすい年の目安です。婚期・出産の時期を断定するものではありません。";

    public const string MovingDisclaimerText =
        "住まい・移動の動きが出やすい時期の目安です。算命学では方位までは判定しません（方位が出せるのは九星気学です）。";

    /// <summary>
    /// Marks rows where IsAllNormal is true; the footnote text explains the mark and must keep the
    /// same symbol.
    /// </summary>
    public const string NoMovementRowMark = "※";
    public const string NoMovementRowFootnote =
        "※ 印のテーマは、この期間に大きな動きが見られません。";

    /// <summary>
    /// An empty list returns false, so a period with no scores is not marked as having no movement.
    /// </summary>
    public static bool IsAllNormal(IReadOnlyList<ThemeYearScore> scores)
        => scores.Count > 0 && scores.All(s => s.Level == LevelNormal);

    public static string NoMovementNoticeText(string themeLabel)
        => $"この期間、{themeLabel}に大きな動きは見られません。";

    /// <summary>
    /// The indexer in DisplayName throws KeyNotFoundException for any ThemeKind value not listed
    /// here.
    /// </summary>
    private static readonly IReadOnlyDictionary<ThemeKind, string> DisplayNames =
        new Dictionary<ThemeKind, string>
        {
            [ThemeKind.Overall] = "総合運",
            [ThemeKind.Wealth] = "金運",
            [ThemeKind.Health] = "健康・体調",
            [ThemeKind.Relationship] = "恋愛・結婚",
            [ThemeKind.Career] = "仕事・転職",
            [ThemeKind.Moving] = "住まい・移動",
        };

    public static string DisplayName(ThemeKind theme) => DisplayNames[theme];

    /// <summary>
    /// Code feeds the machine-readable reason code and Label feeds the display text; Shusei is
    /// matched for most themes and Jusei for health.
    /// </summary>
    private sealed record ScoreLayer(
        string Label,
        string Code,
        bool IsTenchusatsu,
        string Shusei,
        string Jusei);

    /// <summary>
    /// Uses Male, so the relationship set here is 石門星 and 司禄星.
    /// </summary>
    public static IReadOnlyList<string> StarsFor(ThemeKind theme)
        => StarsFor(theme, Gender.Male);

    /// <summary>性別を受けて恋愛テーマの主星を切り替える（司禄星/牽牛星）。</summary>
    public static IReadOnlyList<string> StarsFor(ThemeKind theme, Gender gender) => theme switch
    {
        ThemeKind.Health => Array.Empty<string>(),
        ThemeKind.Relationship => gender == Gender.Female
            ? new[] { "石門星", "牽牛星" }
            : new[] { "石門星", "司禄星" },
        _ => ThemeStars[theme],
    };

    /// <summary>
    /// Looked up only for themes the switch in StarsFor does not handle first, so health and
    /// relationship never reach this table.
    /// </summary>
    private static readonly IReadOnlyDictionary<ThemeKind, string[]> ThemeStars =
        new Dictionary<ThemeKind, string[]>
        {
            [ThemeKind.Overall]      = ["貫索星", "石門星"],
            [ThemeKind.Wealth]       = ["禄存星", "司禄星"],
            [ThemeKind.Relationship] = ["石門星", "禄存星"],
            [ThemeKind.Career]       = ["車騎星", "牽牛星"],
            [ThemeKind.Moving]       = ["龍高星"],
            // health は固定配列を持たず、低活力の十二大従星「天」グループでスコアする。
        };

    /// <summary>
    /// Health matches these against a layer's Jusei, not its Shusei, in both BuildHealthScore and
    /// BuildProfile.
    /// </summary>
    public static readonly IReadOnlyList<string> HealthLowVitalityJuseiStars =
        ["天胡星", "天極星", "天馳星"];

    public static IReadOnlyList<string> JuseiStarsFor(ThemeKind theme) =>
        theme == ThemeKind.Health ? HealthLowVitalityJuseiStars : Array.Empty<string>();

    /// <summary>大運×年運から各年×テーマの吉凶を計算して返す（DB/ファイルには触れない）。</summary>
    public static IReadOnlyList<ThemeYearScore> Compute(
        ChartResult chart,
        IReadOnlyList<AnnualFortune> annuals,
        IReadOnlyList<ThemeKind>? themes = null)
    {
        ArgumentNullException.ThrowIfNull(chart);
        ArgumentNullException.ThrowIfNull(annuals);
        // A null theme list means every theme, in AllThemes order.
        themes ??= AllThemes;

        // Sorting here makes each theme's rows come out in ascending year order, whatever order
        // the caller passes.
        var orderedAnnuals = annuals.OrderBy(a => a.Year).ToList();
        var results = new List<ThemeYearScore>(themes.Count * orderedAnnuals.Count);

        // Theme is the outer loop, so results are grouped by theme and then ordered by year; the
        // capacity is exactly themes times years.
        foreach (var theme in themes)
        {
            foreach (var annual in orderedAnnuals)
            {
                // A null decade, for an age no cycle covers, still scores from the annual layer
                // alone.
                var decade = FindCoveringDecade(chart, annual.Age);
                results.Add(theme == ThemeKind.Health
                    ? BuildHealthScore(annual.Year, decade, annual)
                    : BuildStarScore(theme, annual.Year, decade, annual, chart.Input.Gender));
            }
        }

        return results;
    }

    /// <summary>
    /// Both bounds are inclusive and the first matching cycle wins, so with overlapping ranges the
    /// earlier listed cycle is used.
    /// </summary>
    private static LuckCycle? FindCoveringDecade(ChartResult chart, int age)
        => chart.LuckCycles.FirstOrDefault(c => age >= c.StartAge && age <= c.EndAge);

    private static ThemeYearScore BuildStarScore(
        ThemeKind theme, int year, LuckCycle? decade, AnnualFortune annual, Gender gender)
    {
        var layers = BuildLayers(decade, annual);
        var tenHits = layers.Where(l => l.IsTenchusatsu).ToList();
        // Any Tenchusatsu layer short-circuits matching, so a year with a Tenchusatsu decade is
        // LevelAdjust even if its annual star matches.
        if (tenHits.Count > 0)
        {
            return new ThemeYearScore(theme, year, LevelAdjust,
                TenchusatsuReasonCode(tenHits), TenchusatsuReasonText(tenHits));
        }

        // Ordinal comparison matches the star names exactly, character for character.
        var targetStars = new HashSet<string>(StarsFor(theme, gender), StringComparer.Ordinal);
        var hits = layers.Where(l => targetStars.Contains(l.Shusei)).ToList();
        // Example: decade Shusei 禄存星 and annual Shusei 司禄星 for Wealth gives two hits, level 2
        // (LevelStrong), and reason code "DECADE:禄存星;ANNUAL:司禄星".
        var level = hits.Count;
        var reasonCode = hits.Count == 0
            ? "NONE"
            : string.Join(";", hits.Select(h => $"{h.Code}:{h.Shusei}"));
        var reasonText = hits.Count == 0
            ? "この年は目立った巡りが見られず、平常運です。"
            : string.Join("、", hits.Select(h => $"{h.Label}で{h.Shusei}の巡り")) + "。";

        return new ThemeYearScore(theme, year, level, reasonCode, reasonText);
    }

    private static ThemeYearScore BuildHealthScore(int year, LuckCycle? decade, AnnualFortune annual)
    {
        var layers = BuildLayers(decade, annual);
        var tenHits = layers.Where(l => l.IsTenchusatsu).ToList();
        if (tenHits.Count > 0)
            return new ThemeYearScore(ThemeKind.Health, year, LevelAdjust,
                TenchusatsuReasonCode(tenHits), TenchusatsuReasonText(tenHits));

        // Here more hits means more low-vitality stars, so a higher level signals more care needed
        // rather than better fortune.
        var hits = layers.Where(l => HealthLowVitalityJuseiStars.Contains(l.Jusei)).ToList();
        var level = hits.Count;  // 0=NORMAL, 1=RISING, 2=STRONG
        var reasonCode = hits.Count == 0
            ? "NONE"
            : string.Join(";", hits.Select(h => $"{h.Code}:{h.Jusei}"));
        var reasonText = hits.Count == 0
            ? "この年は目立った巡りが見られず、平常運です。"
            : string.Join("、", hits.Select(h => $"{h.Label}は{h.Jusei}の巡り")) + "。生活で気をつけたい傾向がある年です。";

        return new ThemeYearScore(ThemeKind.Health, year, level, reasonCode, reasonText);
    }

    private static List<ScoreLayer> BuildLayers(LuckCycle? decade, AnnualFortune annual)
    {
        // The decade layer is added first, so reason codes and texts always list the decade before
        // the annual.
        var layers = new List<ScoreLayer>(2);
        if (decade != null)
            layers.Add(new ScoreLayer("大運", "DECADE", decade.IsTenchusatsu, decade.Shusei, decade.Jusei));
        layers.Add(new ScoreLayer("年運", "ANNUAL", annual.IsTenchusatsu, annual.Shusei, annual.Jusei));
        return layers;
    }

    /// <summary>
    /// Example: only the annual layer flagged gives "ANNUAL:天中殺"; both flagged give
    /// "DECADE:天中殺;ANNUAL:天中殺".
    /// </summary>
    private static string TenchusatsuReasonCode(IReadOnlyList<ScoreLayer> tenHits)
        => string.Join(";", tenHits.Select(h => $"{h.Code}:天中殺"));

    private static string TenchusatsuReasonText(IReadOnlyList<ScoreLayer> tenHits)
        => string.Join("、", tenHits.Select(h => $"{h.Label}が天中殺")) + "。整えたい時期です。";

    /// <summary>恋愛テーマの2人同年オーバーラップ計算。
    /// 各人の恋愛テーマを独立に判定し、両者に共通する年ごとに合成する。</summary>
    public static IReadOnlyList<ThemeYearScore> ComputeCompatibilityOverlap(
        ChartResult chartA, IReadOnlyList<AnnualFortune> annualsA, string labelA,
        ChartResult chartB, IReadOnlyList<AnnualFortune> annualsB, string labelB)
    {
        ArgumentNullException.ThrowIfNull(chartA);
        ArgumentNullException.ThrowIfNull(annualsA);
        ArgumentNullException.ThrowIfNull(chartB);
        ArgumentNullException.ThrowIfNull(annualsB);
        ArgumentNullException.ThrowIfNull(labelA);
        ArgumentNullException.ThrowIfNull(labelB);

        // Compute returns one score per annual here, so a year repeated in either list makes
        // ToDictionary throw ArgumentException.
        var scoresA = Compute(chartA, annualsA, new[] { ThemeKind.Relationship }).ToDictionary(s => s.Year);
        var scoresB = Compute(chartB, annualsB, new[] { ThemeKind.Relationship }).ToDictionary(s => s.Year);
        // Only years present for both people are kept, sorted ascending; a year held by just one
        // person is dropped.
        var sharedYears = annualsA.Select(a => a.Year).Where(scoresB.ContainsKey).OrderBy(y => y).ToList();

        var results = new List<ThemeYearScore>(sharedYears.Count);
        foreach (var year in sharedYears)
        {
            results.Add(BuildOverlapScore(year, scoresA[year], scoresB[year], labelA, labelB));
        }
        return results;
    }

    private static ThemeYearScore BuildOverlapScore(
        int year, ThemeYearScore a, ThemeYearScore b, string labelA, string labelB)
    {
        // LevelAdjust can only come from Tenchusatsu in BuildStarScore, so it serves as the
        // Tenchusatsu flag here.
        bool aTen = a.Level == LevelAdjust;
        bool bTen = b.Level == LevelAdjust;

        if (aTen && bTen)
        {
            var reasonCode = $"BOTH_TEN;A:{a.ReasonCode};B:{b.ReasonCode}";
            var reasonText = $"{labelA}様・{labelB}様の双方が整えたい時期に重なります（{labelA}様: {a.ReasonText} / {labelB}様: {b.ReasonText}）";
            return new ThemeYearScore(ThemeKind.Relationship, year, LevelAdjust, reasonCode, reasonText);
        }

        // A Tenchusatsu side counts as −1 and a normal side as its level. Example: A at level 1
        // and B at level 2 give 3, so LevelStrong; A Tenchusatsu and B at level 2 give 1, so
        // LevelRising.
        var combined = (aTen ? -1 : a.Level) + (bTen ? -1 : b.Level);
        var overlapLevel = combined switch
        {
            -1 => LevelAdjust,
            0 => LevelNormal,
            1 => LevelRising,
            _ => LevelStrong,
        };

        if (aTen || bTen)
        {
            // Orders the pair so the Tenchusatsu side is always named first in the text, whichever
            // of A or B it is.
            var (disadvantaged, disadvantagedName, advantaged, advantagedName) =
                aTen ? (a, labelA, b, labelB) : (b, labelB, a, labelA);
            // The code always keeps A then B, even when the text names B first.
            var reasonCode = $"ONE_TEN;A:{a.ReasonCode};B:{b.ReasonCode}";
            // The text depends on whether the other side has any star hit, not on the combined
            // level.
            var reasonText = advantaged.Level > LevelNormal
                ? $"{disadvantagedName}様に整えたい兆しがある一方、{advantagedName}様は恋愛・結婚運に動きが見られ、整えたい面と動きやすい面が同時に出やすい年です（{disadvantagedName}様: {disadvantaged.ReasonText} / {advantagedName}様: {advantaged.ReasonText}）"
                : $"{disadvantagedName}様の側に負荷が寄りやすい年です（{disadvantagedName}様: {disadvantaged.ReasonText}）。{advantagedName}様はこの年、恋愛・結婚運に目立った巡りが見られません。";
            return new ThemeYearScore(ThemeKind.Relationship, year, overlapLevel, reasonCode, reasonText);
        }

        // Holds the labels of the people with at least one hit, in A-then-B order, so the text can
        // name one or both.
        var advanced = new List<string>();
        if (a.Level > LevelNormal) advanced.Add($"{labelA}");
        if (b.Level > LevelNormal) advanced.Add($"{labelB}");
        var normalReasonCode = $"A:{a.ReasonCode};B:{b.ReasonCode}";
        var normalReasonText = advanced.Count == 0
            ? $"{labelA}様・{labelB}様とも、この年は恋愛・結婚運に目立った巡りが見られず、平常運です。"
            : $"{string.Join("・", advanced)}様の恋愛・結婚運が動きやすい年です（{labelA}様: {a.ReasonText} {labelB}様: {b.ReasonText}）";
        return new ThemeYearScore(ThemeKind.Relationship, year, overlapLevel, normalReasonCode, normalReasonText);
    }

    public static readonly IReadOnlyList<ThemeKind> AllThemes =
        [ThemeKind.Overall, ThemeKind.Wealth, ThemeKind.Health, ThemeKind.Relationship, ThemeKind.Career, ThemeKind.Moving];

    public sealed record ThemeProfile(
        string TypeLabel,
        string StarsText,
        string TenchusatsuGroupName,
        string SummaryText);

    /// <summary>
    /// Health lists every Jusei entry and flags the low-vitality ones; other themes match the
    /// chart's JintaiStars against the gender-aware star set.
    /// </summary>
    public static ThemeProfile BuildProfile(ChartResult chart, ThemeKind theme)
    {
        ArgumentNullException.ThrowIfNull(chart);

        if (theme == ThemeKind.Health)
        {
            var hits = chart.JuseiEntries
                .Where(j => HealthLowVitalityJuseiStars.Contains(j.Star))
                .ToList();
            // TypeLabel gets all Jusei entries here, while StarsText gets only the low-vitality
            // hits.
            var juseiEntriesText = string.Join("・", chart.JuseiEntries.Select(j => $"{j.Period}（{j.Star}）"));
            var starsText = hits.Count == 0
                ? "該当なし"
                : string.Join("・", hits.Select(j => $"{j.Period}（{j.Star}）"));
            // With no hits this adds nothing, so the summary moves straight on to the Tenchusatsu
            // group.
            var hitsText = hits.Count == 0
                ? ""
                : $"このうち{starsText}の時期は、体調を整える意識をやや高めに持つとよいでしょう。";
            var summaryText =
                $"{DisplayName(theme)}に関わる十二大従星は{juseiEntriesText}です。{hitsText}あなたの天中殺は{chart.Tenchusatsu.GroupName}です。";

            return new ThemeProfile(
                TypeLabel: juseiEntriesText,
                StarsText: starsText,
                TenchusatsuGroupName: chart.Tenchusatsu.GroupName,
                SummaryText: summaryText);
        }
        else
        {
            // In this branch TypeLabel gets the matched positions, or "該当なし" when none match,
            // while StarsText gets the full target star list.
            var targetStars = StarsFor(theme, chart.Input.Gender);
            var hits = chart.JintaiStars
                .Where(j => targetStars.Contains(j.Star))
                .ToList();
            var starsText = hits.Count == 0
                ? "該当なし"
                : string.Join("・", hits.Select(j => $"{j.Position}（{j.Star}）"));
            var targetStarsText = string.Join("・", targetStars);
            var hitsText = hits.Count == 0
                ? "あなたの人体星図には、この主星の直接の該当はありません。"
                : $"あなたの人体星図では{starsText}が該当します。";
            var summaryText =
                $"{DisplayName(theme)}に関わる主星は{targetStarsText}です。{hitsText}あなたの天中殺は{chart.Tenchusatsu.GroupName}です。";

            return new ThemeProfile(
                TypeLabel: starsText,
                StarsText: targetStarsText,
                TenchusatsuGroupName: chart.Tenchusatsu.GroupName,
                SummaryText: summaryText);
        }
    }
}
