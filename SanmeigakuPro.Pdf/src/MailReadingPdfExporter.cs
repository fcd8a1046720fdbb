/*
 * Validates the request, prepares fonts and a report context, then lays out a single-flow page
 * whose body is built from the draft split into ordered titled sections. Layout is only described
 * inside the Document.Create callbacks, and the PDF is written to disk by GeneratePdf. After
 * writing, the file is read back to get its page count and size. Blank-bodied sections are
 * filtered out before layout.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Pdf;

public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    /// <summary>
    /// The same name is used to register the bundled font files and to build the report context, so
    /// both must stay in step.
    /// </summary>
    private const string FontName = "SanmeiMincho";

    public MailReadingPdfResult Export(MailReadingPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.DraftBody))
        {
            throw new ArgumentException("Draft body is required (先に「ドラフトを生成」してください).", nameof(request));
        }

        // The directory is created before GeneratePdf writes into it. It already exists on later
        // runs.
        Directory.CreateDirectory(request.OutputDirectory);

        // Fonts are registered from resources/fonts under the application base directory before
        // any page is rendered.
        PdfFonts.EnsureRegistered(
            FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // A null Profile falls back to the default branding.
        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var ctx = new PdfReportContext(
            profile,
            request.IsTrial,
            FontName,
            ReportDesignThemes.Resolve(null),
            "体験版\u3000SAMPLE",
            "【体験版・SAMPLE】 ");

        // If every section body is blank, the page holds only the heading, greeting, closing and
        // disclaimer.
        var sections = ReadingTextSectionsForPdf(request.DraftBody!);

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);

                page.Content().Column(column =>
                {
                    PdfReportComponents.AddHeading(column, ctx, "メール鑑定", $"{request.CustomerName} 様　テーマ：{request.CategoryLabel}　（目標 {request.TargetChars}字）");

                    column.Item().PaddingTop(10).Text(request.Greeting)
                        .FontSize(9.8f).LineHeight(1.5f);

                    foreach (var (heading, body) in sections)
                    {
                        column.Item().PaddingTop(9).Text($"【{heading}】")
                            .FontSize(10.5f).Bold().FontColor(ctx.Palette.Enji);
                        column.Item().PaddingTop(2).Text(body)
                            .FontSize(9.8f).LineHeight(1.52f).FontColor(ctx.Palette.Ink);
                    }

                    column.Item().PaddingTop(10).Text(request.Closing)
                        .FontSize(9.8f).LineHeight(1.5f);

                    column.Item().PaddingTop(8).Text(request.Disclaimer)
                        .FontSize(8.2f).FontColor(ctx.Palette.SubInk).LineHeight(1.45f);
                });

                PdfReportComponents.AddFooter(page, ctx);
            });
        });

        // The timestamp has one-second resolution, so two exports for the same customer and
        // category within one second get the same name.
        var safeName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_メール鑑定_{request.CategoryLabel}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, safeName);
        document.GeneratePdf(outputPath);

        // The page count comes from the finished file, not from the layout.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;
        // The reported character count is the whole raw draft's length, including section titles
        // and any skipped sections.
        return new MailReadingPdfResult(
            outputPath,
            fileSize,
            pageCount,
            request.DraftBody!.Length,
            DateTimeOffset.Now,
            $"メール鑑定PDF（{request.CategoryLabel}・{pageCount}頁）を作成しました。");
    }

    /// <summary>Ordered <c>【title】</c> sections for PDF, skipping sections with an empty body.</summary>
    private static List<(string Heading, string Body)> ReadingTextSectionsForPdf(string draftBody)
    {
        // Whitespace-only bodies are dropped, and the order of the remaining sections is kept.
        return PdfReportComponents.SplitReadingTextOrdered(draftBody).Where(s => !string.IsNullOrWhiteSpace(s.Body)).ToList();
    }

    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];
}
