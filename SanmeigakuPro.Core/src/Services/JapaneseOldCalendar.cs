/*
 * Converts Gregorian dates to lunisolar dates and back using .NET's JapaneseLunisolarCalendar.
 * ToOldCalendar reads the era, year, month and day, renumbers months after a leap month, and takes
 * the year from the Gregorian date. ToGregorian has no direct formula: it walks day by day and
 * returns the first date whose ToOldCalendar result matches, so both directions follow the same
 * rules.
 */
using System.Globalization;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 旧暦（太陰太陽暦）とグレゴリオ暦の日付変換。
/// .NET 標準の JapaneseLunisolarCalendar は旧暦の年を和暦年として返すため、
/// 旧暦年はグレゴリオ暦の年と月から求める。
/// </summary>
public static class JapaneseOldCalendar
{
    private static readonly JapaneseLunisolarCalendar Cal = new();

    /// <summary>対応レンジ</summary>
    public static DateTime MinSupported => Cal.MinSupportedDateTime;
    public static DateTime MaxSupported => Cal.MaxSupportedDateTime;

    public static bool IsSupported(DateOnly date)
    {
        var dt = date.ToDateTime(TimeOnly.MinValue);
        return dt >= Cal.MinSupportedDateTime && dt <= Cal.MaxSupportedDateTime;
    }

    /// <summary>
    /// グレゴリオ日付を旧暦に変換する。IsLeapMonth は当月が閏月かどうか。
    /// </summary>
    public static OldCalendarDate? ToOldCalendar(DateOnly date)
    {
        if (!IsSupported(date)) return null;

        var dt = date.ToDateTime(TimeOnly.MinValue);
        int era, lunarYear, lunarMonth, lunarDay, leapMonth;
        try
        {
            era = Cal.GetEra(dt);
            lunarYear = Cal.GetYear(dt);
            lunarMonth = Cal.GetMonth(dt);
            lunarDay = Cal.GetDayOfMonth(dt);
            leapMonth = Cal.GetLeapMonth(lunarYear, era);
        }
        catch (ArgumentOutOfRangeException)
        {
            return null;
        }

        // Example: with a leap month after month 4, GetLeapMonth returns 5, so month 5 becomes
        // leap 4 and month 6 becomes 5.
        bool isLeap = leapMonth != 0 && lunarMonth == leapMonth;

        // .NET では閏月以降の月番号が1つずれるため補正する
        int adjustedMonth = leapMonth != 0 && lunarMonth >= leapMonth ? lunarMonth - 1 : lunarMonth;

        // 1〜2月で旧暦11・12月の日は前年に属する
        int year = date.Month <= 2 && adjustedMonth >= 11 ? date.Year - 1 : date.Year;

        return new OldCalendarDate(year, adjustedMonth, lunarDay, isLeap);
    }

    /// <summary>
    /// 旧暦の年月日からグレゴリオ暦に逆変換する。
    /// </summary>
    public static DateOnly? ToGregorian(int lunarYear, int month, int day, bool isLeapMonth)
    {
        // 旧暦年を含む範囲のグレゴリオ日付を走査する
        var startDate = new DateOnly(Math.Max(lunarYear, MinSupported.Year), 1, 1);
        // The window runs from 1 January of the lunar year to 1 March of the next, which covers
        // the whole lunar year; dates outside the supported range come back null and are skipped.
        var endDate = new DateOnly(Math.Min(lunarYear + 1, MaxSupported.Year), 3, 1);

        for (var d = startDate; d <= endDate; d = d.AddDays(1))
        {
            var oldDate = ToOldCalendar(d);
            if (oldDate is null) continue;

            if (oldDate.Year == lunarYear && oldDate.Month == month && oldDate.Day == day && oldDate.IsLeapMonth == isLeapMonth)
                return d;
        }

        return null;
    }
}
