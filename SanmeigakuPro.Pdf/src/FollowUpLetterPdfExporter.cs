/*
 * Builds a one-page monthly letter PDF for one customer. It first checks the name and output
 * folder, then registers the font and resolves the branding profile and design theme into a
 * PdfReportContext. That context's palette colours every block. The document is a single QuestPDF
 * page whose column runs: heading, greeting, this month's pillar box, either a table of turning
 * points or a fallback sentence, closing, and disclaimer. SectionTitle draws each section heading.
 * After GeneratePdf writes the file, the page count and size are read back from disk to fill the
 * result.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Services;
using FortuneKit.Pdf;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// フォローレター「今月のお便り」。整ったレター票面の体裁で出す。
///
/// <para>
/// 構成：挨拶文（<see cref="FollowUpLetterPdfRequest.Greeting"/>）→ 今月の干支（十大主星・十二大従星・
/// 天中殺の注記）→ 運気の変わり目（<see cref="FollowUpLetterPdfRequest.UpcomingEvents"/>。
/// 空なら代替文を出す）→ 締め文 → 注記。
/// </para>
/// </summary>
public sealed class FollowUpLetterPdfExporter : IFollowUpLetterPdfExporter
{
    private const string FontName = "SanmeiMincho";
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };

    public FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request)
    {
        // Both checks run before the directory is created or fonts are registered, so a rejected
        // request leaves nothing on disk.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        // ctx carries FontName into the text styles, so the font has to be registered before
        // GeneratePdf renders any text.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null Profile falls back to the default branding.
        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var theme = SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId);
        var ctx = new PdfReportContext(profile, request.IsTrial, FontName, theme,
            TrialWatermarkText: "体験版\u3000SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");
        // Apart from the white header text and the white table rows, every colour below comes from
        // p, so the resolved theme decides the letter's look.
        var p = ctx.Palette;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);

                page.Content().Column(column =>
                {
                    // The month in the heading comes from the local clock at export time, not from
                    // any date in the request.
                    PdfReportComponents.AddHeading(column, ctx, "今月のお便り", $"{request.CustomerName} 様　{DateTime.Now:yyyy年M月}");

                    // 挨拶文。
                    column.Item().PaddingTop(12).Text(request.Greeting).FontSize(10.2f).LineHeight(1.55f);

                    // 今月の干支。
                    column.Item().PaddingTop(14).Element(e => SectionTitle(e, ctx, "今月の干支"));
                    column.Item().PaddingTop(6).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text(text =>
                    {
                        text.DefaultTextStyle(x => x.FontSize(10.5f).FontColor(p.Ink));
                        // Interpolation turns a null star field into an empty slot, so the
                        // parentheses and separator still appear.
                        text.Span($"{request.ThisMonthPillarKanji}　（{request.ThisMonthShusei}・{request.ThisMonthJusei}）");
                        if (request.ThisMonthIsTenchusatsu)
                        {
                            // The caution is a second span in the same text block, so it flows on
                            // the same line in Enji. String concatenation prints a null VoidLabel
                            // as nothing.
                            text.Span("　※今月は" + request.VoidLabel + "の月です。無理に動かず、整える・見直す期間としてお過ごしください。").FontColor(p.Enji);
                        }
                    });

                    // 運気の変わり目。
                    column.Item().PaddingTop(14).Element(e => SectionTitle(e, ctx, "運気の変わり目のご案内"));
                    // With no events, the table and its footnote are both replaced by one
                    // reassuring sentence.
                    if (request.UpcomingEvents.Count == 0)
                    {
                        column.Item().PaddingTop(6).Text("今のところ、今月〜数か月以内に大きな運気の変わり目は見つかりませんでした。落ち着いてお過ごしいただける時期です。")
                            .FontSize(10f).LineHeight(1.55f).FontColor(p.SubInk);
                    }
                    else
                    {
                        column.Item().PaddingTop(6).Table(table =>
                        {
                            // Date and kind get fixed widths of 76 and 80 points, and the content
                            // column takes whatever width is left.
                            table.ColumnsDefinition(c =>
                            {
                                c.ConstantColumn(76);
                                c.ConstantColumn(80);
                                c.RelativeColumn();
                            });
                            // QuestPDF repeats a table header on every page the table spans.
                            table.Header(header =>
                            {
                                foreach (var title in new[] { "時期", "区分", "内容" })
                                {
                                    header.Cell().Background(p.Navy).Padding(4).Text(title).FontSize(8.8f).FontColor(Colors.White).SemiBold();
                                }
                            });
                            for (var i = 0; i < request.UpcomingEvents.Count; i++)
                            {
                                var ev = request.UpcomingEvents[i];
                                // Odd indexes get Washi, so rows alternate white, Washi, white…,
                                // starting with white.
                                var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                                // The "/" in "M/d" is replaced by the current culture's date
                                // separator, and no year is shown. For example, December 5 prints
                                // as 12/5.
                                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Date.ToString("M/d")).FontSize(9f);
                                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Kind).FontSize(9f).SemiBold().FontColor(p.Navy);
                                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Title).FontSize(9f);
                            }
                        });
                        column.Item().PaddingTop(6).Text("※ 変わり目の時期のみをお知らせするもので、吉凶を断定するものではありません。詳しくは改めての鑑定でご案内いたします。")
                            .FontSize(8.4f).FontColor(p.SubInk);
                    }

                    column.Item().PaddingTop(16).Text(request.Closing).FontSize(10.2f).LineHeight(1.55f);

                    column.Item().PaddingTop(10).Text(request.Disclaimer).FontSize(8.2f).LineHeight(1.45f).FontColor(p.SubInk);
                });

                PdfReportComponents.AddFooter(page, ctx);
            });
        });

        // The timestamp to the second separates repeated letters for the same customer.
        // MakeSafeFileName is applied to the whole name, customer text included.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_今月のお便り.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(outputPath);

        // The page count is read from the written file rather than assumed to be one, since a long
        // event list can push content onto more pages.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;
        return new FollowUpLetterPdfResult(outputPath, fileSize, pageCount, DateTimeOffset.Now,
            $"フォローレター「今月のお便り」を作成しました（{request.CustomerName} 様・{pageCount}頁）。");
    }

    /// <summary>
    /// Draws a 4-point Enji bar, an 8-point gap and the bold title in one row, with a thin rule
    /// beneath it.
    /// </summary>
    internal static void SectionTitle(IContainer container, PdfReportContext ctx, string title)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(4).Background(ctx.Palette.Enji);
                row.ConstantItem(8);
                row.RelativeItem().Text(title).FontSize(11.5f).Bold().FontColor(ctx.Palette.Enji);
            });
            col.Item().PaddingTop(3).LineHorizontal(0.6f).LineColor(ctx.Palette.Line);
        });
    }
}
