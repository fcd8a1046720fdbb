/*
 * Builds the theme screens with the real PDF exporters and a JSON app-state store in a temp
 * folder. The store's last PDF folder is set to an exports subfolder, and Picker returns null in
 * place of the folder dialog. Detail creates a theme detail view model; the life-map test hooks
 * the navigation event to one of these so it can check that the selected year reaches the detail
 * screen. Each test exports a PDF and takes its path from the last line of the status message.
 */
using FortuneKit.Application.Startup;
using FortuneKit.Presentation.Services;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Pdf;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Tests.Presentation;

/// <summary>Theme screens as ShellViewModel builds them, with the real PDF exporters and the app state in a temp folder.</summary>
public sealed class ThemeTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("sanmei-theme-").FullName;
    private readonly SanmeigakuPro.Core.Domain.ChartResult _chart = PresentationSetup.Reading.Chart;
    private readonly JsonAppStateStore _appState;
    private readonly Picker _picker = new();

    public ThemeTests()
    {
        _appState = new JsonAppStateStore(Path.Combine(_dir, "app-state.json"));
        // This sets the export destination that the exporters read from app state.
        _appState.SetLastPdfFolder(Path.Combine(_dir, "exports"));
    }

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Stands in for the WPF folder dialog; nothing asks it unless "ask each time" is on.</summary>
    private sealed class Picker : ISaveLocationPicker
    {
        public string? PickFolder(string title, string initialFolder) => null;
    }

    private ThemeDetailViewModel Detail(ThemeKind theme) =>
        new(PresentationSetup.Engine, theme, new ThemeDetailPdfExporter(PresentationSetup.Engine), _picker, _appState);

    [Fact]
    public void ThemeDetail_ScoresEveryYear_AndExportsPdf()
    {
        var vm = Detail(ThemeKind.Wealth);
        vm.SetChart(_chart);
        Assert.Equal(10, vm.Bars.Count);
        // Years at levels 1 and 2 count as rising, and level-3 bars, in bar order, form the
        // adjustment list.
        Assert.Equal(vm.Bars.Count(b => b.Level is 1 or 2), vm.RisingYears.Count);
        Assert.Equal(vm.Bars.Where(b => b.Level == 3), vm.AdjustYears);
        Assert.NotNull(vm.CurrentPositionCard);
        // Once a chart is set, the choose-a-customer placeholder must be gone from the summary.
        Assert.DoesNotContain("顧客を選び", vm.ProfileSummary);

        vm.ExportPdfCommand.Execute(null);
        // The saved file's path is the last line of the status message.
        var pdf = vm.PdfStatusMessage.Split('\n')[^1];
        Assert.StartsWith(Path.Combine(_dir, "exports"), pdf);
        // The first four characters of the text are enough to check the PDF header.
        Assert.Equal("%PDF", File.ReadAllText(pdf)[..4]);
        Assert.Contains("年別の一覧と、この方の型", SanmeigakuPro.Tests.Pdf.PdfTestKit.Text(pdf));
    }

    [Fact]
    public void ThemeLifeMap_Grid_OpensSelectedThemeDetail_AndExportsPdf()
    {
        var vm = new ThemeLifeMapViewModel(PresentationSetup.Engine, new LifeMapPdfExporter(PresentationSetup.Engine), _picker, _appState);
        var health = Detail(ThemeKind.Health);
        health.SetChart(_chart);
        // Only the health detail screen responds to the event; events for other themes are
        // ignored.
        vm.NavigateToThemeDetailRequested += (theme, year) => { if (theme == health.Theme) health.ApplySelectedYear(year); };
        vm.SetChart(_chart);
        Assert.Equal(10, vm.YearHeaders.Count);
        Assert.Equal(ThemeScoreCalculator.AllThemes, vm.Rows.Select(r => r.Theme));
        Assert.All(vm.Rows, r => Assert.Equal(10, r.Cells.Count));

        // The test picks the fourth year cell of the health row.
        var cell = vm.Rows.Single(r => r.Theme == ThemeKind.Health).Cells[3];
        vm.SelectCellCommand.Execute(cell);
        // Selecting a cell enables the open command.
        Assert.True(vm.OpenSelectedThemeDetailCommand.CanExecute(null));
        vm.OpenSelectedThemeDetailCommand.Execute(null);
        Assert.Equal(cell.Year, health.SelectedYear);
        Assert.StartsWith($"一覧画面から{cell.Year}年", health.SelectedYearNote);

        vm.ExportPdfCommand.Execute(null);
        var pdf = vm.PdfStatusMessage.Split('\n')[^1];
        Assert.Equal("%PDF", File.ReadAllText(pdf)[..4]);
    }
}
