/*
 * Renders a year-long fortune booklet for one client into a PDF file and reports where it went,
 * how large it is and how many pages it has. Export checks the request, registers the bundled
 * fonts, builds one shared PdfReportContext, and turns the request's monthly fortunes into twelve
 * calendar-month rows. The page builders then run in a fixed order: cover, usage guide, year
 * summary, twelve month pages, closing memo. Every page builder uses the same context for palette,
 * fonts and footer. The month rows are shared between the summary table and the month pages, so
 * both show the same data for a month.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Text;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 年間開運手帳 PDF。表紙・使い方・年間サマリー・月別ページ（従星・過ごし方）・巻末メモを持つ冊子。
/// </summary>
public sealed class KaiunTechoPdfExporter : IKaiunTechoPdfExporter
{
    /// <summary>同梱フォントファイルを登録するファミリー名。</summary>
    private const string FontName = "SanmeiMincho";

    /// <summary>
    /// All three weights are registered under the single FontName family. They are loaded from
    /// resources/fonts under the application base directory.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    /// <summary>
    /// The file is written to disk before the result is built, because the page count and byte size
    /// are read back from the finished file rather than predicted.
    /// </summary>
    public KaiunTechoPdfResult Export(KaiunTechoPdfRequest request)
    {
        // Throws ArgumentException for a blank name or directory, or for an empty fortune list. A
        // non-empty list can still leave some calendar months without a row; those months show
        // dashes instead of failing.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));
        if (request.MonthlyFortunes.Count == 0)
            throw new ArgumentException("Monthly fortunes are required.", nameof(request));

        // This does nothing if the directory already exists. It must run before GeneratePdf, which
        // writes straight into it.
        Directory.CreateDirectory(request.OutputDirectory);
        // Fonts are registered before the context names FontName as its family, so text can
        // resolve the family when the document is generated.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null Profile falls back to the default branding. The trial flag and the two trial
        // label strings are handed to the context together with the resolved design theme.
        var ctx = new PdfReportContext(request.Profile ?? SanmeiBranding.DefaultProfile, request.IsTrial, FontName: FontName, Theme: SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId), "体験版　SAMPLE", "【体験版・SAMPLE】 ");

        // 12 ヶ月ぶんの月運（節入り基準）を正規化して参照配列を作る
        var monthRows = Enumerable.Range(1, 12)
            .Select(m => MonthlyFortuneCalendar.RowForCalendarMonth(request.MonthlyFortunes, request.Year, m))
            .ToList();

        // Each Page call adds pages in call order, so changing the order of these calls reorders
        // the booklet.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request);
            AddUsagePage(container, ctx);
            AddYearSummaryPage(container, ctx, request, monthRows);
            for (var m = 1; m <= 12; m++)
            {
                // SVGs are matched by index, with month m using entry m-1. If the list is shorter
                // than twelve, the later months get null and their pages skip the calendar box;
                // for example, with 3 SVGs, April to December have no calendar.
                var svg = m - 1 < request.MonthCalendarSvgs.Count ? request.MonthCalendarSvgs[m - 1] : null;
                AddMonthPage(container, ctx, request, monthRows[m - 1], m, svg);
            }
            AddClosingPage(container, ctx, request);
        });

        // The whole name, customer name included, goes through MakeSafeFileName. The timestamp to
        // the second keeps repeated exports from sharing a name unless they happen in the same
        // second.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_年間開運手帳_{request.Year}年.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(outputPath);
        // The count comes from the real file, so a page whose content spills onto a second page is
        // counted too.
        var pageCount = PdfPageCounter.Count(outputPath);
        var bytes = new FileInfo(outputPath).Length;
        // This timestamp is taken separately from the one in the file name, so the two can differ
        // slightly.
        return new KaiunTechoPdfResult(outputPath, bytes, pageCount, DateTimeOffset.Now, $"{request.Year}年の年間開運手帳を作成しました。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "年間開運手帳", $"{request.Year}年　{ctx.Profile.Brand}");
                // The year is shown large under the heading, followed by the client name and a
                // gold rule.
                column.Item().PaddingTop(30).AlignCenter().Text($"{request.Year}").FontSize(48).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(6).AlignCenter().Text("年の手帳").FontSize(13).FontColor(p.SubInk);
                column.Item().PaddingTop(40).AlignCenter().Text(request.CustomerName + "　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(30).AlignCenter().Width(220).LineHorizontal(0.8f).LineColor(p.Gold);
                // The creation date is the local current date at render time, not a date taken
                // from the request.
                column.Item().PaddingTop(16).AlignCenter().Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddUsagePage(IDocumentContainer container, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "この手帳の使い方", null);
                column.Item().PaddingTop(14).Text("この手帳は、1年間の運気の流れをおおまかにつかみ、日々のメモに活かしていただくためのものです。各月のページには、その月の日別の干支・目安の吉凶と、月の従星（十二大従星）から見た過ごし方のヒントを記しています。断定的な吉凶ではなく、無理をしすぎないための目安としてご覧ください。").FontSize(10.5f).LineHeight(1.7f);
                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Column(box =>
                {
                    box.Item().Text("表記の見方").FontSize(11).SemiBold().FontColor(p.Navy);
                    // These symbols are not drawn by this class; they explain marks carried by the
                    // calendar images placed on the month pages.
                    box.Item().PaddingTop(6).Text("◎ 最良の目安　○ 良い目安　△ 要注意（現状維持・見直しに向く日）　・ 平常の日").FontSize(9.6f);
                    box.Item().PaddingTop(4).Text("● ご本人の天中殺日（新規の決断・契約は控えめに）").FontSize(9.6f);
                });
                column.Item().PaddingTop(16).Text("各ページ下段には、メモ欄を設けています。予定や気づきを書き込んでご活用ください。").FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddYearSummaryPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request, IReadOnlyList<MonthlyFortuneRow> monthRows)
    {
        var p = ctx.Palette;
        // YearFortune and PersonChart are used without null checks, so the request must supply
        // both.
        var yf = request.YearFortune;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{request.Year}年の年間サマリー", "年運と、月ごとの運気の流れ");
                column.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("年運（年柱）").FontSize(10).FontColor(p.SubInk);
                        left.Item().PaddingTop(2).Text(yf.Pillar.Kanji).FontSize(20).Bold().FontColor(p.Navy);
                        left.Item().PaddingTop(2).Text($"{yf.Shusei}／{yf.Jusei}（{yf.JuseiEnergy}点）").FontSize(10);
                    });
                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text(request.PersonChart.Profile.VoidLabel + "の年か").FontSize(10).FontColor(p.SubInk);
                        // One flag drives both the wording and the colour, with the Enji colour
                        // for a void year and Navy otherwise.
                        right.Item().PaddingTop(2).Text(yf.IsTenchusatsu ? "該当あり" : "なし").FontSize(20).Bold().FontColor(yf.IsTenchusatsu ? p.Enji : p.Navy);
                        if (yf.IsTenchusatsu)
                        {
                            right.Item().PaddingTop(2).Text(yf.Note).FontSize(9.5f).FontColor(p.SubInk);
                            // The double check runs only when the year itself is void. It passes
                            // the year's age and flag together with the chart's luck cycles.
                            if (DoubleTenchusatsuAnalyzer.IsDoubleYear(request.PersonChart.LuckCycles, yf.Age, yf.IsTenchusatsu))
                                right.Item().PaddingTop(2).Text("大運の天中殺とも重なる年（二重天中殺）。特に整える・準備にあてる期間の目安です。").FontSize(8.6f).FontColor(p.Enji);
                        }
                    });
                });
                // 年運の主星・従星の解説から冒頭の文を抜き出した深読み
                if (PremiumReadingLibrary.Enabled)
                {
                    // Each lead is the first two sentences of the matching library text for the
                    // annual main or sub star. Missing entries are skipped, and the whole box is
                    // left out when neither is found.
                    var leadTexts = new List<string>();
                    var annualShuseiLead = FortuneFlowLibrary.FindAnnualShusei(yf.Shusei);
                    if (annualShuseiLead is not null) leadTexts.Add(PremiumReadingLibrary.LeadSentences(annualShuseiLead.Body, 2));
                    var annualJuseiLead = FortuneFlowLibrary.FindAnnualJusei(yf.Jusei);
                    if (annualJuseiLead is not null) leadTexts.Add(PremiumReadingLibrary.LeadSentences(annualJuseiLead.Body, 2));
                    if (leadTexts.Count > 0)
                    {
                        column.Item().PaddingTop(12).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10).Column(box =>
                        {
                            box.Item().Text($"{request.Year}年の深読み（{yf.Shusei}・{yf.Jusei}）").FontSize(10).SemiBold().FontColor(p.Navy);
                            box.Item().PaddingTop(4).Text(string.Join("\n", leadTexts)).FontSize(9).LineHeight(1.6f).FontColor(p.Ink);
                        });
                    }
                }
                column.Item().PaddingTop(18).Text("月運一覧（節入り基準）").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // The first four columns are fixed at 60, 70, 70 and 90 points, and the
                        // last column takes the remaining width.
                        columns.ConstantColumn(60);
                        columns.ConstantColumn(70);
                        columns.ConstantColumn(70);
                        columns.ConstantColumn(90);
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        // The last header reuses the profile's VoidLabel, so it matches the
                        // wording in the summary above.
                        foreach (var h in new[] { "月", "節気", "干支", "従星", request.PersonChart.Profile.VoidLabel })
                            header.Cell().Background(p.Navy).Padding(5).Text(h).SemiBold().FontSize(9).FontColor(Colors.White);
                    });
                    for (var m = 1; m <= 12; m++)
                    {
                        var r = monthRows[m - 1];
                        // A void month's pink overrides the stripe. Otherwise even months use
                        // Washi and odd months white; for example, April with no void is Washi,
                        // and May marked void is pink.
                        var bg = r?.IsTenchusatsu == true ? "#F2DEE0" : (m % 2 == 0 ? p.Washi : "#FFFFFF");
                        // QuestPDF fills cells left to right, so each month must add exactly five
                        // cells in column order, or later rows shift.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{m}月").FontSize(9.4f);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(r?.TermLabel ?? "—").FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(r?.Pillar.Kanji ?? "—").FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        // When a calendar month has no row, every text cell shows a dash and the
                        // void cell stays empty.
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(r is null ? "—" : $"{r.Jusei}（{r.JuseiEnergy}点）").FontSize(9);
                        table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(r?.IsTenchusatsu == true ? "●" : "").FontSize(9).FontColor(p.Enji);
                    }
                });
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// A null month still gets a page. The heading then says there is no data, the star shows a
    /// dash, the void check reads "なし", and the hint section is omitted.
    /// </summary>
    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request, MonthlyFortuneRow? month, int monthIndex, string? calendarSvg)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"{monthIndex}月", month is null ? "月運データなし" : $"{month.TermLabel}　{month.Pillar.Kanji}");
                if (calendarSvg is not null)
                {
                    // The caller's SVG markup is drawn as-is inside a framed Washi box.
                    column.Item().PaddingTop(8).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Svg(calendarSvg);
                }
                column.Item().PaddingTop(12).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("この月の従星").FontSize(9.5f).FontColor(p.SubInk);
                        left.Item().PaddingTop(2).Text(month is null ? "—" : $"{month.Jusei}（{month.JuseiEnergy}点）").FontSize(13).Bold().FontColor(p.Navy);
                    });
                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text(request.PersonChart.Profile.VoidLabel + "の月か").FontSize(9.5f).FontColor(p.SubInk);
                        right.Item().PaddingTop(2).Text(month?.IsTenchusatsu == true ? "該当あり" : "なし").FontSize(13).Bold().FontColor(month?.IsTenchusatsu == true ? p.Enji : p.Navy);
                    });
                });
                if (month is not null)
                {
                    column.Item().PaddingTop(10).Text("この月の過ごし方のヒント").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(4).Text(BuildMonthlyNote(request.PersonChart, month)).FontSize(9.6f).LineHeight(1.6f);
                }
                column.Item().PaddingTop(14).Text("メモ").FontSize(10).SemiBold().FontColor(p.Navy);
                // The memo area is an empty bordered box with a fixed height of 90, left for
                // handwriting.
                column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(90).Padding(6).Text(string.Empty).FontSize(9);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// The note is the sub star's catalog meaning. For a void month it adds advice keyed by the
    /// chart's own void group name, not by anything in the month row.
    /// </summary>
    private static string BuildMonthlyNote(ChartResult chart, MonthlyFortuneRow month)
    {
        var core = $"{month.Jusei}が巡る月。{JuseiCatalog.Meaning(month.Jusei)}という傾向が目安になります。";
        if (month.IsTenchusatsu)
            core += $"この月は{chart.Tenchusatsu.GroupName}のめぐりでもあります。{ReadingMaster.TenchusatsuAdvice(chart.Tenchusatsu.GroupName)}。";
        return core;
    }

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, KaiunTechoPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "巻末メモ", null);
                // A fixed 420-high empty box is reserved for handwritten notes ahead of the
                // disclaimer.
                column.Item().PaddingTop(10).Height(420).Border(1).BorderColor(p.Line).Padding(10).Text(string.Empty).FontSize(10);
                column.Item().PaddingTop(16).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer is followed by one fixed line on copying and
                // reprinting.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
