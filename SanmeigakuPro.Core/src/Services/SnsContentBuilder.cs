/*
 * Assembles three social-media card records: the daily stem-branch card and the weekly card take
 * each date's entry from the reference chart's monthly auspicious-day results, while the
 * born-today card uses only the day pillar and the star catalog. Nothing is cached, so every card
 * recomputes the month it needs.
 */
using System.Linq;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

public sealed record SnsTodayKanjiCard(
    DateOnly Date,
    string Kanji,
    string BranchGlyph,
    string Mark,
    string Hint);

public sealed record SnsTodayBornCard(
    DateOnly Date,
    string Kanji,
    string DayStem,
    string JuseiStar,
    string JuseiMeaning);

public sealed record SnsWeekCalendarCard(
    DateOnly WeekStart,
    IReadOnlyList<AuspiciousDay> Days);

/// <summary>
/// SNSコンテンツに載せる日別・週別カードを組み立てる。
///
/// 日ごとの吉凶判定は <see cref="AuspiciousDayCalculator" /> の結果をそのまま使う。
/// 判定は参照命式（<see cref="ChartResult" />）に依るため、ここでは参照命式を 1 つ受け取り、
/// その月の判定結果から対象日を取り出す。
///
/// 字句（kanji / mark / note）は加工せず、そのまま通す。
/// </summary>
public static class SnsContentBuilder
{
    /// <summary>
    /// 今日の干支カードを組む。
    /// note をそのまま Hint に流し、note が空のときは固定の短文を使う。
    /// 枝の字は対象日の日柱の地支を使う。
    /// </summary>
    public static SnsTodayKanjiCard BuildTodayKanji(ChartResult referenceChart, DateOnly date)
    {
        var day = FindDay(referenceChart, date);
        const string neutralDayFallbackHint = "命式と強い作用はなく、穏やかに過ごせる日です";
        var dayPillar = SanmeigakuCalculationEngine.DayPillar(date);
        return new(
            date,
            day.Kanji,
            BranchGlyph: dayPillar.Branch,
            day.Mark,
            string.IsNullOrWhiteSpace(day.Note) ? neutralDayFallbackHint : day.Note);
    }

    /// <summary>
    /// 今日生まれカードを組む。日柱の干支から従星（JuseiCatalog）を引き、その意味の短文を添える。
    /// </summary>
    public static SnsTodayBornCard BuildTodayBorn(DateOnly date)
    {
        var day = SanmeigakuCalculationEngine.DayPillar(date);
        var star = JuseiCatalog.Star(day.Stem, day.Branch).Star;
        return new(
            date,
            day.Kanji,
            DayStem: day.Stem,
            JuseiStar: star,
            JuseiMeaning: JuseiCatalog.Meaning(star));
    }

    /// <summary>
    /// Builds seven consecutive days from weekStart in date order. Each day goes through FindDay
    /// separately, so a week starting on the 29th of a 31-day month takes its last four days from
    /// the next month's results.
    /// </summary>
    public static SnsWeekCalendarCard BuildWeek(ChartResult referenceChart, DateOnly weekStart)
    {
        var days = new List<AuspiciousDay>(capacity: 7);
        for (var i = 0; i < 7; i++)
        {
            days.Add(FindDay(referenceChart, weekStart.AddDays(i)));
        }
        return new(weekStart, days);
    }

    /// <summary>
    /// Computes the whole month containing date and picks the matching entry. First throws
    /// InvalidOperationException if that month's results hold no entry for the date.
    /// </summary>
    private static AuspiciousDay FindDay(ChartResult chart, DateOnly date)
    {
        var monthDays = AuspiciousDayCalculator.ForMonth(chart, date.Year, date.Month);
        return monthDays.First(d => d.Date == date);
    }
}
