/*
 * Turns a birth profile into a reading: the chart under the chosen rule set, the reading text for
 * the theme and the monthly rows from 立春 of the year before the base year to the base year's end.
 * The same calculation over every catalog school gives the comparison table rows and the entries
 * for the comparison PDF. USER_DEFINED is read from the user store on each call, because the
 * catalog keeps the profile it loaded when it was built.
 */
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Rulesets;

namespace SanmeigakuPro.Application.Readings;

/// <summary>鑑定1回分の結果（命式・鑑定文・月運）。</summary>
public sealed record ReadingExecutionResult(
    ChartResult Chart,
    ReadingTextDto Text,
    IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes);

public sealed class ExecuteReadingUseCase
{
    private readonly IRuleSetCatalog _catalog;
    private readonly IUserRuleSetStore _userStore;
    private readonly ISanmeigakuCalculationEngine _engine;
    private readonly IProfessionalReadingTextGenerator _generator;

    public ExecuteReadingUseCase(IRuleSetCatalog catalog, IUserRuleSetStore userStore, ISanmeigakuCalculationEngine engine, IProfessionalReadingTextGenerator generator)
    {
        _catalog = catalog;
        _userStore = userStore;
        _engine = engine;
        _generator = generator;
    }

    /// <summary>An unknown rule set id throws from the catalog.</summary>
    public ReadingExecutionResult Execute(BirthProfile profile, string ruleSetId, string theme, int? baseYear = null)
    {
        var chart = _engine.Calculate(profile, ProfileOf(_catalog.GetRequired(ruleSetId)), baseYear);
        var year = baseYear ?? DateTime.Now.Year;
        var monthly = _engine.BuildMonthlyFortunes(chart, year - 1).Concat(_engine.BuildMonthlyFortunes(chart, year)).ToList();
        return new ReadingExecutionResult(chart, _generator.Generate(chart, theme), monthly);
    }

    /// <summary>
    /// One row per catalog school, in catalog order. The first school (TAKAO_STANDARD) is the
    /// baseline; every other row's memo names the columns that differ from it.
    /// </summary>
    public IReadOnlyList<RuleSetComparisonRowDto> CompareAllRuleSets(BirthProfile profile, int? baseYear = null)
    {
        var charts = _catalog.GetAll().Select(rs => (rs, Chart: _engine.Calculate(profile, ProfileOf(rs), baseYear))).ToList();
        var baseline = Cells(charts[0].Chart);
        return charts.Select((c, i) =>
        {
            var cells = Cells(c.Chart);
            var diff = ColumnNames.Where((_, k) => cells[k] != baseline[k]).ToList();
            var memo = i == 0 ? "基準" : diff.Count == 0 ? "基準と同じ" : $"{string.Join("・", diff)}が基準と異なる";
            var energy = c.Chart.Profile.EnergyDisplay == EnergyDisplayMode.Show ? $"{c.Chart.EnergyTotal}点" : "—";
            return new RuleSetComparisonRowDto(c.rs.RuleSetId, c.rs.DisplayName, cells[0], cells[1], cells[2], cells[3], cells[4], energy, cells[5], memo);
        }).ToList();
    }

    public IReadOnlyList<RuleSetComparisonEntry> BuildRuleSetComparisonEntries(BirthProfile profile) =>
        _catalog.GetAll()
            .Select(rs => new RuleSetComparisonEntry(rs.RuleSetId, rs.DisplayName, rs.Category, rs.Description, _engine.Calculate(profile, ProfileOf(rs), null)))
            .ToList();

    private static readonly string[] ColumnNames = ["年柱", "月柱", "日柱", "元命", "天中殺", "立運"];

    private static string[] Cells(ChartResult chart) =>
    [
        chart.YearPillar.Pillar.Kanji, chart.MonthPillar.Pillar.Kanji, chart.DayPillar.Pillar.Kanji,
        chart.Genmei, chart.Tenchusatsu.GroupName, chart.LuckStartNote,
    ];

    private CalculationProfile ProfileOf(RuleSetDescriptor ruleSet) =>
        ruleSet.RuleSetId == JsonUserRuleSetStore.RuleSetId ? _userStore.Load() ?? ruleSet.Profile : ruleSet.Profile;
}
