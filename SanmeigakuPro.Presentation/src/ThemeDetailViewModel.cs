/*
 * Builds a year-by-year outlook for one fixed theme and keeps it in three bound collections, three
 * highlight cards and a few notice texts. SetChart or a change of range option calls Refresh,
 * which rebuilds everything from the stored chart. Refresh scores each year of the chosen range,
 * fills Bars, and then derives the rising and adjust lists and cards from those Bars. The
 * selected-year note is recomputed after each rebuild so it matches the current range. ExportPdf
 * uses the same chart and range mode, and it remembers the chosen folder in the app state.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Startup;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Navigation;
using ChartResult = SanmeigakuPro.Core.Domain.ChartResult;
using ISanmeigakuCalculationEngine = SanmeigakuPro.Core.Services.ISanmeigakuCalculationEngine;
using IThemeDetailPdfExporter = SanmeigakuPro.Application.Operations.IThemeDetailPdfExporter;
using ISaveLocationPicker = FortuneKit.Presentation.Services.ISaveLocationPicker;
using ThemeDetailPdfRequest = SanmeigakuPro.Application.Operations.ThemeDetailPdfRequest;
using ThemeDetailPdfResult = SanmeigakuPro.Application.Operations.ThemeDetailPdfResult;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 「テーマ別ライフマップ」のテーマ詳細画面のViewModel。
/// 年別の流れは有料版（IsPremium）でのみ表示する。
/// </summary>
public sealed partial class ThemeDetailViewModel : ObservableObject
{
    private readonly ISanmeigakuCalculationEngine _engine;
    private readonly IThemeDetailPdfExporter _pdfExporter;
    private readonly ISaveLocationPicker _saveLocationPicker;
    private readonly IAppStateStore _appState;
    /// <summary>
    /// Holds the chart last passed to SetChart; null means no chart has been run, and both Refresh
    /// and ExportPdf check for that.
    /// </summary>
    private ChartResult? _chart;

    public ThemeDetailViewModel(ISanmeigakuCalculationEngine engine, ThemeKind theme, IThemeDetailPdfExporter pdfExporter, ISaveLocationPicker saveLocationPicker, IAppStateStore appState)
    {
        _engine = engine;
        _pdfExporter = pdfExporter;
        _saveLocationPicker = saveLocationPicker;
        _appState = appState;
        Theme = theme;
        ThemeLabel = ThemeScoreCalculator.DisplayName(theme);
        RangeOptions = new[]
        {
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.TenYears, "今後10年"),
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.TwentyYears, "今後20年"),
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.Lifetime, "一生（5年刻み）"),
        };
        // Sets the backing field directly, so the generated change hook does not fire and Refresh
        // does not run before the collections below exist.
        _selectedRangeOption = RangeOptions[0];
        Bars = new ObservableCollection<ThemeDetailBarPoint>();
        RisingYears = new ObservableCollection<ThemeDetailBarPoint>();
        AdjustYears = new ObservableCollection<ThemeDetailBarPoint>();
    }

    public ThemeKind Theme { get; }

    public string ThemeLabel { get; }

    /// <summary>
    /// Only health, relationship and moving themes get an extra note; any other theme yields an
    /// empty string, so HasExtraDisclaimer is false.
    /// </summary>
    public string ExtraDisclaimer => Theme switch
    {
        ThemeKind.Health => HealthDisclaimerText,
        ThemeKind.Relationship => RelationshipDisclaimerText,
        ThemeKind.Moving => MovingDisclaimerText,
        _ => ""
    };

    public bool HasExtraDisclaimer => !string.IsNullOrEmpty(ExtraDisclaimer);

    public const string DisclaimerText = "流れの目安であり、出来事を断定するものではありません。";

    /// <summary>健康テーマの追記。</summary>
    public const string HealthDisclaimerText = "体調を整えたい年・生活で気をつけたい傾向の目安です。病名・体の部位・発症時期を示すものではありません。";

    public const string RelationshipDisclaimerText = "関係が動きやすい年の目安です。婚期・出産の時期を断定するものではありません。";

    public const string MovingDisclaimerText = "住まい・移動の動きが出やすい時期の目安です。算命学では方位までは判定しません（方位が出せるのは九星気学です）。";

    public bool IsPremiumEdition => AppEdition.IsPremium;

    public IReadOnlyList<ThemeLifeMapRangeOption> RangeOptions { get; }

    [ObservableProperty]
    private ThemeLifeMapRangeOption _selectedRangeOption;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private ThemeHighlightCard? _nextRisingCard;

    [ObservableProperty]
    private ThemeHighlightCard? _nextAdjustCard;

    [ObservableProperty]
    private ThemeHighlightCard? _currentPositionCard;

    [ObservableProperty]
    private string? _noMovementNoticeText;

    public bool HasNoMovementNotice => !string.IsNullOrEmpty(NoMovementNoticeText);

    /// <summary>年別スコアの一覧表・グラフ素材。</summary>
    public ObservableCollection<ThemeDetailBarPoint> Bars { get; }

    /// <summary>強まる年（現在の表示範囲内）。</summary>
    public ObservableCollection<ThemeDetailBarPoint> RisingYears { get; }

    /// <summary>整えたい年。</summary>
    public ObservableCollection<ThemeDetailBarPoint> AdjustYears { get; }

    [ObservableProperty]
    private int _selectedYear;

    partial void OnSelectedYearChanged(int value)
    {
        UpdateSelectedYearNote();
    }

    [ObservableProperty]
    private string? _selectedYearNote;

    private void UpdateSelectedYearNote()
    {
        // Zero means no year was picked from the overview screen, so the note is cleared.
        if (SelectedYear == 0)
        {
            SelectedYearNote = null;
            OnPropertyChanged(nameof(HasSelectedYearNote));
            return;
        }

        // Looks only in the current Bars, so a year outside the shown range falls to the second
        // message, which tells the user to switch the range.
        var point = Bars.FirstOrDefault(b => b.Year == SelectedYear);
        SelectedYearNote = point is not null
            ? $"一覧画面から{point.Year}年（{point.Age}歳）を選んで開きました：{LabelFor(point.Level)}。{point.ReasonText}"
            : $"一覧画面から{SelectedYear}年を選んで開きました（現在の表示範囲には含まれていません。年範囲を切り替えるとご覧いただけます）。";
        // HasSelectedYearNote is computed from SelectedYearNote, so the view has to be told
        // separately that it changed.
        OnPropertyChanged(nameof(HasSelectedYearNote));
    }

    public bool HasSelectedYearNote => !string.IsNullOrEmpty(SelectedYearNote);

    [ObservableProperty]
    private string _customerName = "";

    /// <summary>この方の型の要約。</summary>
    [ObservableProperty]
    private string _profileSummary = "顧客を選び、鑑定を実行するとこの方の型が表示されます。";

    [ObservableProperty]
    private string _pdfStatusMessage = "";

    public void SetChart(ChartResult? chart)
    {
        _chart = chart;
        // HasChart follows the chart even in the free edition, where Refresh still leaves the bars
        // empty.
        HasChart = chart is not null;
        CustomerName = chart?.Input.DisplayName ?? "";
        Refresh();
    }

    /// <summary>一覧画面からのドリルダウンで選ばれた年を設定する。</summary>
    public void ApplySelectedYear(int year)
    {
        SelectedYear = year;
    }

    private void Refresh()
    {
        Bars.Clear();
        RisingYears.Clear();
        AdjustYears.Clear();

        // With no chart, or outside the paid edition, every output goes back to its empty state
        // and the summary shows the prompt text again.
        if (_chart == null || !AppEdition.IsPremium)
        {
            NextRisingCard = null;
            NextAdjustCard = null;
            CurrentPositionCard = null;
            ProfileSummary = "顧客を選び、鑑定を実行するとこの方の型が表示されます。";
            NoMovementNoticeText = null;
            OnPropertyChanged(nameof(HasNoMovementNotice));
            UpdateSelectedYearNote();
            return;
        }

        var chart = _chart;
        // Each year in the range is turned into one fortune by asking the engine for a one-year
        // range that starts at that year. In lifetime mode the list steps in five-year intervals.
        var fortunes = ThemeLifeMapViewModel.BuildYearList(chart, SelectedRangeOption.Mode).Select(y => _engine.BuildAnnualFortuneRange(chart, y, 1).First()).ToList();
        // Scores are keyed by year. Duplicate years would make ToDictionary throw, and a fortune
        // with no score would make the lookup below throw.
        var score = ThemeScoreCalculator.Compute(chart, fortunes, new[] { Theme }).ToDictionary(s => s.Year);

        foreach (var fortune in fortunes)
        {
            var s = score[fortune.Year];
            Bars.Add(new ThemeDetailBarPoint(fortune.Year, fortune.Age, s.Level, SymbolFor(s.Level), BarHeightFor(s.Level), s.ReasonText));
        }

        // Levels 1 and 2 both count as rising, so both "slightly rising" and "rising" years appear
        // in this list.
        foreach (var b in Bars.Where(b => b.Level is ThemeScoreCalculator.LevelRising or ThemeScoreCalculator.LevelStrong))
        {
            RisingYears.Add(b);
        }

        foreach (var b in Bars.Where(b => b.Level == ThemeScoreCalculator.LevelAdjust))
        {
            AdjustYears.Add(b);
        }

        // Runs after Bars is filled, because the next rising and next adjust cards search Bars.
        BuildHighlightCards(chart);
        ProfileSummary = ThemeScoreCalculator.BuildProfile(chart, Theme).SummaryText;
        // The notice appears only when every scored year in the range is at the normal level.
        NoMovementNoticeText = ThemeScoreCalculator.IsAllNormal(score.Values.ToList()) ? ThemeScoreCalculator.NoMovementNoticeText(ThemeLabel) : null;
        OnPropertyChanged(nameof(HasNoMovementNotice));
        // Rebuilds the note last, so a drilled-down year is checked against the newly built Bars.
        UpdateSelectedYearNote();
    }

    private void BuildHighlightCards(ChartResult chart)
    {
        // Uses the local clock. This year's card is computed on its own, so it still shows when
        // the year is not in Bars, for example when the five-year steps skip it.
        int thisYear = DateTime.Now.Year;
        var thisYearFortune = _engine.BuildAnnualFortuneRange(chart, thisYear, 1).First();
        var thisYearScore = ThemeScoreCalculator.Compute(chart, new[] { thisYearFortune }, new[] { Theme }).First();

        CurrentPositionCard = new ThemeHighlightCard("今年の位置", $"{thisYear}年（{thisYearFortune.Age}歳）　{LabelFor(thisYearScore.Level)}", thisYearScore.ReasonText);

        // Looks for the earliest shown year from this year on, so past years in the range are
        // ignored. If the range has no later rising year, the "none in this period" card appears.
        var nextRising = Bars.Where(b => b.Year >= thisYear && b.Level is ThemeScoreCalculator.LevelRising or ThemeScoreCalculator.LevelStrong).OrderBy(b => b.Year).FirstOrDefault();
        NextRisingCard = nextRising == null
            ? new ThemeHighlightCard("次に強まる年", "この期間にはありません", "表示中の年範囲では、強まる年が見つかりませんでした。年範囲を切り替えてご確認ください。")
            : new ThemeHighlightCard("次に強まる年", $"{nextRising.Year}年（{nextRising.Age}歳）　{LabelFor(nextRising.Level)}", nextRising.ReasonText);

        var nextAdjust = Bars.Where(b => b.Year >= thisYear && b.Level == ThemeScoreCalculator.LevelAdjust).OrderBy(b => b.Year).FirstOrDefault();
        NextAdjustCard = nextAdjust == null
            ? new ThemeHighlightCard("整えたい年", "この期間にはありません", "表示中の年範囲では、整えたい時期は見つかりませんでした。")
            : new ThemeHighlightCard("整えたい年", $"{nextAdjust.Year}年（{nextAdjust.Age}歳）", nextAdjust.ReasonText);
    }

    [RelayCommand]
    private void ExportPdf()
    {
        if (!AppEdition.IsPremium)
        {
            PdfStatusMessage = ThemeLabel + "のPDF出力はプロプレミアム版限定の機能です。";
            return;
        }

        if (_chart == null)
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }

        // Falls back to a folder under Documents when no folder has been remembered yet.
        var folderPath = _appState.GetLastPdfFolder() ?? DefaultPdfFolder();
        if (_appState.GetAskPdfLocationEachTime())
        {
            var picked = _saveLocationPicker.PickFolder(ThemeLabel + "PDFの保存先を選択", folderPath);
            if (picked == null)
            {
                // Cancelling returns before the folder is saved, so the remembered folder stays as
                // it was.
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folderPath = picked;
        }
        // Stores the folder before exporting, so it is remembered even if the export then fails.
        _appState.SetLastPdfFolder(folderPath);

        try
        {
            // PDF出力も選択された年範囲に従う。
            var request = new ThemeDetailPdfRequest(CustomerName, _chart, Theme, ThemeLifeMapViewModel.BuildYearList(_chart, SelectedRangeOption.Mode), folderPath, null, false, null);
            var result = _pdfExporter.Export(request);
            // Shows the exporter's message and the output path on separate lines.
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
        }
        catch (Exception exception)
        {
            // Any exporter failure is caught and shown as the status text instead of leaving the
            // command.
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + exception.Message;
        }
    }

    private static string DefaultPdfFolder()
    {
        var myDocuments = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        return Path.Combine(myDocuments, "SanmeigakuPro", "Exports", "テーマ別ライフマップ");
    }

    /// <summary>
    /// Level 3 marks a year to adjust, 2 rising, 1 slightly rising; any other level is shown as
    /// normal.
    /// </summary>
    private static string SymbolFor(int level) => level switch { 3 => "△", 2 => "◎", 1 => "○", _ => "・" };

    private static string LabelFor(int level) => level switch { 3 => "整えたい時期", 2 => "強まる", 1 => "やや強まる", _ => "平常" };

    /// <summary>
    /// Height grows linearly with level: 0 gives 16.0, 1 gives 42.7, 2 gives 69.4 and 3 gives 96.1.
    /// The level-3 adjust years therefore draw as the tallest bars.
    /// </summary>
    private static double BarHeightFor(int level) => 16.0 + level * 26.7;

    partial void OnSelectedRangeOptionChanged(ThemeLifeMapRangeOption value)
    {
        // Each range change rebuilds all lists, cards and notices from the stored chart.
        Refresh();
    }
}

/// <summary>年範囲の選択肢。</summary>
public sealed record ThemeLifeMapRangeOption(ThemeLifeMapRangeMode Mode, string Label);
