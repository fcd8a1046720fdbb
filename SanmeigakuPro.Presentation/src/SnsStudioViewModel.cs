/*
 * Turns a loaded chart and a chosen date into headline and body preview text for one of three post
 * templates. SetChart stores the chart and refreshes the preview. Changing the template refreshes
 * it through the generated change hook, and ApplyDate parses the typed date before refreshing.
 * Size and colour theme are only stored and never feed the preview text. Without a chart, or
 * outside the premium edition, the preview falls back to the placeholder prompt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// SNS スタジオ画面。
/// </summary>
public sealed partial class SnsStudioViewModel : ObservableObject
{
    [ObservableProperty] public partial SnsCardTemplateKind SelectedTemplate { get; set; } = SnsCardTemplateKind.TodayKanji;
    [ObservableProperty] public partial string SelectedDateText { get; set; } = DateOnly.FromDateTime(DateTime.Now).ToString("yyyy/MM/dd");
    [ObservableProperty] public partial string PreviewHeadline { get; set; } = "顧客を選ぶか、鑑定を実行すると素材を生成できます。";
    [ObservableProperty] public partial string PreviewBody { get; set; } = "";
    [ObservableProperty] public partial string DateStatus { get; set; } = "";

    /// <summary>
    /// Kept privately so RefreshPreview can rebuild the text; HasChart mirrors whether one has been
    /// set, for binding.
    /// </summary>
    private ChartResult? _chart;
    [ObservableProperty] private bool _hasChart;

    /// <summary>
    /// Only ApplyDate changes this, so editing SelectedDateText alone leaves the preview on the old
    /// date.
    /// </summary>
    public DateOnly SelectedDate { get; private set; } = DateOnly.FromDateTime(DateTime.Now);

    public IReadOnlyList<SnsTemplateOption> TemplateOptions { get; } =
    [
        new SnsTemplateOption(SnsCardTemplateKind.TodayKanji, "①今日の干支と運気ヒント"),
        new SnsTemplateOption(SnsCardTemplateKind.BornToday, "②今日生まれの人の星"),
        new SnsTemplateOption(SnsCardTemplateKind.WeekCalendar, "③今週の暦"),
    ];

    public IReadOnlyList<SnsSizeOption> SizeOptions { get; } =
    [
        new SnsSizeOption(SnsCardSizeKind.Square, "正方形 1080×1080"),
        new SnsSizeOption(SnsCardSizeKind.Portrait, "縦長 1080×1920"),
    ];

    public IReadOnlyList<SnsColorThemeOption> ColorThemeOptions { get; } =
    [
        new SnsColorThemeOption(SnsCardColorThemeKind.White, "白地"),
        new SnsColorThemeOption(SnsCardColorThemeKind.Navy, "紺地"),
        new SnsColorThemeOption(SnsCardColorThemeKind.Kinari, "生成り"),
    ];

    [ObservableProperty] public partial SnsCardSizeKind SelectedSize { get; set; } = SnsCardSizeKind.Square;
    [ObservableProperty] public partial SnsCardColorThemeKind SelectedColorTheme { get; set; } = SnsCardColorThemeKind.White;

    public SnsStudioViewModel() { }

    /// <summary>
    /// Rebuilds the preview at once, using whatever template and date are already selected.
    /// </summary>
    public void SetChart(ChartResult? chart)
    {
        _chart = chart;
        HasChart = chart != null;
        RefreshPreview();
    }

    /// <summary>
    /// Runs after SelectedTemplate changes, so picking a template through the command or a binding
    /// both update the preview.
    /// </summary>
    partial void OnSelectedTemplateChanged(SnsCardTemplateKind value)
    {
        RefreshPreview();
    }

    [RelayCommand]
    private void SelectTemplate(SnsCardTemplateKind template)
    {
        SelectedTemplate = template;
    }

    [RelayCommand]
    private void SelectSize(SnsCardSizeKind size)
    {
        SelectedSize = size;
    }

    [RelayCommand]
    private void SelectColorTheme(SnsCardColorThemeKind theme)
    {
        SelectedColorTheme = theme;
    }

    [RelayCommand]
    private void ApplyDate()
    {
        // Spaces are trimmed before parsing with the current culture; on failure SelectedDate
        // keeps its previous value and only the status message changes.
        if (DateOnly.TryParse(SelectedDateText.Trim(), out var parsed))
        {
            SelectedDate = parsed;
            DateStatus = "";
        }
        else
        {
            DateStatus = "日付は yyyy/MM/dd 形式で入力してください（例: 2026/07/20）。";
        }
        // Runs on both branches, so a failed parse still redraws with the previous date.
        RefreshPreview();
    }

    private void RefreshPreview()
    {
        // BornToday needs only the date, yet it still waits for a chart, since this check covers
        // every template.
        if (_chart == null || !Navigation.AppEdition.IsPremium)
        {
            PreviewHeadline = "顧客を選ぶか、鑑定を実行すると素材を生成できます。";
            PreviewBody = "";
            return;
        }

        switch (SelectedTemplate)
        {
            case SnsCardTemplateKind.TodayKanji:
                var k = SnsContentBuilder.BuildTodayKanji(_chart, SelectedDate);
                PreviewHeadline = $"{k.Date:yyyy年M月d日}　{k.Kanji}（{k.BranchGlyph}）　{k.Mark}";
                PreviewBody = k.Hint;
                break;
            case SnsCardTemplateKind.BornToday:
                var b = SnsContentBuilder.BuildTodayBorn(SelectedDate);
                PreviewHeadline = $"{b.Date:yyyy年M月d日}生まれの人　日干 {b.DayStem}・{b.JuseiStar}";
                PreviewBody = b.JuseiMeaning;
                break;
            case SnsCardTemplateKind.WeekCalendar:
                var w = SnsContentBuilder.BuildWeek(_chart, SelectedDate);
                PreviewHeadline = $"{w.WeekStart:yyyy年M月d日}〜の暦";
                // Builds one line per day that BuildWeek returns: month/day, the weekday kanji in
                // parentheses, then the kanji and mark.
                PreviewBody = string.Join("\n", w.Days.Select(d =>
                    $"{d.Date:M/d}（{JapaneseDayOfWeek(d.Date)}）{d.Kanji}　{d.Mark}"));
                break;
        }
    }

    private static string JapaneseDayOfWeek(DateOnly date)
    {
        return date.DayOfWeek switch
        {
            DayOfWeek.Sunday => "日",
            DayOfWeek.Monday => "月",
            DayOfWeek.Tuesday => "火",
            DayOfWeek.Wednesday => "水",
            DayOfWeek.Thursday => "木",
            DayOfWeek.Friday => "金",
            DayOfWeek.Saturday => "土",
            _ => "",
        };
    }
}
