/*
 * Turns a validated request into a yearly calendar PDF on disk and reports its path, size and page
 * count. Export checks the output directory and year range, creates the directory, registers the
 * bundled fonts, and builds one report context that every page builder shares for its palette,
 * font and trial marks. Month data comes from PerpetualCalendarBuilder, and the summary data is
 * the provider's terms for that year. Pages are added in a fixed order: cover, one page per month,
 * then the term summary. PdfPageCounter runs only after the file is written, because it reads that
 * file back.
 */
namespace SanmeigakuPro.Pdf;

using System.Text.RegularExpressions;

using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

using FortuneKit.Pdf;

using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

/// <summary>
/// Estimates the page count of a finished PDF by scanning its raw bytes for page objects rather
/// than parsing the file structure.
/// </summary>
internal static class PdfPageCounter
{
    /// <summary>
    /// The trailing word boundary keeps "/Type /Pages" tree nodes from matching, because the "s"
    /// after "Page" is a word character, so only leaf page objects are counted.
    /// </summary>
    private static readonly Regex PageObjectPattern = new(@"/Type\s*/Page\b", RegexOptions.Compiled);

    public static int Count(string pdfPath)
    {
        // Latin-1 maps every byte to exactly one character, so the ASCII keywords stay intact
        // however much binary stream data surrounds them.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        var count = PageObjectPattern.Matches(text).Count;
        // When no page object is found, the result falls back to 1, so a count of zero is never
        // reported.
        return count > 0 ? count : 1;
    }
}

public sealed class PerpetualCalendarPdfExporter : IPerpetualCalendarPdfExporter
{
    /// <summary>
    /// These files are looked up in resources/fonts under the application base directory and
    /// registered under FontName; the report context passes that same family name to every page.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    private readonly ISolarTermProvider solarTerms;
    private const string FontName = "SanmeiMincho";

    public PerpetualCalendarPdfExporter(ISolarTermProvider solarTerms)
    {
        this.solarTerms = solarTerms;
    }

