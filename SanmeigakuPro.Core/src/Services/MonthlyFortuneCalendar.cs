/*
 * Maps a calendar month to the solar term that opens it and uses that term name to find the
 * matching monthly fortune row.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>月運のカレンダー（1〜12 月）と節入りの節気名の対応を持つ共有定義。</summary>
public static class MonthlyFortuneCalendar
{
    /// <summary>カレンダー月（1 月〜12 月）と、同年で対応する節月・節気名の対応（十二支月の並びの慣例と一致）。</summary>
    public static readonly string[] TermNameByCalendarMonth =
        ["小寒", "立春", "啓蟄", "清明", "立夏", "芒種", "小暑", "立秋", "白露", "寒露", "立冬", "大雪"];

    /// <summary>カレンダー月に対応する <see cref="MonthlyFortuneRow"/>。月が範囲外、または該当が無い場合は null（画面側で横線）。</summary>
    public static MonthlyFortuneRow? RowForCalendarMonth(IReadOnlyList<MonthlyFortuneRow> rows, int year, int month)
    {
        // This guard keeps the array index below in range.
        if (month is < 1 or > 12) return null;
        // For example, month 2 gives index 1, which is 立春.
        var termName = TermNameByCalendarMonth[month - 1];
        // Both the year and the term name must match; the first match is returned, or null if none
        // matches.
        return rows.FirstOrDefault(r => r.Year == year && r.TermName == termName);
    }
}
