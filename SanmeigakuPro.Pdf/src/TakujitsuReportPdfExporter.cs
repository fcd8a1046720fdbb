/*
 * Builds a PDF with three sections (cover, candidate table, closing notes) listing the favourable
 * days found by scanning a person's chart over a period. It returns the file path, size, page
 * count and number of recommended days. Export validates the request, registers the bundled font
 * and builds one shared PdfReportContext. It runs the scan once and passes the same candidate
 * lists to every page builder, so the cover count and the table always agree. The page builders
 * only add pages to the QuestPDF container, and nothing is rendered until GeneratePdf runs.
 */
using System.Globalization;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 目的別「択日レポート」PDF。択日スキャンの候補日（◎○）を日付・干支・判定・根拠の見出し付きで
/// 一覧化する。判定は守護神の気・命式の位相・天中殺の事実だけで算出されており、目的キーワードは
/// 見出し・前書きに反映するだけで基準は変えない（択日カレンダー／指定日診断と同一基準）。
/// </summary>
public sealed class TakujitsuReportPdfExporter : ITakujitsuReportPdfExporter
{
    /// <summary>
    /// Family name that the bundled font files are registered under and passed into the context, so
    /// every page's text resolves to these Mincho faces.
    /// </summary>
    private const string FontName = "SanmeiMincho";

