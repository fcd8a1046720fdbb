/*
 * Defines one row in a year-long day list: the date, weekday, year, month and day pillars, the
 * solar-term flag with its note, and the void-day flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>一年の各日を並べた一覧の1行。</summary>
public sealed record PerpetualCalendarDayRow(
    DateOnly Date,
    string Weekday,
    string YearPillarKanji,
    string MonthPillarKanji,
    string DayPillarKanji,
    bool IsSetsuDay,
    string SetsuNote,
    bool IsTenchusatsuDay)
{
    /// <summary>表形式をテキストで読みやすくするための記号。色に頼らず構造的に強調する。</summary>
    public string TenchusatsuMark => IsTenchusatsuDay ? "●" : "";

    /// <summary>
    /// Shows month and day without leading zeros and without the year.
    /// </summary>
    public string DateLabel => $"{Date:M/d}";
}
