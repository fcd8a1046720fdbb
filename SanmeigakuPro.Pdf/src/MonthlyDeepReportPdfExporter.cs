/*
 * Turns a client's chart and monthly fortunes into a PDF report for one year. It first checks the
 * request and registers the bundled fonts. It then maps calendar months 1 to 12 to fortune rows
 * and works out each month's analysis once, before any layout is done. Every page reads the same
 * two twelve-slot lists (rows and details), indexed by month minus one, so the cover count, the
 * overview table and the month pages agree. The document is built in a fixed order: cover, year
 * overview, twelve month pages, closing page. After the file is written, its page count and size
 * are read back from disk and returned with a summary message.
 */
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
/// 月運深掘りレポート PDF。
/// 表紙 → 年間概観（12 か月一覧）→ 月ごとの頁（従星の深読み＋命式との位相判定＋律音納音） → 締め。
///
/// 月運の位相判定は、成立した技法を優先度順に並べ、上位 2 つまでを連記する。
/// </summary>
public sealed class MonthlyDeepReportPdfExporter : IMonthlyDeepReportPdfExporter
{
    /// <summary>
    /// Font files are loaded from resources/fonts under the application base directory and
    /// registered under FontName before any page is composed.
    /// </summary>
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];

    // 優先度未定義の技法は末尾へ。
    private static readonly Dictionary<string, int> IsouPriority = new(StringComparer.Ordinal)
    {
        ["天剋地冲"] = 0,
        ["三合会局"] = 1,
        ["支冲"] = 2
    };

    /// <summary>
    /// Holds one month's analysis, computed once and shared by the cover, the overview and the
    /// month page. IsouTechniques has at most two names, already in priority order. JuseiDeep is
    /// null when the premium library is off or has no entry.
    /// </summary>
    private sealed record MonthDetail(IReadOnlyList<string> IsouTechniques, IReadOnlyList<NayinRichinHit> NayinRichinHits, PremiumLibraryEntry? JuseiDeep);

    /// <summary>
    /// The family name is used both for font registration and for the report context, so the two
    /// must stay the same.
    /// </summary>
    private const string FontName = "SanmeiMincho";

    /// <summary>
    /// All three checks throw before any directory or file is touched. An empty fortune list is
    /// rejected, but a partial list is accepted: months with no matching row become null entries
    /// and get placeholder content.
    /// </summary>
    public MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.MonthlyFortunes.Count == 0)
        {
            throw new ArgumentException("Monthly fortunes are required.", nameof(request));
        }

        // This is needed before GeneratePdf writes into the directory. It does nothing if the
        // directory already exists.
        Directory.CreateDirectory(request.OutputDirectory);
        FortuneKit.Pdf.PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var ctx = new FortuneKit.Pdf.PdfReportContext(profile, request.IsTrial, FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId), "体験版\u3000SAMPLE", "【体験版・SAMPLE】 ");

        // The result always has exactly twelve entries, and slot m-1 holds calendar month m of
        // request.Year. RowForCalendarMonth can return null for a month, and later code expects
        // that.
        var monthRows = Enumerable.Range(1, 12)
            .Select(m => MonthlyFortuneCalendar.RowForCalendarMonth(request.MonthlyFortunes, request.Year, m))
            .ToList();

        var chart = request.PersonChart;
        // A null row maps to a null detail, so both lists keep the same twelve-slot alignment that
        // the page builders index into.
        var monthDetails = monthRows.Select(row => row is null ? null : BuildMonthDetail(chart, row)).ToList();

        // The loop always emits twelve month pages, even for months with no data, because
        // AddMonthPage draws a placeholder for a null row.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, monthDetails);
            AddYearOverviewPage(container, ctx, request, monthRows, monthDetails);
            for (var m = 1; m <= 12; m++)
            {
                AddMonthPage(container, ctx, request, m, monthRows[m - 1], monthDetails[m - 1]);
            }
            AddClosingPage(container, ctx, request);
        });

        // The whole name, including the free-text customer name, goes through MakeSafeFileName.
        // The local timestamp, to the second, keeps repeated exports for the same client and year
        // from sharing a name.
        var fileName = FortuneKit.Pdf.PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_月運深掘りレポート_{request.Year}年.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);
        // The count is read from the written file rather than taken from the number of page calls,
        // because long content on one page call can flow onto further pages.
        var pageCount = PdfPageCounter.Count(filePath);
        var fileSizeBytes = new FileInfo(filePath).Length;
        // This counts months flagged IsTenchusatsu, which is what the message reports next to the
        // VoidLabel. The cover's count is different: it counts months that have techniques.
        var tenchusatsuMonths = monthRows.Count(r => r?.IsTenchusatsu == true);
        return new MonthlyDeepReportPdfResult(filePath, fileSizeBytes, pageCount, DateTimeOffset.Now, $"{request.Year}年の月運深掘りレポートを作成しました（{chart.Profile.VoidLabel}の月 {tenchusatsuMonths} か月）。");
    }

    /// <summary>
    /// Compares the month's pillar with the natal year, month and day pillars, using the "月運" label
    /// for both the combination and the nayin/richin analysis. The resolver combines both hit lists
    /// into technique names. A stable sort by priority, then by original index, keeps resolver
    /// order for ties. Example: resolved [X, 支冲, 三合会局] becomes 三合会局 (1), 支冲 (2), X (MaxValue), and
    /// Take(2) keeps 三合会局 and 支冲.
    /// </summary>
    private static MonthDetail BuildMonthDetail(ChartResult chart, MonthlyFortuneRow month)
    {
        var isouHits = IsouAnalyzer.AnalyzeAgainstFull(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "月運", month.Pillar);
        var nayinHits = NayinRichinAnalyzer.AnalyzeAgainst(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "月運", month.Pillar);
        var isouTop = IsouComboLibrary.ResolveNatalTechniques(isouHits, nayinHits)
            .Select((t, i) => (Name: t, Index: i))
            .OrderBy(x => IsouPriority.TryGetValue(x.Name, out var p) ? p : int.MaxValue)
            .ThenBy(x => x.Index)
            .Select(x => x.Name)
            .Take(2)
            .ToList();
        // The deep star reading is looked up only when the premium library is enabled. It reuses
        // the annual-star entries, keyed by the month's star name.
        var juseiDeep = PremiumReadingLibrary.Enabled ? FortuneFlowLibrary.FindAnnualJusei(month.Jusei) : null;
        // NayinRichinHits keeps every hit, not just two, and the month page lists them all.
        return new MonthDetail(isouTop, nayinHits, juseiDeep);
    }

    private static void AddCoverPage(IDocumentContainer container, FortuneKit.Pdf.PdfReportContext ctx, MonthlyDeepReportPdfRequest request, IReadOnlyList<MonthDetail> monthDetails)
    {
        var p = ctx.Palette;
        // A null detail counts as having no technique, because d?.IsouTechniques.Count is null and
        // null > 0 is false. Only months with at least one resolved technique are counted.
        var isouMonths = monthDetails.Count(d => d?.IsouTechniques.Count > 0);
        container.Page(page =>
        {
            FortuneKit.Pdf.PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                FortuneKit.Pdf.PdfReportComponents.AddHeading(column, ctx, "月運深掘りレポート", $"{request.Year}年\u3000{ctx.Profile.Brand}");

                column.Item().PaddingTop(24).AlignCenter().Text($"{request.Year}").FontSize(44).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(4).AlignCenter().Text("年の月運を1か月ずつ深掘り").FontSize(12).FontColor(p.SubInk);

                column.Item().PaddingTop(34).AlignCenter().Text(request.CustomerName + "\u3000様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(24).AlignCenter().Width(220).LineHorizontal(0.8f).LineColor(p.Gold);

                column.Item().PaddingTop(18).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(160);
                        columns.RelativeColumn();
                    });
                    FortuneKit.Pdf.PdfReportComponents.AddKeyValueRow(table, ctx, "対象", $"{request.Year}年1月〜12月（暦月・節入り基準で月運を割り当て）");
                    FortuneKit.Pdf.PdfReportComponents.AddKeyValueRow(table, ctx, "収録内容", "月運の干支・従星（エネルギー点）・月運天中殺・命式との位相判定・律音納音・解説文庫の深読み");
                    FortuneKit.Pdf.PdfReportComponents.AddKeyValueRow(table, ctx, "位相が成立する月", $"{isouMonths} か月／12か月");
                    // The creation date comes from the local clock at layout time, separately from
                    // the timestamp in the file name.
                    FortuneKit.Pdf.PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("本レポートは、月運（節入り基準）の干支と命式との関係を、年運と同じ判定基準で1か月ごとに整理したものです。吉凶を断定するものではなく、月ごとの過ごし方の目安としてご活用ください。")
                    .FontSize(9.6f).LineHeight(1.65f);
            });
            FortuneKit.Pdf.PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddYearOverviewPage(IDocumentContainer container, FortuneKit.Pdf.PdfReportContext ctx, MonthlyDeepReportPdfRequest request, IReadOnlyList<MonthlyFortuneRow> monthRows, IReadOnlyList<MonthDetail> monthDetails)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            FortuneKit.Pdf.PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                FortuneKit.Pdf.PdfReportComponents.AddHeading(column, ctx, "年間概観", $"{request.Year}年の12か月一覧（節入り基準）");
                column.Item().PaddingTop(10).Table(table =>
                {
                    // There are six columns, and every body row below must add exactly six cells
                    // in this order.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(46);   // 月
                        columns.ConstantColumn(60);   // 節気
                        columns.ConstantColumn(60);   // 干支
                        columns.ConstantColumn(80);   // 従星
                        columns.ConstantColumn(50);   // 天中殺
                        columns.RelativeColumn();     // 命式との位相
                    });
                    table.Header(header =>
                    {
                        // The void column's heading comes from the chart profile's VoidLabel, so
                        // it matches the wording on the month pages and in the footnote.
                        foreach (var heading in new[] { "月", "節気", "干支", "従星", request.PersonChart.Profile.VoidLabel, "命式との位相" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(heading).FontColor(Colors.White).FontSize(8.8f).SemiBold();
                        }
                    });

                    for (var m = 1; m <= 12; m++)
                    {
                        var row = monthRows[m - 1];
                        var detail = monthDetails[m - 1];
                        // A void month always gets the fixed pink shade. Otherwise even months get
                        // Washi and odd months white. Example: month 4 shows pink if it is void
                        // and Washi if not, and month 5 shows white if it is not void.
                        var background = row?.IsTenchusatsu == true ? "#F2DEE0" : (m % 2 == 0 ? p.Washi : "#FFFFFF");
                        // Cells fill left to right. Skipping one cell, even for a missing month,
                        // would shift every later cell into the wrong column, so missing data is
                        // written as a dash instead.
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text($"{m}月").FontSize(9);
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row?.TermLabel ?? "—").FontSize(8.6f);
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row?.Pillar.Kanji ?? "—").FontSize(9.4f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row == null ? "—" : $"{row.Jusei}（{row.JuseiEnergy}点）").FontSize(8.4f);
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(row?.IsTenchusatsu == true ? "●" : "").FontSize(9).FontColor(p.Enji);
                        // The pattern check covers both a null detail and an empty list. At most
                        // two names are joined with "・", matching the footnote's "top two"
                        // wording.
                        table.Cell().Background(background).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(detail?.IsouTechniques is { Count: > 0 } ? string.Join("・", detail.IsouTechniques) : "—").FontSize(8.4f);
                    }
                });
                // The footnote explains the ● marker using the chart's VoidLabel and tenchusatsu
                // group name, and states the two-technique limit applied in BuildMonthDetail.
                column.Item().PaddingTop(10).Text($"● は{request.PersonChart.Profile.VoidLabel}（{request.PersonChart.Tenchusatsu.GroupName}）に該当する月です。「命式との位相」は成立している技法のうち優先度上位2つまでを表示しています。")
                    .FontSize(8.6f).FontColor(p.SubInk);
            });
            FortuneKit.Pdf.PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddMonthPage(IDocumentContainer container, FortuneKit.Pdf.PdfReportContext ctx, MonthlyDeepReportPdfRequest request, int monthIndex, MonthlyFortuneRow? month, MonthDetail? detail)
    {
        var p = ctx.Palette;
        var chart = request.PersonChart;
        container.Page(page =>
        {
            FortuneKit.Pdf.PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // With no row there is no term label or pillar, so the subtitle falls back to a
                // fixed "no data" text.
                FortuneKit.Pdf.PdfReportComponents.AddHeading(column, ctx, $"{request.Year}年 {monthIndex}月の深掘り", month is null ? "月運データなし" : month.TermLabel + "\u3000" + month.Pillar.Kanji);

                if (month is null)
                {
                    column.Item().PaddingTop(14).Text("この月の月運データを取得できませんでした。").FontSize(10);
                    // This return leaves only the column lambda. The footer below is still added,
                    // so placeholder pages keep their footer.
                    return;
                }

                column.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("この月の従星").FontSize(9.5f).FontColor(p.SubInk);
                        left.Item().PaddingTop(2).Text($"{month.Jusei}（{month.JuseiEnergy}点）").FontSize(15).Bold().FontColor(p.Navy);
                    });
                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text(chart.Profile.VoidLabel + "の月か").FontSize(9.5f).FontColor(p.SubInk);
                        right.Item().PaddingTop(2).Text(month.IsTenchusatsu ? "該当あり" : "なし").FontSize(15).Bold().FontColor(month.IsTenchusatsu ? p.Enji : p.Navy);
                    });
                });
                // The note and the group advice appear only for void months. The advice text comes
                // from ReadingMaster, keyed by the chart's tenchusatsu group name.
                if (month.IsTenchusatsu)
                {
                    column.Item().PaddingTop(8).Text(month.Note).FontSize(9.4f).FontColor(p.SubInk);
                    column.Item().PaddingTop(4).Text($"{chart.Tenchusatsu.GroupName}のめぐりの月です。{ReadingMaster.TenchusatsuAdvice(chart.Tenchusatsu.GroupName)}。")
                        .FontSize(9.6f).LineHeight(1.6f);
                }

                column.Item().PaddingTop(14).Text("命式との位相判定（月運干支×命式）").FontSize(11).SemiBold().FontColor(p.Navy);
                // A missing detail and an empty technique list both produce the same "no strong
                // combination or clash" sentence.
                if (detail is null || detail.IsouTechniques.Count == 0)
                {
                    column.Item().PaddingTop(4).Text("この月の月運干支と命式の年月日との間に、強い合・冲は成立していません。").FontSize(9.6f);
                }
                else
                {
                    foreach (var technique in detail.IsouTechniques)
                    {
                        // Each technique is looked up under the "後天運" context. If nothing is
                        // found, the box still shows the technique name without body text.
                        var deep = PremiumReadingLibrary.FindIsouCombo(technique, "後天運");
                        column.Item().PaddingTop(8).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10).Column(box =>
                        {
                            box.Item().Text(technique).FontSize(10).SemiBold().FontColor(p.Navy);
                            if (deep != null)
                            {
                                box.Item().PaddingTop(4).Text(deep.Body).FontSize(9).LineHeight(1.6f).FontColor(p.Ink);
                            }
                        });
                    }
                }

                // The property pattern skips the whole section, heading included, when the detail
                // is null or has no hits.
                if (detail?.NayinRichinHits is { Count: > 0 })
                {
                    column.Item().PaddingTop(10).Text("律音・納音").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    foreach (var hit in detail.NayinRichinHits)
                    {
                        column.Item().PaddingTop(3).Text($"・{hit.Kind}（{hit.Members}）：{hit.Note}。").FontSize(9.4f);
                    }
                }

                if (detail?.JuseiDeep != null)
                {
                    column.Item().PaddingTop(10).Text("従星の深読み　" + month.Jusei).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                    // Only the first three sentences of the library body are shown, to keep each
                    // month on a compact page.
                    column.Item().PaddingTop(4).Text(PremiumReadingLibrary.LeadSentences(detail.JuseiDeep.Body, 3)).FontSize(9.4f).LineHeight(1.6f);
                }
            });
            FortuneKit.Pdf.PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddClosingPage(IDocumentContainer container, FortuneKit.Pdf.PdfReportContext ctx, MonthlyDeepReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            FortuneKit.Pdf.PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The heading has no subtitle here; null is passed where other pages pass a
                // subtitle string.
                FortuneKit.Pdf.PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって", null);
                column.Item().PaddingTop(12).Text(
                    $"本レポートは、{request.CustomerName} 様の{request.Year}年の月運（節入り基準）と命式との位相判定を、年運と同じ基準で月単位に展開したものです。" +
                    "占い全般の性質上、将来を保証するものではありません。日々の過ごし方の目安としてご活用ください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer always comes first, followed on a new line by the fixed
                // notice about copying.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            FortuneKit.Pdf.PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
