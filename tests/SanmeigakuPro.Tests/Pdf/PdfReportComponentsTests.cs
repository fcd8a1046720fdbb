using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using UglyToad.PdfPig;

namespace SanmeigakuPro.Tests.Pdf;

/// <summary>The shared page parts of FortuneKit.Pdf, drawn the way 007's exporters draw their pages.</summary>
public sealed class PdfReportComponentsTests
{
    private const string FontName = "SanmeiMincho";
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];

    [Fact]
    public void TrialPage_FlowsOntoMorePages_WithJapaneseText_RepeatedHeader_Watermark_AndAPngPerPage()
    {
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        var ctx = new PdfReportContext(SanmeiBranding.DefaultProfile, true, FontName, ReportDesignThemes.Resolve(null), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
        var document = Document.Create(container => container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, "基本情報と計算条件", "鑑定結果を正しく読むための前提");
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(105);
                        c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        header.Cell().Text("項目");
                        header.Cell().Text("内容");
                    });
                    for (var i = 1; i <= 60; i++)
                        table.AddKeyValueRow(ctx, $"年運{i}", "新しい流れが始まる節目の年です。動く時期と整える時期を見極め、\n周囲との協力を大切にしてください。");
                });
            });
            page.AddFooter(ctx);
        }));

        using var pdf = PdfDocument.Open(document.GeneratePdf());
        var pages = pdf.GetPages().Select(p => p.Text).ToList();
        Assert.True(pages.Count >= 2);
        Assert.Contains("【体験版・SAMPLE】", pages[0]);
        Assert.Contains("基本情報と計算条件", pages[0]);
        Assert.Contains("年運1新しい流れ", pages[0]);
        Assert.Contains("年運60", pages[^1]);
        Assert.All(pages, text => Assert.Contains("項目内容", text));
        Assert.All(pages, text => Assert.Contains("SAMPLE", text.Replace("【体験版・SAMPLE】", "")));

        var images = document.GenerateImages(new ImageGenerationSettings { RasterDpi = 40, ImageFormat = ImageFormat.Png, ImageCompressionQuality = ImageCompressionQuality.High }).ToList();
        Assert.Equal(pages.Count, images.Count);
        Assert.All(images, png => Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png[..4]));
    }

    [Fact]
    public void SplitReadingTextOrdered_DropsBracketsAndPreamble_KeepsOrder()
    {
        var sections = PdfReportComponents.SplitReadingTextOrdered("前置きの行\r\n【総合所見（仕事）】\n本文一。\n\n【開運の指針】続きの文\n本文二。\n");
        Assert.Equal([("総合所見（仕事）", "本文一。"), ("開運の指針", "続きの文\n本文二。")], sections);
    }

    [Fact]
    public void MakeSafeFileName_ReplacesWhatWindowsForbids_KeepsTheExtension()
        => Assert.Equal("山田_太郎_A_B_C_D__E_20250101_鑑定書.pdf", PdfReportComponents.MakeSafeFileName("山田/太郎:A*B?C\"D<>E|20250101_鑑定書.pdf"));

    [Fact]
    public void EnsureRegistered_MissingFontFile_Throws()
        => Assert.Throws<FileNotFoundException>(() => PdfFonts.EnsureRegistered(FontName, Path.GetTempPath(), ["no-such-font.ttf"]));
}
