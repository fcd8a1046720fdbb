/*
 * Builds the charts, readings and PDF report requests that the PDF tests share. It composes a
 * rule-set store, a solar-term provider, the calculation engine and the reading use case in the
 * same way as App.ConfigureServices. Each instance owns a fresh temp folder holding the user
 * rule-set file and the export folder, and Dispose deletes that folder with everything in it.
 * ReportRequest runs Read and turns its chart into report lines, SVG figures and a day calendar,
 * switching to two-person data for compatibility reports. Pages, Text and AssertPdf read exported
 * PDFs back through PdfPig so tests can assert on their text.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Text;
using SanmeigakuPro.Text.Library;
using UglyToad.PdfPig;

namespace SanmeigakuPro.Tests.Pdf;

/// <summary>
/// Charts and report requests for the PDF tests, built on the real engine and reading use case as
/// App.ConfigureServices composes them (user rule set in a temp folder).
/// </summary>
public sealed class PdfTestKit : IDisposable
{
    /// <summary>
    /// This is also the report's client name; the PDF text checks see it without its space because
    /// Pages strips all whitespace.
    /// </summary>
    public const string Customer = "山田 太郎";
    /// <summary>
    /// The folder is unique to each instance, so separate kits never share rule sets or exports;
    /// Dispose removes it recursively.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("sanmei-pdf-").FullName;
    public readonly ISolarTermProvider Terms;
    public readonly DefaultRuleSetCatalog Catalog;
    public readonly SanmeigakuCalculationEngine Engine;
    public readonly ExecuteReadingUseCase Reading;

    public PdfTestKit()
    {
        // This static switch is set before anything is built, so the premium library is enabled
        // process-wide from this point on.
        PremiumReadingLibrary.Enabled = true; // App: AppEdition.IsPremium
        // The store and the catalog share one file inside Dir, so rule-set writes stay in the temp
        // folder.
        var store = new JsonUserRuleSetStore(Path.Combine(Dir, "user-ruleset.json"));
        var masters = Path.Combine(AppContext.BaseDirectory, "resources", "masters");
        // Both solar-term tables are read from the resources folder copied beside the test
        // binaries.
        Terms = CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(masters, "solar_terms_setsu_jst_1900_2100.csv"), Path.Combine(masters, "winter_solstice_jst_1900_2100.csv"));
        Catalog = new DefaultRuleSetCatalog(store);
        Engine = new SanmeigakuCalculationEngine(Terms);
        Reading = new ExecuteReadingUseCase(Catalog, store, Engine, new ProfessionalReadingTextGenerator());
    }

    public void Dispose() => Directory.Delete(Dir, true);

    /// <summary>
    /// The defaults describe the main customer; the call passes the rule-set key, a reading
    /// category and a fixed target year to the use case.
    /// </summary>
    public ReadingExecutionResult Read(string name = Customer, int year = 1985, int month = 6, int day = 15, Gender gender = Gender.Male)
        => Reading.Execute(new BirthProfile(name, new DateOnly(year, month, day), gender), "TAKAO_STANDARD", "総合", 2024);

    /// <summary>The request App's --export-sample-pdf builds (lines, SVGs and day calendar from the presentation builders).</summary>
    public ReportExportRequest ReportRequest(ReportExportKind kind, bool isTrial = false)
    {
        var reading = Read();
        var chart = reading.Chart;
        // The lines, SVGs and calendar all come from the same reading, so the report's sections
        // describe one chart.
        var lines = ShellViewModel.BuildReportLines(chart, reading.MonthlyFortunes);
        IReadOnlyList<string>? svgs = ChartSvgBuilder.Build(new ChartPresenter(chart, reading.MonthlyFortunes));
        string? calendar = ChartSvgBuilder.DayCalendarSvg(AuspiciousDayCalculator.ForMonth(chart, 2024, 6), 2024, 6, chart.Profile.VoidLabel);
        var name = Customer;
        var text = reading.Text.DeliveryText;
        // Lifetime reports append the lifetime lines built from an annual-fortune range that
        // starts at the birth year, with 101 passed as the range argument.
        if (kind == ReportExportKind.Lifetime)
            lines = lines.Concat(ShellViewModel.BuildLifetimeReportLines(chart, Engine.BuildAnnualFortuneRange(chart, chart.Input.BirthDate.Year, 101))).ToList();
        // Compatibility reports replace the name, text and lines with two-person versions built
        // from a second reading, and clear the SVGs and calendar so no single-chart figures
        // remain.
        if (kind == ReportExportKind.Compatibility)
        {
            var partner = Read("佐藤 花子", 1990, 9, 20, Gender.Female).Chart;
            var result = CompatibilityAnalyzer.Analyze(chart, partner);
            name = $"{Customer}・佐藤 花子";
            text = new CompatibilityReadingTextGenerator().Generate(chart, partner, result) + "\n\n"
                + PremiumReadingLibrary.BuildCompatibilitySectionText(result.CenterStarA, result.CenterStarB);
            lines = ShellViewModel.BuildCompatibilityReportLines(chart, partner, result);
            (svgs, calendar) = (null, null);
        }
        // The calendar title is passed only when a calendar exists, so compatibility requests get
        // neither. Out is the export folder inside Dir, and the birth-date and gender labels match
        // Read's defaults.
        return new ReportExportRequest(name, kind == ReportExportKind.Compatibility ? "相性鑑定" : "総合鑑定", "高尾標準", text, lines,
            Out, kind, null, svgs, isTrial, calendar, calendar is null ? null : "2024年6月の日運カレンダー",
            JapaneseOldCalendar.ToOldCalendar(chart.Input.BirthDate)?.Format(), null, "1985年6月15日", "男性");
    }

    /// <summary>The text of each page, whitespace removed.</summary>
    public static List<string> Pages(string path)
    {
        // Disposing the document releases the file before later exports or the folder delete.
        using var doc = PdfDocument.Open(path);
        // Whitespace is removed so that assertions do not depend on how the extracted words are
        // spaced or split into lines.
        return doc.GetPages().Select(p => string.Concat(p.Text.Where(c => !char.IsWhiteSpace(c)))).ToList();
    }

    /// <summary>
    /// The pages are joined with no separator, so a search can match text that runs across a page
    /// break.
    /// </summary>
    public static string Text(string path) => string.Concat(Pages(path));

    public string Out => Path.Combine(Dir, "out");

    /// <summary>The file the result names exists with the reported size and page count and holds the texts.</summary>
    public static string AssertPdf(string path, long bytes, int pageCount, params string[] texts)
    {
        // This compares the size of the file on disk with the size the export result reported.
        Assert.Equal(new FileInfo(path).Length, bytes);
        var pages = Pages(path);
        Assert.Equal(pages.Count, pageCount);
        var all = string.Concat(pages);
        foreach (var text in texts)
            Assert.Contains(string.Concat(text.Where(c => !char.IsWhiteSpace(c))), all);
        return all;
    }
}
