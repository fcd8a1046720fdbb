/*
 * Builds the day rows of a stem-branch calendar for the selected year and month, along with a
 * status line and a year-pillar summary. Each command and SetPersonChart first updates the
 * selection or person chart and then calls RebuildMonth. RebuildMonth clears Days, stops early
 * when the edition isn't premium or the year is outside 1900–2100, and otherwise asks
 * PerpetualCalendarBuilder for the month. The person chart is held in a field and passed to every
 * rebuild, so that person's void days stay marked as the user moves between months.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 干支万年暦（年→月→日に入る。歳運・大運・月運の裏側データ。プロプレミアム専用）。
/// </summary>
public sealed partial class PerpetualCalendarViewModel : ObservableObject
{
    private readonly ISolarTermProvider _solarTerms;
    private static readonly string[] WeekdayNames = ["日", "月", "火", "水", "木", "金", "土"];

    private ChartResult? _personChart;

    [ObservableProperty]
    private int _selectedYear;

    [ObservableProperty]
    private int _selectedMonth;

    [ObservableProperty]
    private string _statusMessage = "";

    [ObservableProperty]
    private bool _hasPersonChart;

    public ObservableCollection<PerpetualCalendarDayRow> Days { get; }

    /// <summary>年カテゴリ切替の目安（立春の切り替わり）。</summary>
    [ObservableProperty]
    private string _yearPillarSummary = "";

    public PerpetualCalendarViewModel(ISolarTermProvider solarTerms)
    {
        _solarTerms = solarTerms;
        // Days is created once and only cleared and refilled afterwards, so bound views always see
        // the same collection instance.
        Days = [];
        var now = DateTime.Now;
        // The constructor assigns the backing fields directly, so no change notifications are
        // raised before the first rebuild.
        _selectedYear = now.Year;
        _selectedMonth = now.Month;
        RebuildMonth();
    }

    public int MinYear => PerpetualCalendarBuilder.MinYear;
    public int MaxYear => PerpetualCalendarBuilder.MaxYear;

    /// <summary>
    /// Passing null clears the person chart, and the rebuild then drops the void-day marks.
    /// </summary>
    public void SetPersonChart(ChartResult? chart)
    {
        _personChart = chart;
        HasPersonChart = chart is not null;
        RebuildMonth();
    }

    [RelayCommand]
    private void ShowMonth() => RebuildMonth();

    [RelayCommand]
    private void PreviousMonth()
    {
        var (y, m) = AddMonths(SelectedYear, SelectedMonth, -1);
        SelectedYear = y;
        SelectedMonth = m;
        RebuildMonth();
    }

    [RelayCommand]
    private void NextMonth()
    {
        var (y, m) = AddMonths(SelectedYear, SelectedMonth, 1);
        SelectedYear = y;
        SelectedMonth = m;
        RebuildMonth();
    }

    [RelayCommand]
    private void GoToday()
    {
        var now = DateTime.Now;
        SelectedYear = now.Year;
        SelectedMonth = now.Month;
        RebuildMonth();
    }

    private static (int Year, int Month) AddMonths(int year, int month, int delta)
    {
        // Counts months from year zero, so wrapping needs no special case; for example, 2024-01
        // with delta -1 gives total 24287, which becomes year 2023 and month 12.
        var total = year * 12 + (month - 1) + delta;
        // Floor rather than integer division keeps the result correct if total is ever negative.
        var y = (int)Math.Floor(total / 12.0);
        var m = total - y * 12 + 1;
        return (y, m);
    }

    private void RebuildMonth()
    {
        // Rows are cleared before the gates, so a blocked or out-of-range request shows an empty
        // list.
        Days.Clear();
        if (!Presentation.Navigation.AppEdition.IsPremium)
        {
            StatusMessage = "干支万年暦はプロプレミアム版限定の機能です。";
            YearPillarSummary = "";
            return;
        }

        if (SelectedYear < PerpetualCalendarBuilder.MinYear ||
            SelectedYear > PerpetualCalendarBuilder.MaxYear)
        {
            StatusMessage =
                $"干支万年暦は{PerpetualCalendarBuilder.MinYear}〜{PerpetualCalendarBuilder.MaxYear}年に対応しています（{SelectedYear}年は範囲外です）。";
            YearPillarSummary = "";
            return;
        }

        try
        {
            var month = PerpetualCalendarBuilder.ForMonth(
                _solarTerms, SelectedYear, SelectedMonth, _personChart);

            foreach (var d in month.Days)
            {
                Days.Add(new PerpetualCalendarDayRow(
                    d.Date,
                    WeekdayNames[(int)d.Date.DayOfWeek],
                    d.YearPillar.Kanji,
                    d.MonthPillar.Kanji,
                    d.DayPillar.Kanji,
                    d.IsSetsuDay,
                    d.SetsuLabel ?? "",
                    d.IsTenchusatsuDay));
            }

            // Distinct keeps first-seen order, so a month that crosses the year-pillar change
            // lists the old pillar before the new one.
            var yearKanji = month.Days.Select(d => d.YearPillar.Kanji).Distinct().ToList();
            if (yearKanji.Count > 1)
            {
                YearPillarSummary =
                    $"年干支: {string.Join(" → ", yearKanji)}（月内に立春があり切り替わります）";
            }
            else
            {
                // A count of zero can only happen when the builder returns no days, and that case
                // shows a dash.
                YearPillarSummary = $"年干支: {(yearKanji.Count == 1 ? yearKanji[0] : "—")}";
            }

            var personNote = _personChart is null
                ? ""
                : $"／{_personChart.Input.DisplayName} 様の{_personChart.Profile.VoidLabel}日を●で表示";

            StatusMessage =
                $"{SelectedYear}年{SelectedMonth}月の万年暦（{month.Days.Count}日分）{personNote}";
        }
        catch (ArgumentOutOfRangeException ex)
        {
            // The builder's range error message is shown as the status text, and the summary is
            // blanked.
            StatusMessage = ex.Message;
            YearPillarSummary = "";
        }
    }
}
