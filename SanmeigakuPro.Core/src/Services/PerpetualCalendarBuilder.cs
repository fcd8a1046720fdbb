/*
 * Builds per-day calendar rows from each date and a solar-term provider, evaluating every date at
 * local noon. ForYear calls ForMonth twelve times. ForMonth validates the range and calls BuildDay
 * for each day, so the provider is queried once per date. The year pillar rolls over at Risshun
 * and the month pillar follows the latest term at or before noon. Term-start days get a label, and
 * void days are flagged only when a personal chart is given.
 */
namespace SanmeigakuPro.Core.Services;

public sealed record PerpetualCalendarDay(
    DateOnly Date,
    SanmeigakuPro.Core.Domain.Pillar YearPillar,
    SanmeigakuPro.Core.Domain.Pillar MonthPillar,
    SanmeigakuPro.Core.Domain.Pillar DayPillar,
    bool IsSetsuDay,
    string? SetsuLabel,
    bool IsTenchusatsuDay);

public sealed record PerpetualCalendarMonth(int Year, int Month, IReadOnlyList<PerpetualCalendarDay> Days);

public static class PerpetualCalendarBuilder
{
    /// <summary>
    /// Both bounds are inclusive; ForMonth enforces them.
    /// </summary>
    public const int MinYear = 1900;
    public const int MaxYear = 2100;

    public static PerpetualCalendarMonth ForMonth(ISolarTermProvider solarTerms, int year, int month, SanmeigakuPro.Core.Domain.ChartResult? personChart = null)
    {
        if (year < MinYear || year > MaxYear)
        {
            throw new ArgumentOutOfRangeException(nameof(year), $"干支万年暦は{MinYear}〜{MaxYear}年に対応しています（指定: {year}年）。");
        }

        if (month is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(month), "月は1〜12で指定してください。");
        }

        var days = new List<PerpetualCalendarDay>();
        var daysInMonth = DateTime.DaysInMonth(year, month);
        for (var d = 1; d <= daysInMonth; d++)
        {
            var date = new DateOnly(year, month, d);
            days.Add(BuildDay(solarTerms, date, personChart));
        }

        return new PerpetualCalendarMonth(year, month, days);
    }

    /// <summary>
    /// Range checking happens in ForMonth, so an invalid year throws while the first month is being
    /// built.
    /// </summary>
    public static IReadOnlyList<PerpetualCalendarMonth> ForYear(ISolarTermProvider solarTerms, int year, SanmeigakuPro.Core.Domain.ChartResult? personChart = null)
    {
        var months = new List<PerpetualCalendarMonth>(12);
        for (var m = 1; m <= 12; m++)
        {
            months.Add(ForMonth(solarTerms, year, m, personChart));
        }

        return months;
    }

    private static PerpetualCalendarDay BuildDay(ISolarTermProvider solarTerms, DateOnly date, SanmeigakuPro.Core.Domain.ChartResult? personChart)
    {
        var dayPillar = SanmeigakuCalculationEngine.DayPillar(date);

        // 年柱（立春起算）
        var instant = date.ToDateTime(new TimeOnly(12, 0));
        // Noon is compared with Risshun's start. If Risshun begins Feb 4 at 17:00, Feb 4 noon is
        // earlier, so that day still takes the previous year's pillar.
        var risshun = solarTerms.FindRisshun(date.Year);
        var solarYear = instant < risshun.StartJst ? date.Year - 1 : date.Year;
        var yearPillar = SanmeigakuCalculationEngine.YearPillarOf(solarYear);

        // 月柱（その時刻の有効節気）
        SetsuTerm anchor;
        try
        {
            anchor = solarTerms.FindPreviousOrEqual(instant);
        }
        catch (ArgumentOutOfRangeException)
        {
            // A date before the first entry in Terms takes the month before that entry.
            anchor = SetsuMonthPillarResolver.MonthBeforeFirstTerm(solarTerms, instant);
        }

        var monthBranch = anchor.MonthBranch;
        // The month stem depends on the Risshun-based year stem, so days before Risshun use the
        // previous year's stem.
        var monthStem = Sexagenary.MonthStem(yearPillar.Stem, anchor.SolarMonthIndex + 1);
        var monthPillar = new SanmeigakuPro.Core.Domain.Pillar(Sexagenary.PillarIndex(monthStem, monthBranch), monthStem, monthBranch);

        // 節入り日
        var setsuTerm = solarTerms.Terms.FirstOrDefault(t => DateOnly.FromDateTime(t.StartJst) == date);
        // Matching uses the term's calendar date, not noon. A term starting at 17:30 labels its
        // day, but that day's month pillar still comes from the previous term.
        var isSetsuDay = setsuTerm is not null;
        var setsuLabel = setsuTerm is null
            ? null
            : $"{setsuTerm.TermName} {setsuTerm.StartJst:H:mm}節入り";

        // 天中殺
        var isTenchusatsuDay = personChart is not null
            && Sexagenary.IsTenchusatsuBranch(personChart.Tenchusatsu.GroupBranches, dayPillar.Branch);

        return new PerpetualCalendarDay(date, yearPillar, monthPillar, dayPillar, isSetsuDay, setsuLabel, isTenchusatsuDay);
    }
}
