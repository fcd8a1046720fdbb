/*
 * Builds a theme-by-year rating grid from one chart and, when two charts and a compatibility
 * result are supplied, adds one compatibility row. SetChart and a range change both run Refresh.
 * Refresh fetches one annual fortune per year, scores every theme with ThemeScoreCalculator and
 * turns each score into a cell. It always finishes by rebuilding the compatibility row, which uses
 * the same year list. Selecting a cell fills the explanation text and enables the detail
 * navigation event, and ExportPdf passes that same year list to the PDF exporter.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.Navigation;
using FortuneKit.Application.Startup;
using FortuneKit.Presentation.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// テーマ別ライフマップ。
/// - 行=テーマ、列=年のグリッドを画面に表示する
/// - 相性ビューの場合は末行に「二人の相性」行を追加する
/// - セルを選択すると「なぜこの評価か」を日本語で表示する
/// </summary>
public sealed partial class ThemeLifeMapViewModel : ObservableObject
{
    /// <summary>
    /// Fixed wording for the view; nothing in this class reads either constant.
    /// </summary>
    public const string DisclaimerText = "流れの目安であり、出来事を断定するものではありません。";
    public const string NoMovementRowFootnote = "※ 印のテーマは、この期間に大きな動きが見られません。";

    private readonly ISanmeigakuCalculationEngine _engine;
    private readonly ILifeMapPdfExporter _pdfExporter;
    private readonly ISaveLocationPicker _saveLocationPicker;
    private readonly IAppStateStore _appState;

    /// <summary>
    /// The single chart the grid is built from. It stays null until SetChart, and while it is null
    /// Refresh leaves the grid empty.
    /// </summary>
    private ChartResult? _chart;
    /// <summary>
    /// Set only by SetCompatibility. These three and _chart must all be non-null before the
    /// compatibility row is built.
    /// </summary>
    private CompatibilityResult? _compatibility;
    private ChartResult? _compatibilityChartA;
    private ChartResult? _compatibilityChartB;

    public ThemeLifeMapViewModel(
        ISanmeigakuCalculationEngine engine,
        ILifeMapPdfExporter pdfExporter,
        ISaveLocationPicker saveLocationPicker,
        IAppStateStore appState)
    {
        _engine = engine;
        _pdfExporter = pdfExporter;
        _saveLocationPicker = saveLocationPicker;
        _appState = appState;
        RangeOptions = new[]
        {
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.TenYears, "今後10年"),
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.TwentyYears, "今後20年"),
            new ThemeLifeMapRangeOption(ThemeLifeMapRangeMode.Lifetime, "一生（5年刻み）"),
        };
        // Assigned to the backing field rather than the property, so the generated change hook and
        // its Refresh do not run before Rows and YearHeaders are created below.
        _selectedRangeOption = RangeOptions[0];
        YearHeaders = new ObservableCollection<string>();
        Rows = new ObservableCollection<ThemeLifeMapRow>();
    }

    public IReadOnlyList<ThemeLifeMapRangeOption> RangeOptions { get; }

    /// <summary>テーマ別ライフマップはプロプレミアム版の機能。</summary>
    public bool IsPremiumEdition => AppEdition.IsPremium;

    public ObservableCollection<string> YearHeaders { get; }

    public ObservableCollection<ThemeLifeMapRow> Rows { get; }

    [ObservableProperty]
    private ThemeLifeMapRangeOption _selectedRangeOption;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private ThemeLifeMapCell? _selectedCell;

    [ObservableProperty]
    private string _selectedReasonDisplay = "表のセルを選ぶと、その年・そのテーマの根拠がここに表示されます。";

    [ObservableProperty]
    private ThemeLifeMapRow? _compatibilityRow;

    [ObservableProperty]
    private bool _hasCompatibilityRow;

    [ObservableProperty]
    private string _pdfStatusMessage = "";

    /// <summary>
    /// True when at least one theme row reports IsAllNormalInRange; set back to false whenever the
    /// grid is emptied.
    /// </summary>
    [ObservableProperty]
    private bool _hasAnyAllNormalRow;

    /// <summary>単体命式をセットして再計算する。</summary>
    public void SetChart(ChartResult? chart)
    {
        // SelectedCell is cleared before Refresh so the explanation falls back to its prompt
        // instead of describing a cell from the previous chart.
        _chart = chart;
        HasChart = chart is not null;
        CustomerName = chart?.Input.DisplayName ?? "";
        SelectedCell = null;
        Refresh();
    }

    /// <summary>相性ビューの末行を追加するために、相性結果と二人の命式をセットする。</summary>
    public void SetCompatibility(CompatibilityResult? compatibility, ChartResult? chartA = null, ChartResult? chartB = null)
    {
        _compatibility = compatibility;
        _compatibilityChartA = chartA;
        _compatibilityChartB = chartB;
        // Only the compatibility row is rebuilt here; the theme rows depend only on _chart and the
        // range, so they are left as they are.
        RefreshCompatibilityRow();
    }

    /// <summary>
    /// A new range changes every year column, so the whole grid, and through Refresh the
    /// compatibility row, is rebuilt.
    /// </summary>
    partial void OnSelectedRangeOptionChanged(ThemeLifeMapRangeOption value) => Refresh();

    partial void OnSelectedCellChanged(ThemeLifeMapCell? value)
    {
        SelectedReasonDisplay = value is null
            ? "表のセルを選ぶと、その年・そのテーマの根拠がここに表示されます。"
            : $"{value.Year}年（{value.Age}歳）・{value.ThemeLabel}：{value.ReasonText}";
        // CanOpenSelectedThemeDetail is computed from SelectedCell, so its change notification and
        // the command's enabled state have to be raised by hand here.
        OnPropertyChanged(nameof(CanOpenSelectedThemeDetail));
        OpenSelectedThemeDetailCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void SelectCell(ThemeLifeMapCell? cell) => SelectedCell = cell;

    public bool CanOpenSelectedThemeDetail =>
        SelectedCell is not null
        && SelectedCell.Theme is not ThemeKind.None;

    public event Action<ThemeKind, int>? NavigateToThemeDetailRequested;

    [RelayCommand(CanExecute = nameof(CanOpenSelectedThemeDetail))]
    private void OpenSelectedThemeDetail()
    {
        var cell = SelectedCell;
        // Repeats the CanExecute test when the command runs; cells whose theme is ThemeKind.None
        // never raise the event.
        if (cell is not null && cell.Theme is not ThemeKind.None)
        {
            NavigateToThemeDetailRequested?.Invoke(cell.Theme, cell.Year);
        }
    }

    [RelayCommand]
    private void ExportPdf()
    {
        if (!AppEdition.IsPremium)
        {
            PdfStatusMessage = "テーマ別ライフマップPDFはプロプレミアム版限定の機能です。";
            return;
        }
        if (_chart is null)
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }

        // A remembered folder takes precedence over the default under Documents. When the setting
        // asks each time, the picker opens at that folder, and a cancel returns before anything is
        // stored.
        var folder = _appState.GetLastPdfFolder() ?? DefaultPdfFolder();
        if (_appState.GetAskPdfLocationEachTime())
        {
            var selected = _saveLocationPicker.PickFolder("テーマ別ライフマップPDFの保存先を選択", folder);
            if (selected is null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = selected;
        }
        // The folder is saved before exporting, so it is remembered even if the export then
        // throws.
        _appState.SetLastPdfFolder(folder);

        // Only request building and the export are inside this try; errors from the picker or the
        // app state store are not caught here.
        try
        {
            // The two charts go into the request only while the compatibility row is shown;
            // otherwise all four compatibility arguments are null.
            var includeCompat = HasCompatibilityRow && _compatibilityChartA is not null && _compatibilityChartB is not null;
            var request = new LifeMapPdfRequest(
                CustomerName,
                _chart!,
                BuildYearList(_chart!, SelectedRangeOption.Mode),
                folder,
                null,
                false,
                null,
                includeCompat ? _compatibilityChartA : null,
                includeCompat ? _compatibilityChartB : null,
                includeCompat ? _compatibilityChartA!.Input.DisplayName : null,
                includeCompat ? _compatibilityChartB!.Input.DisplayName : null);
            var exportResult = _pdfExporter.Export(request);
            PdfStatusMessage = exportResult.Message + "\n" + exportResult.OutputPath;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    private static string DefaultPdfFolder() => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
        "SanmeigakuPro",
        "Exports",
        "テーマ別ライフマップ");

    private void Refresh()
    {
        Rows.Clear();
        YearHeaders.Clear();

        // Without a chart, or outside the premium edition, the grid stays empty, but the
        // compatibility row is still refreshed so that it is cleared too.
        if (_chart is null || !AppEdition.IsPremium)
        {
            HasAnyAllNormalRow = false;
            RefreshCompatibilityRow();
            return;
        }

        var chart = _chart!;
        var years = BuildYearList(chart, SelectedRangeOption.Mode);
        // For each year the engine is asked for a one-year range and only its first entry is kept.
        // This gives one annual fortune per column, in the same order as years.
        var annualFortunes = years.Select(y => _engine.BuildAnnualFortuneRange(chart, y, 1).First()).ToList();

        foreach (var a in annualFortunes)
        {
            YearHeaders.Add($"{a.Year}年（{a.Age}歳）");
        }

        // Scores for every theme and year come back in one flat list. Each cell below finds its
        // pair with First, which throws if a pair is missing.
        var scores = ThemeScoreCalculator.Compute(chart, annualFortunes, null);

        foreach (var theme in ThemeScoreCalculator.AllThemes)
        {
            var label = ThemeScoreCalculator.DisplayName(theme);
            var cells = annualFortunes.Select(a =>
            {
                var score = scores.First(s => s.Theme == theme && s.Year == a.Year);
                return new ThemeLifeMapCell(theme, label, a.Year, a.Age, score.Level, SymbolFor(score.Level), score.ReasonText);
            }).ToList();
            Rows.Add(new ThemeLifeMapRow(theme, label, cells));
        }

        HasAnyAllNormalRow = Rows.Any(r => r.IsAllNormalInRange);

        RefreshCompatibilityRow();
    }

    private void RefreshCompatibilityRow()
    {
        if (_chart is null
            || !AppEdition.IsPremium
            || _compatibility is null
            || _compatibilityChartA is null
            || _compatibilityChartB is null)
        {
            HasCompatibilityRow = false;
            CompatibilityRow = null;
            return;
        }

        var years = BuildYearList(_chart!, SelectedRangeOption.Mode);
        if (years.Count == 0)
        {
            HasCompatibilityRow = false;
            CompatibilityRow = null;
            return;
        }

        var chartA = _compatibilityChartA!;
        var chartB = _compatibilityChartB!;
        var fortunesA = years.Select(y => _engine.BuildAnnualFortuneRange(chartA, y, 1).First()).ToList();
        var fortunesB = years.Select(y => _engine.BuildAnnualFortuneRange(chartB, y, 1).First()).ToList();
        // A blank display name falls back to the name stored in the compatibility result. nameB
        // also forms the row label, for example 相性（nameB様）.
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? _compatibility.NameA : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? _compatibility.NameB : chartB.Input.DisplayName;
        // Keyed by year so each column can look up its score; ToDictionary throws if the
        // calculator returns the same year twice.
        var overlap = ThemeScoreCalculator.ComputeCompatibilityOverlap(chartA, fortunesA, nameA, chartB, fortunesB, nameB)
            .ToDictionary(s => s.Year, s => s);
        var label = $"相性（{nameB}様）";

        // Years without a score are dropped, so this row can have fewer cells than there are year
        // headers; if no cells remain, the row is hidden.
        var cells = fortunesA.Where(a => overlap.ContainsKey(a.Year)).Select(a =>
        {
            var score = overlap[a.Year];
            return new ThemeLifeMapCell(ThemeKind.Compatibility, label, a.Year, a.Age, score.Level, SymbolFor(score.Level), score.ReasonText);
        }).ToList();

        if (cells.Count == 0)
        {
            HasCompatibilityRow = false;
            CompatibilityRow = null;
            return;
        }

        CompatibilityRow = new ThemeLifeMapRow(ThemeKind.Compatibility, label, cells);
        HasCompatibilityRow = true;
    }

    internal static IReadOnlyList<int> BuildYearList(ChartResult chart, ThemeLifeMapRangeMode mode)
    {
        // The window starts at the current local year, so the columns move forward when the clock
        // enters a new year; unknown modes fall back to ten years.
        var current = DateTime.Now.Year;
        return mode switch
        {
            ThemeLifeMapRangeMode.TenYears => Enumerable.Range(current, 10).ToList(),
            ThemeLifeMapRangeMode.TwentyYears => Enumerable.Range(current, 20).ToList(),
            ThemeLifeMapRangeMode.Lifetime => BuildLifetimeYears(chart),
            _ => Enumerable.Range(current, 10).ToList(),
        };
    }

    private static IReadOnlyList<int> BuildLifetimeYears(ChartResult chart)
    {
        var birthYear = chart.Input.BirthDate.Year;
        var lifetime = new List<int>();
        // Twenty columns at ages 5, 10 … 100, counted from the birth year alone: birth year B
        // gives B+5 through B+100, whatever the current year is.
        for (int offset = 5; offset <= 100; offset += 5)
        {
            lifetime.Add(birthYear + offset);
        }
        return lifetime;
    }

    /// <summary>
    /// Levels 1, 2 and 3 map to ○, ◎ and △; any other level, including 0 or a negative value, shows
    /// ・.
    /// </summary>
    private static string SymbolFor(int level) => level switch
    {
        1 => "○",
        2 => "◎",
        3 => "△",
        _ => "・",
    };
}