    /// <summary>
    /// Throws before touching the file system if the output directory is blank or the year is
    /// outside the supported range. Otherwise it writes a new PDF and returns its path, byte size,
    /// counted pages, creation time and a Japanese status message.
    /// </summary>
    public PerpetualCalendarPdfResult Export(PerpetualCalendarPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }
        // The range is inclusive: 1900 and 2100 are accepted, while 1899 or 2101 throws before any
        // directory is created or any font is registered.
        if (request.Year is < 1900 or > 2100)
        {
            throw new ArgumentOutOfRangeException(nameof(request),
                "干支万年暦は1900〜2100年に対応しています。");
        }

        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);
        // When the request carries no profile, the default branding profile is used; the trial
        // flag and the two trial label strings are handed to the shared page components together.
        var context = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版\u3000SAMPLE",
            "【体験版・SAMPLE】 ");

        // Only terms whose Year equals the requested year are kept, sorted by start time so the
        // summary rows come out in chronological order whatever order the provider stores them in.
        var months = PerpetualCalendarBuilder.ForYear(solarTerms, request.Year, request.PersonChart);
        var yearTerms = solarTerms.Terms
            .Where(term => term.Year == request.Year)
            .OrderBy(term => term.StartJst)
            .ToList();

        // Pages appear in the order they are added here, so the cover is always first and the term
        // summary always last.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, context, request.Year, request.PersonChart);
            foreach (var month in months)
            {
                AddMonthPage(container, context, month, request.PersonChart);
            }
            AddSetsuSummaryPage(container, context, request.Year, yearTerms);
        });

        var fileName = PdfReportComponents.MakeSafeFileName($"干支万年暦_{request.Year}年_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(outputPath);
        // This has to follow GeneratePdf, because both the page count and the file size are read
        // from the written file.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;

        return new PerpetualCalendarPdfResult(
            outputPath,
            fileSize,
            pageCount,
            DateTimeOffset.Now,
            $"干支万年暦（{request.Year}年）を作成しました。");
    }

    /// <summary>
    /// The personal void-day legend appears only when a person chart is supplied; the creation date
    /// uses the local clock separately from the timestamp in the file name.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, int year, ChartResult? personChart)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "干支万年暦", $"{year}年（1900〜2100年対応・十二節入り基準）");
                column.Item().PaddingTop(24).AlignCenter()
                    .Text(year.ToString()).FontSize(56).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(6).AlignCenter()
                    .Text("年").FontSize(14).FontColor(p.SubInk);
                column.Item().PaddingTop(30).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                    .Text("年柱は立春切替、月柱は十二節入り、日柱は暦法の通説値で算出しています。出生時刻は使用しません。")
                    .FontSize(10.5f).LineHeight(1.6f);
                if (personChart is not null)
                {
                    column.Item().PaddingTop(16)
                        .Text($"● は {personChart.Input.DisplayName} 様の{personChart.Profile.VoidLabel}日（旬空）です。")
                        .FontSize(10.5f).FontColor(p.Enji);
                }
                column.Item().PaddingTop(16)
                    .Text($"作成日　{DateTime.Now:yyyy年M月d日}")
                    .FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMonthPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        PerpetualCalendarMonth month,
        ChartResult? personChart)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{month.Year}年{month.Month}月", "日・曜日・日柱・月柱・年柱");
                // Five fixed-width columns hold the day, weekday and three pillars, and the last
                // relative column takes whatever width remains for the term and void-day tags.
                column.Item().PaddingTop(8).DefaultTextStyle(x => x.LineHeight(1.15f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(34);  // 日
                        columns.ConstantColumn(34);  // 曜
                        columns.ConstantColumn(50);  // 日柱
                        columns.ConstantColumn(50);  // 月柱
                        columns.ConstantColumn(50);  // 年柱
                        columns.RelativeColumn();    // 節入り／天中殺
                    });

                    table.Header(header =>
                    {
                        // The last header reads 節入り alone without a chart, and gains ／天中殺 only
                        // when void days can be marked.
                        foreach (var title in new[]
                        {
                            "日", "曜", "日柱", "月柱", "年柱",
                            "節入り" + (personChart is null ? "" : "／天中殺")
                        })
                        {
                            header.Cell().Background(p.Navy).Padding(3.5f)
                                .Text(title).FontSize(8.4f).FontColor(Colors.White).SemiBold();
                        }
                    });

                    // DayOfWeek numbers Sunday as 0, so this array must start with 日 for the index
                    // cast below to pick the right weekday.
                    var weekdays = new[] { "日", "月", "火", "水", "木", "金", "土" };
                    for (int i = 0; i < month.Days.Count; i++)
                    {
                        var day = month.Days[i];
                        // A term-change day always gets the shaded colour and overrides the zebra
                        // striping; otherwise rows alternate, so index 0 is white, index 1 is
                        // washi, and so on. The same colour is applied to all six cells of the
                        // row.
                        var background = day.IsSetsuDay
                            ? "#F2E6C4"
                            : i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(day.Date.Day.ToString())
                            .FontSize(8.6f);
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(weekdays[(int)day.Date.DayOfWeek])
                            .FontSize(8.6f);
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(day.DayPillar.Kanji)
                            .FontSize(9).FontColor(p.Navy).SemiBold();
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(day.MonthPillar.Kanji)
                            .FontSize(8.6f);
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(day.YearPillar.Kanji)
                            .FontSize(8.6f);
                        // The tag combines the term label and the void mark: a term day that is
                        // also a void day shows "立春／●", a void day alone shows "●", and a plain
                        // day stays empty. The whole tag turns enji whenever the day is a void
                        // day, including any term label.
                        var tag = day.SetsuLabel ?? "";
                        if (day.IsTenchusatsuDay)
                        {
                            tag = string.IsNullOrEmpty(tag) ? "●" : tag + "／●";
                        }
                        table.Cell().Background(background)
                            .BorderBottom(0.7f).BorderColor(p.Line)
                            .Padding(2.8f)
                            .Text(tag)
                            .FontSize(8).FontColor(day.IsTenchusatsuDay ? p.Enji : p.SubInk);
                    }
                });

                column.Item().PaddingTop(8)
                    .Text("網掛けの行は節入り日（月柱が切り替わる日）です。" + (personChart is null ? "" : "●は本人の天中殺日です。"))
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lists the year's terms in the order received, which Export has already sorted by start time,
    /// with the JST start formatted without zero padding, e.g. 2024/2/4 17:27.
    /// </summary>
    private static void AddSetsuSummaryPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        int year,
        IReadOnlyList<SetsuTerm> terms)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "十二節入り一覧", $"{year}年（節入りマスター準拠・JST）");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(90);
                        columns.ConstantColumn(150);
                        columns.RelativeColumn();
                    });

                    table.Header(header =>
                    {
                        foreach (var title in new[] { "節気", "節入り日時（JST）", "月支" })
                        {
                            header.Cell().Background(p.Navy).Padding(6)
                                .Text(title).FontSize(9.5f).FontColor(Colors.White).SemiBold();
                        }
                    });

                    for (int i = 0; i < terms.Count; i++)
                    {
                        var term = terms[i];
                        // Rows here use only alternating stripes, with no term-day shading, since
                        // every row is a term.
                        var background = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(background).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(term.TermName).FontSize(10).FontColor(p.Navy).SemiBold();
                        table.Cell().Background(background).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(term.StartJst.ToString("yyyy/M/d H:mm")).FontSize(9.5f);
                        table.Cell().Background(background).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                            .Text(term.MonthBranch.ToString()).FontSize(9.5f);
                    }
                });
                column.Item().PaddingTop(10)
                    .Text("本一覧の節入り時刻は同梱の節入りマスター（十二節・JST）に基づきます。暦注・方位は扱いません。")
                    .FontSize(8.8f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
