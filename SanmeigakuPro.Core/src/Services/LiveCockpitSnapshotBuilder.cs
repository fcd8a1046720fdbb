/*
 * Gathers the current-moment readings for one chart in a single pass. Build turns asOf into a
 * solar year and an age, chooses a luck cycle, asks the engine for that year's annual fortune,
 * resolves the month pillar with its term, and reads the main star, the sub star and the
 * tenchusatsu flag from that pillar. It ends with the day reading, all packed into one
 * CockpitSnapshot.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>コックピット（人生タイムライン / ライブ運命）の現在日時オーバーレイを 1 か所に集約する。純計算。</summary>
public sealed record CockpitSnapshot(
    LuckCycle? CurrentLuck,
    AnnualFortune ThisYear,
    Pillar ThisMonthPillar,
    string ThisMonthTermName,
    string ThisMonthShusei,
    string ThisMonthJusei,
    bool ThisMonthIsTenchusatsu,
    DateFortune Today);

public static class LiveCockpitSnapshotBuilder
{
    /// <summary>asOf 時点の大運・当年（立春基点）・月柱（節入り月支）・日運を一度に算出する。</summary>
    public static CockpitSnapshot Build(ISanmeigakuCalculationEngine engine, ISolarTermProvider solarTerms, ChartResult chart, DateOnly asOf)
    {
        var solarYear = FortuneChangeTimelineBuilder.SolarYearOf(solarTerms, asOf);
        // Birth calendar year is subtracted from the solar year and floored at 0. For example,
        // solar year 2025 and birth 1990 give 35.
        var age = Math.Max(0, solarYear - chart.Input.BirthDate.Year);
        // Takes the first cycle whose inclusive StartAge..EndAge range holds the age. If none
        // matches, an age below the first cycle's start maps to the first cycle and any other age
        // maps to the last. The result is null only when the chart has no cycles.
        var currentLuck = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge)
            ?? (chart.LuckCycles.Count == 0 ? null : age < chart.LuckCycles[0].StartAge ? chart.LuckCycles[0] : chart.LuckCycles[^1]);
        // Requests a one-year range starting at solarYear and takes its single element.
        var thisYear = engine.BuildAnnualFortuneRange(chart, solarYear, 1)[0];
        var (monthPillar, term) = SetsuMonthPillarResolver.ResolveAt(solarTerms, asOf);
        // All three month readings use the resolved pillar: the branch for tenchusatsu and the sub
        // star, the stem for the main star.
        var isTen = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, monthPillar.Branch);
        var shusei = ShuseiCatalog.Star(chart.DayStem, monthPillar.Stem);
        var jusei = JuseiCatalog.Star(chart.DayStem, monthPillar.Branch).Star;
        var today = DateFortuneAnalyzer.Analyze(chart, asOf);

        return new CockpitSnapshot(currentLuck, thisYear, monthPillar, term.TermName, shusei, jusei, isTen, today);
    }
}