    /// <summary>
    /// Looked up under resources/fonts beside the executable; the three weights back the regular,
    /// SemiBold and Bold text used in the pages.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>
    /// Throws ArgumentException before touching the disk when the customer name or output directory
    /// is blank; otherwise writes the file and builds the result from the file actually written.
    /// </summary>
    public TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists, so repeated exports into
        // one folder need no check.
        Directory.CreateDirectory(request.OutputDirectory);
        // Must run before the document is generated, because the context points every text style
        // at FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null profile falls back to the default branding, whose Disclaimer is printed on the
        // closing page.
        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var theme = SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId);
        var ctx = new PdfReportContext(profile, request.IsTrial, FontName, theme, "体験版　SAMPLE", "【体験版・SAMPLE】 ");

        var candidates = TakujitsuScanner.Scan(request.PersonChart, request.FromDate, request.Days);
        // The period length on the cover comes from the number of scan results, not from
        // request.Days, so the stated range matches what was scanned; e.g. 30 results starting on
        // the 1st give an end date of the 30th.
        var clampedDays = candidates.Count;
        var toDate = request.FromDate.AddDays(clampedDays - 1);
        // Only ◎ and ○ days are listed and counted as recommended; other marks such as △ still
        // appear in the breakdown line on the list page.
        var recommended = candidates.Where(static c => c.Mark is "◎" or "○").ToList();

        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, clampedDays, toDate, recommended.Count);
            AddCandidateListPages(container, ctx, candidates, recommended);
            AddClosingPage(container, ctx, request);
        });

        // The timestamp to the second keeps repeated exports for the same customer and purpose
        // apart; the whole name is sanitised because the customer name and purpose are free text.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_択日レポート_{request.Purpose}.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(outputPath);

        // The page count is read back from the written file because the candidate table can break
        // across any number of pages.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileInfo = new FileInfo(outputPath);
        return new TakujitsuReportPdfResult(outputPath, fileInfo.Length, pageCount, recommended.Count, DateTimeOffset.Now,
            $"目的別択日レポート（{request.Purpose}）を作成しました。候補日 {recommended.Count} 件。");
    }

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, TakujitsuReportPdfRequest request, int days, DateOnly toDate, int recommendedCount)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "目的別　択日レポート", $"{request.Purpose}にむけた日取りの参考資料");
                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", $"{request.CustomerName} 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "目的", request.Purpose);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "対象期間", $"{request.FromDate:yyyy年M月d日} 〜 {toDate:yyyy年M月d日}（{days}日間）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "候補日（◎○）", $"{recommendedCount} 件");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("吉凶の判定基準は目的によって変えていません。ご本人の日干支・命式との位相（干合・支合・三合・支冲・刑・害・破）・天中殺・守護神の気の巡りから、他の日取り診断（択日カレンダー・指定日診断）と同じ基準で算出しています。目的は本書の見出し・前書きにのみ反映しています。")
                    .FontSize(9.8f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>候補日一覧。1 行（日付・干支・判定・見出し＋根拠）を 1 つの table に並べ、
    /// 行はそのまま改ページして続ける（表ヘッダは QuestPDF 側で繰り返される）。</summary>
    private static void AddCandidateListPages(IDocumentContainer container, PdfReportContext ctx,
        IReadOnlyList<TakujitsuCandidate> candidates, IReadOnlyList<TakujitsuCandidate> recommended)
    {
        var p = ctx.Palette;
        var jaJp = CultureInfo.GetCultureInfo("ja-JP");
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "候補日一覧（◎○の日）", "日付・干支・判定と、その根拠");
                // Count runs over all candidates, so this breakdown covers the whole period while
                // the table below holds only ◎ and ○ rows.
                column.Item().PaddingTop(8)
                    .Text($"対象期間の内訳　◎ {Count("◎")}日／○ {Count("○")}日／△ {Count("△")}日")
                    .FontSize(9.5f).FontColor(p.SubInk);

                // With no recommended days the page shows a notice instead of an empty table; the
                // return only leaves the column lambda, so the footer is still added.
                if (recommended.Count == 0)
                {
                    column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                        .Text("この期間には◎○の候補日が見つかりませんでした。開始日や期間を変えてお試しください。")
                        .FontSize(10).LineHeight(1.6f);
                    return;
                }

                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(92);
                        columns.ConstantColumn(46);
                        columns.ConstantColumn(30);
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "日付", "干支", "判定", "根拠（見出しと理由）" })
                        {
                            header.Cell().Background(p.Navy).Padding(4)
                                .Text(label).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var index = 0; index < recommended.Count; index++)
                    {
                        var candidate = recommended[index];
                        // Odd indices (second, fourth, …) get the washi tint and even ones stay
                        // white, which gives alternating stripes.
                        var rowBg = index % 2 == 1 ? p.Washi : "#FFFFFF";
                        // Any mark other than ◎ gets the ○ colour, which is enough because only
                        // these two marks reach this list.
                        var markColor = candidate.Mark == "◎" ? "#1F9D57" : "#2F77C7";
                        table.Cell().Background(rowBg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f)
                            .Text(candidate.Date.ToString("yyyy/M/d(ddd)", jaJp)).FontSize(8.6f);
                        table.Cell().Background(rowBg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f)
                            .Text(candidate.Kanji).FontSize(8.8f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(rowBg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f)
                            .Text(candidate.Mark).FontSize(10).Bold().FontColor(markColor);
                        table.Cell().Background(rowBg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3.5f)
                            .Text(candidate.Headline + "／" + string.Join("／", candidate.Reasons)).FontSize(8.3f);
                    }
                });
                column.Item().PaddingTop(8).Text("※ ◎=支合・三合など縁の強い日／○=守護神の気が巡る日など。判定・根拠は命式との位相・天中殺・守護神の気によるもので、目的による基準の変更はありません。")
                    .FontSize(8.6f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });

        // A local function, so the breakdown text can count marks over the full candidate list
        // captured from the enclosing method.
        int Count(string mark) => candidates.Count(c => c.Mark == mark);
    }

    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, TakujitsuReportPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle is null, so the closing page heading shows the title alone.
                PdfReportComponents.AddHeading(column, ctx, "ご利用にあたって", null);
                column.Item().PaddingTop(12)
                    .Text($"本レポートは、{request.Purpose}にあたっての日取りをお考えいただく際の参考情報です。算命学の枠内（暦注・九星方位は含みません）での目安であり、結果を保証するものではありません。実際の日取りは、ご自身のご都合や関係者との調整を優先してお決めください。")
                    .FontSize(10.5f).LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer comes first, then a fixed no-reproduction line on a new
                // line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
