/*
 * Exports every report kind through the PDF exporter, backed by a JSON chapter-layout store in the
 * kit's temp folder, and checks each resulting file by reading its text back. Each test gets a new
 * class instance and therefore its own kit, so a layout saved in one test cannot reach another.
 * The tests cover the file name and size, the chapters each kind must contain, the trial
 * watermark, page rendering to PNG, and how a saved layout reorders and hides chapters.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Pdf;

namespace SanmeigakuPro.Tests.Pdf;

/// <summary>SanmeiPdfReportExporter as App registers it: with the JsonReportLayoutStore.</summary>
public sealed class ReadingReportPdfTests : IDisposable
{
    /// <summary>
    /// Field initializers run before the constructor body, so the kit's Dir already exists when the
    /// layout path is built.
    /// </summary>
    private readonly PdfTestKit _kit = new();
    private readonly JsonReportLayoutStore _layout;
    private readonly SanmeiPdfReportExporter _exporter;

    public ReadingReportPdfTests()
    {
        _layout = new JsonReportLayoutStore(Path.Combine(_kit.Dir, "report-layout.json"));
        _exporter = new SanmeiPdfReportExporter(_layout);
    }

    public void Dispose() => _kit.Dispose();

    /// <summary>
    /// Each row gives the kind, the product word expected at the end of the file name, and the
    /// headings that kind must contain, joined by '|'.
    /// </summary>
    [Theory]
    [InlineData(ReportExportKind.Standard, "標準版鑑定書", "標準版総合鑑定|目次|宿命サマリー|陰占（年月日の干支）|図解（人体星図・五行・大運曲線）|宇宙盤|本質と才能|天中殺の完全ガイド|2024年6月の日運カレンダー|付録・星の早見表|鑑定を日々に活かす")]
    [InlineData(ReportExportKind.Summary, "要約版鑑定書", "要約版鑑定書|宿命サマリー|陰占と陽占|本質と活かし方|鑑定を日々に活かす")]
    [InlineData(ReportExportKind.AnnualFortune, "年運レポート", "年運レポート|基本情報と計算条件|年運・月運|天中殺と運気の見取り図|運勢の読み解き|2024年6月の日運カレンダー|鑑定を日々に活かす")]
    [InlineData(ReportExportKind.Compatibility, "相性鑑定書", "相性鑑定書|お二人の命式と関係性|相性の読み解き|中心星の相性|佐藤花子")]
    [InlineData(ReportExportKind.Lifetime, "一生鑑定書", "一生鑑定書|目次|大運総覧|看命法・宿命分析|付録・星の早見表|鑑定を日々に活かす")]
    public async Task ExportAsync_WritesTheKindsChapters(ReportExportKind kind, string product, string headings)
    {
        var result = await _exporter.ExportAsync(_kit.ReportRequest(kind));

        Assert.EndsWith($"_{product}.pdf", result.FilePath);
        Assert.Equal(new FileInfo(result.FilePath).Length, result.FileSizeBytes);
        var text = PdfTestKit.Text(result.FilePath);
        // The customer name appears without its space because the kit strips whitespace from the
        // page text.
        Assert.Contains("山田太郎", text);
        foreach (var heading in headings.Split('|'))
            Assert.Contains(heading, text);
        // A non-trial export must not carry any part of the watermark.
        Assert.DoesNotContain("SAMPLE", text);
    }

    [Fact]
    public async Task ExportAsync_Trial_PutsTheWatermarkOnEveryPage()
    {
        var result = await _exporter.ExportAsync(_kit.ReportRequest(ReportExportKind.Summary, isTrial: true));

        // Every page, not just the first, must hold the trial watermark.
        Assert.All(PdfTestKit.Pages(result.FilePath), page => Assert.Contains("体験版SAMPLE", page));
    }

    [Fact]
    public async Task RenderPagesAsync_ReturnsOnePngPerPage()
    {
        var request = _kit.ReportRequest(ReportExportKind.Summary);
        // The same request is rendered to images and exported as a PDF, so the two page counts can
        // be compared.
        var pages = await _exporter.RenderPagesAsync(request);
        var pdf = await _exporter.ExportAsync(request);

        Assert.Equal(PdfTestKit.Pages(pdf.FilePath).Count, pages.Count);
        // Each image must begin with the first four bytes of the PNG signature.
        Assert.All(pages, png => Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png[..4]));
    }

    [Fact]
    public async Task SavedChapterLayout_ReordersAndHidesChaptersOfTheStandardReport()
    {
        var request = _kit.ReportRequest(ReportExportKind.Standard);
        var before = PdfTestKit.Pages((await _exporter.ExportAsync(request)).FilePath);
        // Saving through the store the exporter already holds changes its next export without a
        // new exporter. This layout puts the deep Tenchusatsu chapter first and disables the
        // in-sen chapter.
        _layout.Save(ReportLayoutCatalog.CreateDefault() with
        {
            StandardChapters = [new("tenchusatsu-deep", true), new("in-sen", false)],
        });
        var after = PdfTestKit.Pages((await _exporter.ExportAsync(request)).FilePath);

        // Page index 2 holds the chapter numbered 03: the summary before the change and the moved
        // chapter after it, so chapter numbers follow the saved order.
        Assert.Contains("03宿命サマリー", before[2]);
        Assert.Contains("03天中殺の完全ガイド", after[2]);
        Assert.Contains("陰占（年月日の干支）", string.Concat(before));
        Assert.DoesNotContain("陰占（年月日の干支）", string.Concat(after));
    }
}
