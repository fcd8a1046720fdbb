/*
 * Builds the change report PDF for one customer: the turning points since the last reading (when
 * there was one) and the ones coming in the next months. It checks the name and output folder,
 * registers the font and builds a PdfReportContext like the other exporters, then lays out one
 * flowing page: heading, the "since" section, the upcoming section and the disclaimer. Each section
 * is an event table (date, category, title, detail) or a fallback sentence. After GeneratePdf
 * writes the file, the page count and size are read back from disk to fill the result.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Services;
using FortuneKit.Pdf;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 差分レポート「前回鑑定からの変わり目と今後の予定」。
///
/// <para>
/// 構成：見出し → 前回鑑定から今日までの変わり目（<see cref="DiffReportPdfRequest.SinceLastEvents"/>。
/// 前回鑑定が無ければ案内文）→ 今後6か月の予定（<see cref="DiffReportPdfRequest.UpcomingEvents"/>）→ 注記。
/// </para>
/// </summary>
public sealed class DiffReportPdfExporter : IDiffReportPdfExporter
{
    private const string FontName = "SanmeiMincho";
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };

    public DiffReportPdfResult Export(DiffReportPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var theme = SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId);
        var ctx = new PdfReportContext(profile, request.IsTrial, FontName, theme, "体験版　SAMPLE", "【体験版・SAMPLE】 ");
        var p = ctx.Palette;

        var document = Document.Create(container =>
        {
            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);

                page.Content().Column(column =>
                {
                    var span = request.HasPriorReading
                        ? $"{request.FromDate:yyyy年M月d日}〜{request.ToDate:yyyy年M月d日}"
                        : $"{request.ToDate:yyyy年M月d日}時点";
                    PdfReportComponents.AddHeading(column, ctx, "差分レポート", $"{request.CustomerName} 様　{span}");

                    column.Item().PaddingTop(14).Element(e => FollowUpLetterPdfExporter.SectionTitle(e, ctx, "前回鑑定から今日までの変わり目"));
                    if (!request.HasPriorReading)
                    {
                        column.Item().PaddingTop(6).Text("鑑定履歴が見つからないため、今日を基準にした今後の変わり目の予定のみをご案内します。")
                            .FontSize(10f).LineHeight(1.55f).FontColor(p.SubInk);
                    }
                    else
                    {
                        column.Item().PaddingTop(6).Element(e => EventTable(e, ctx, request.SinceLastEvents,
                            "前回の鑑定から今日までに、大きな運気の変わり目はありませんでした。"));
                    }

                    column.Item().PaddingTop(16).Element(e => FollowUpLetterPdfExporter.SectionTitle(e, ctx, "今後6か月の予定"));
                    column.Item().PaddingTop(6).Element(e => EventTable(e, ctx, request.UpcomingEvents,
                        "今のところ、今後6か月以内に大きな運気の変わり目は見つかりませんでした。落ち着いてお過ごしいただける時期です。"));

                    column.Item().PaddingTop(8).Text("※ 変わり目の時期をお知らせするもので、吉凶を断定するものではありません。詳しくは改めての鑑定でご案内いたします。")
                        .FontSize(8.4f).FontColor(p.SubInk);
                    column.Item().PaddingTop(10).Text(profile.Disclaimer).FontSize(8.2f).LineHeight(1.45f).FontColor(p.SubInk);
                });

                PdfReportComponents.AddFooter(page, ctx);
            });
        });

        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_差分レポート.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(outputPath);

        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;
        return new DiffReportPdfResult(outputPath, fileSize, pageCount, DateTimeOffset.Now,
            $"差分レポートを作成しました（{request.CustomerName} 様・変わり目 {request.SinceLastEvents.Count} 件／今後の予定 {request.UpcomingEvents.Count} 件・{pageCount}頁）。");
    }

    /// <summary>
    /// The events as a zebra table whose header repeats on every page, or the fallback sentence
    /// when there are none.
    /// </summary>
    private static void EventTable(IContainer container, PdfReportContext ctx, IReadOnlyList<ChangeEvent> events, string emptyText)
    {
        var p = ctx.Palette;
        if (events.Count == 0)
        {
            container.Text(emptyText).FontSize(10f).LineHeight(1.55f).FontColor(p.SubInk);
            return;
        }

        container.Table(table =>
        {
            table.ColumnsDefinition(c =>
            {
                c.ConstantColumn(70);
                c.ConstantColumn(64);
                c.ConstantColumn(150);
                c.RelativeColumn();
            });
            table.Header(header =>
            {
                foreach (var title in new[] { "時期", "区分", "変わり目", "内容" })
                {
                    header.Cell().Background(p.Navy).Padding(4).Text(title).FontSize(8.8f).FontColor(Colors.White).SemiBold();
                }
            });
            for (var i = 0; i < events.Count; i++)
            {
                var ev = events[i];
                var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Date.ToString("yyyy/M/d")).FontSize(9f);
                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Category).FontSize(9f).SemiBold().FontColor(p.Navy);
                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Title).FontSize(9f);
                table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(ev.Detail).FontSize(8.6f).LineHeight(1.4f).FontColor(p.SubInk);
            }
        });
    }
}
