/*
 * Immutable row shapes for display: one fortune-cycle period with its stem-branch, focus and note,
 * and one rule set's results for side-by-side comparison.
 */
namespace SanmeigakuPro.Application.Readings;

public sealed record FortuneCycleRowDto(
    string CycleType,
    string Period,
    string StemBranch,
    string Focus,
    string Note);

public sealed record RuleSetComparisonRowDto(
    string RuleSetId,
    string DisplayName,
    string YearPillar,
    string MonthPillar,
    string DayPillar,
    string Genmei,
    string Tenchusatsu,
    string EnergyTotal,
    string LuckStart,
    string DifferenceMemo);
