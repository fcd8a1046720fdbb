/*
 * Holds the state of a consultation screen: SetChart takes a chart and reading text, records the
 * client name and rebuilds the chapter script, which is also rebuilt whenever the course length
 * changes. Chapters come from PresentationScriptBuilder only in the premium edition with non-blank
 * text. The session timer is a Stopwatch whose label changes only when the host calls Tick.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Presentation.ViewModels;

public sealed partial class PresentationModeViewModel : ObservableObject
{
    string _readingText = "";
    string _voidLabel = "天中殺";
    readonly Stopwatch _stopwatch = new();

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
    [
        new(PresentationTheme.JintaiChart, "人体星図"),
        new(PresentationTheme.ThisYearFortune, "今年の運気"),
        new(PresentationTheme.LuckFlow, "大運の流れ"),
        new(PresentationTheme.TenchusatsuCalendar, "天中殺カレンダー"),
    ];

    public IReadOnlyList<int> CourseOptions => PresentationScriptBuilder.AvailableCourseMinutes;

    public ObservableCollection<ScriptChapter> ScriptChapters { get; } = [];

    [ObservableProperty]
    bool _hasChart;

    [ObservableProperty]
    string _customerName = "";

    [ObservableProperty]
    PresentationTheme _selectedTheme;

    [ObservableProperty]
    bool _isScriptTab;

    [ObservableProperty]
    int _courseMinutes = 60;

    [ObservableProperty]
    int _selectedChapterIndex;

    [ObservableProperty]
    bool _isTimerRunning;

    [ObservableProperty]
    string _elapsedLabel = "00:00";

    public void SetChart(ChartResult? chart, string readingText)
    {
        var name = chart?.Input.DisplayName ?? "";
        // This compares against the previous CustomerName, so it must run before the assignment
        // below; a different name, including a switch to or from no chart, zeroes the timer.
        if (!string.Equals(CustomerName, name, StringComparison.Ordinal))
            ResetTimer();

        HasChart = chart is not null;
        CustomerName = name;
        _readingText = readingText ?? "";
        _voidLabel = chart?.Profile.VoidLabel ?? "天中殺";
        RefreshScript();
    }

    [RelayCommand]
    void SelectTheme(PresentationTheme theme) => SelectedTheme = theme;

    [RelayCommand]
    void SetCourseMinutes(int minutes) => CourseMinutes = minutes;

    [RelayCommand]
    void ShowPresentTab() => IsScriptTab = false;

    [RelayCommand]
    void ShowScriptTab() => IsScriptTab = true;

    [RelayCommand]
    void SelectChapter(int index)
    {
        // Indexes outside the current chapter list are ignored, which leaves the selection
        // unchanged.
        if (index >= 0 && index < ScriptChapters.Count)
            SelectedChapterIndex = index;
    }

    [RelayCommand]
    void StartTimer()
    {
        if (_stopwatch.IsRunning) return;
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    void StopTimer()
    {
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    public void Tick()
    {
        // After a reset the elapsed time is zero and the stopwatch is stopped, so Tick leaves the
        // 00:00 label as it is.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    void RefreshScript()
    {
        ScriptChapters.Clear();
        // The list is already cleared, so a non-premium edition or blank text leaves no chapters,
        // and the index still returns to 0.
        if (!Navigation.AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            SelectedChapterIndex = 0;
            return;
        }

        foreach (var chapter in PresentationScriptBuilder.Build(_readingText, CourseMinutes, _voidLabel))
            ScriptChapters.Add(chapter);
        SelectedChapterIndex = 0;
    }

    static string FormatElapsed(int totalSeconds)
    {
        // Hours appear only when needed, so 125 seconds gives 02:05 and 3725 seconds gives
        // 1:02:05, while negative input is clamped to 00:00.
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return ts.Hours > 0
            ? ts.ToString(@"h\:mm\:ss")
            : ts.ToString(@"mm\:ss");
    }

    partial void OnCourseMinutesChanged(int value) => RefreshScript();
}
