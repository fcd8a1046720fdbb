/*
 * Produces a themed report as a PDF and saves it. Export validates the request, registers the
 * bundled fonts and sets up a shared report context. It then computes one annual fortune and one
 * theme score per requested year, plus a separate pair for the current calendar year. Both page
 * builders look up scores by year in the same dictionary. Layout and save failures come back as a
 * result with an empty path and zero counts; only missing input throws. Levels 1 and 2 mark
 * strengthening years, level 3 marks years to adjust, and every other level counts as normal.
 */
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using FortuneKit.Pdf;

namespace SanmeigakuPro.Pdf;

public sealed class ThemeDetailPdfExporter : IThemeDetailPdfExporter
{
    /// <summary>
    /// Supplies the annual fortune for each year, asked for one year at a time.
    /// </summary>
    private readonly ISanmeigakuCalculationEngine _engine;

    public ThemeDetailPdfExporter(ISanmeigakuCalculationEngine engine)
    {
        _engine = engine;
    }

    public ThemeDetailPdfResult Export(ThemeDetailPdfRequest request)
    {
        // The name and directory are checked before anything touches the file system; the check on
        // Years comes later, at the data step.
        if (string.IsNullOrWhiteSpace(request.CustomerName)) throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory)) throw new ArgumentException("Output directory is required.", nameof(request));
        // Creates the directory if it is missing and does nothing if it already exists.
        Directory.CreateDirectory(request.OutputDirectory);

        // The font files are looked up under resources/fonts next to the running application.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null Profile falls back to the default branding. The trial flag, placeholder and
        // eyebrow prefix are passed to the shared components for trial output.
        var ctx = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialWatermarkText: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        var chart = request.PersonChart;
        var theme = request.Theme;
        if (request.Years is null || request.Years.Count <= 0) throw new ArgumentException("Years must contain at least one year.", nameof(request));
        // Sorting guarantees that annuals[0] and annuals[^1] are the first and last years in
        // headings and the status message, and that the table rows run in year order.
        var years = request.Years.OrderBy(y => y).ToList();
        var yearStep = DetectUniformStep(years);
        // Asks the engine for a range of length 1 starting at each year and keeps that single
        // entry.
        var annuals = years.Select(y => _engine.BuildAnnualFortuneRange(chart, y, 1).First()).ToList();
        // ToDictionary throws if two scores share a year, so duplicate requested years end the
        // export here, outside the try blocks.
        var scores = ThemeScoreCalculator.Compute(chart, annuals, new[] { theme }).ToDictionary(s => s.Year, s => s);
        var profile = ThemeScoreCalculator.BuildProfile(chart, theme);

        // The current year is computed separately from the requested range. This lets the cover
        // always describe this year, even when it lies outside the range.
        var nowYear = DateTime.Now.Year;
        var currentAnnual = _engine.BuildAnnualFortuneRange(chart, nowYear, 1).First();
        var currentScore = ThemeScoreCalculator.Compute(chart, new[] { currentAnnual }, new[] { theme }).First();

        byte[] pdfBytes;
        try
        {
            // The cover is added before the detail page, which fixes the page order.
            pdfBytes = Document.Create(container =>
            {
                AddCoverPage(container, ctx, request, annuals, scores, currentAnnual, currentScore, yearStep);
                AddDetailPage(container, ctx, request, annuals, scores, profile, yearStep);
            }).GeneratePdf();
        }
        catch (Exception ex)
        {
            // Layout errors are reported rather than thrown. The message points to the number of
            // years, since the detail table must fit on one page.
            return new ThemeDetailPdfResult(
                OutputPath: "",
                BytesWritten: 0,
                PageCount: 0,
                CreatedAt: DateTimeOffset.Now,
                Message: $"{ThemeScoreCalculator.DisplayName(theme)}PDFの作成に失敗しました（対象期間が{annuals.Count}点あり、表がページに収まらない可能性があります。年数を減らして再度お試しください）。詳細: {ex.Message}");
        }

        // The timestamp goes down to the second, so two exports of the same customer and theme get
        // different names unless they fall within the same second.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_{ThemeScoreCalculator.DisplayName(theme)}.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        try
        {
            File.WriteAllBytes(path, pdfBytes);
        }
        catch (Exception ex)
        {
            // Removes any partly written file so that no broken PDF is left under the target name.
            TryDeletePartialFile(path);
            return new ThemeDetailPdfResult("", 0, 0, DateTimeOffset.Now, $"{ThemeScoreCalculator.DisplayName(theme)}PDFの保存に失敗しました。詳細: {ex.Message}");
        }
        // The page count and size are read back from the saved file, not taken from the in-memory
        // bytes.
        var pageCount = PdfPageCounter.Count(path);
        var sizeInBytes = new FileInfo(path).Length;
        return new ThemeDetailPdfResult(
            OutputPath: path,
            BytesWritten: sizeInBytes,
            PageCount: pageCount,
            CreatedAt: DateTimeOffset.Now,
            Message: $"{ThemeScoreCalculator.DisplayName(theme)}（{annuals[0].Year}〜{annuals[^1].Year}年）を作成しました。");
    }

    /// <summary>
    /// Builds the summary page. It shows this year's level, the first upcoming strengthening year,
    /// the first upcoming year to adjust, the reason text for this year and a disclaimer.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, ThemeDetailPdfRequest request, IReadOnlyList<AnnualFortune> annuals, IReadOnlyDictionary<int, ThemeYearScore> scores, AnnualFortune currentAnnual, ThemeYearScore currentScore, int? yearStep)
    {
        var p = ctx.Palette;
        var themeLabel = ThemeScoreCalculator.DisplayName(request.Theme);
        var thisYear = DateTime.Now.Year;
        // Only years from this year on are considered. For example, with this year 2025 and
        // annuals 2024 (level 2), 2026 (level 1) and 2027 (level 3), nextRising is 2026,
        // nextAdjust is 2027, and 2024 is ignored.
        var nextRising = annuals.Where(a => a.Year >= thisYear && scores[a.Year].Level is ThemeScoreCalculator.LevelRising or ThemeScoreCalculator.LevelStrong).OrderBy(a => a.Year).FirstOrDefault();
        var nextAdjust = annuals.Where(a => a.Year >= thisYear && scores[a.Year].Level == ThemeScoreCalculator.LevelAdjust).OrderBy(a => a.Year).FirstOrDefault();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle always names the full span, with a step note such as "（2年刻み）" when
                // the years are evenly spaced wider than one year.
                PdfReportComponents.AddHeading(column, ctx, $"{themeLabel}", $"{annuals[0].Year}〜{annuals[^1].Year}年{HeadingSuffix(yearStep)}　テーマ別ライフマップ（個別）");

                column.Item().AlignCenter().PaddingTop(16).Text($"{request.CustomerName}　様").FontSize(20).Bold().FontColor(p.Navy);
                column.Item().AlignCenter().PaddingTop(16).Width(220).LineHorizontal(0.8f).LineColor(p.Gold);

                column.Item().PaddingTop(16).Text("要点").FontSize(11).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    // Uses currentAnnual and currentScore, so this row is filled even when this
                    // year is not among the requested years.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "今年の位置", $"{thisYear}年（{currentAnnual.Age}歳）　{LabelFor(currentScore.Level)}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "次に強まる年", nextRising is null ? "この期間にはありません" : $"{nextRising.Year}年（{nextRising.Age}歳）　{LabelFor(scores[nextRising.Year].Level)}");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "整えたい年", nextAdjust is null ? "この期間にはありません" : $"{nextAdjust.Year}年（{nextAdjust.Age}歳）");
                });

                // The notice is shown only when every requested year scores as normal.
                if (ThemeScoreCalculator.IsAllNormal(scores.Values.ToList()))
                {
                    column.Item().PaddingTop(10).Text(ThemeScoreCalculator.NoMovementNoticeText(themeLabel)).FontSize(9.6f).FontColor(p.SubInk);
                }

                column.Item().PaddingTop(14).Text("今年の根拠").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(4).Text(currentScore.ReasonText).FontSize(9.6f).LineHeight(1.6f);

                var extra = ExtraDisclaimerFor(request.Theme);
                // A theme-specific caution, when one exists, is placed on its own line above the
                // general disclaimer.
                var disclaimer = string.IsNullOrEmpty(extra) ? "流れの目安であり、出来事を断定するものではありません。" : $"{extra}\n流れの目安であり、出来事を断定するものではありません。";
                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(disclaimer).FontSize(9.4f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Builds the detail page. It shows a table of every requested year, past ones included, a
    /// summary line of strengthening and adjusting years, the person's profile and the closing
    /// disclaimers.
    /// </summary>
    private static void AddDetailPage(IDocumentContainer container, PdfReportContext ctx, ThemeDetailPdfRequest request, IReadOnlyList<AnnualFortune> annuals, IReadOnlyDictionary<int, ThemeYearScore> scores, ThemeScoreCalculator.ThemeProfile profile, int? yearStep)
    {
        var p = ctx.Palette;
        var thisYear = DateTime.Now.Year;
        var rising = annuals.Where(a => scores[a.Year].Level is ThemeScoreCalculator.LevelRising or ThemeScoreCalculator.LevelStrong).ToList();
        var adjust = annuals.Where(a => scores[a.Year].Level == ThemeScoreCalculator.LevelAdjust).ToList();
        var suffix = HeadingSuffix(yearStep);

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle is passed only for evenly spaced steps wider than one year;
                // otherwise it is null.
                PdfReportComponents.AddHeading(column, ctx, "年別の一覧と、この方の型", suffix.Length > 0 ? $"{annuals[0].Year}〜{annuals[^1].Year}年{suffix}" : null);

                // ShowEntire keeps the whole table on one page. A range too long to fit makes
                // layout fail, and Export catches that failure.
                column.Item().PaddingTop(6).ShowEntire().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(56);
                        columns.ConstantColumn(56);
                        columns.RelativeColumn();
                    });

                    table.Header(header =>
                    {
                        foreach (var label in new[] { "年", "位置", "根拠" })
                        {
                            header.Cell().Background(p.Navy).Padding(3.5f).Text(label).FontColor(Colors.White).FontSize(8.2f).SemiBold();
                        }
                    });

                    for (var i = 0; i < annuals.Count; i++)
                    {
                        var a = annuals[i];
                        var score = scores[a.Year];
                        // Odd rows get the washi shade to give a striped look. The current year's
                        // row takes its own highlight instead.
                        var rowColor = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        var isCurrent = a.Year == thisYear;
                        table.Cell().Background(isCurrent ? "#F2EEDE" : rowColor).BorderBottom(0.6f).BorderColor(p.Line).PaddingVertical(1.8f).PaddingHorizontal(3.2f).Text($"{a.Year}年（{a.Age}歳）").FontSize(8).LineHeight(1.15f);
                        // Level 3 labels use the Enji colour so that years to adjust stand out.
                        table.Cell().Background(isCurrent ? "#F2EEDE" : rowColor).BorderBottom(0.6f).BorderColor(p.Line).PaddingVertical(1.8f).PaddingHorizontal(3.2f).Text(LabelFor(score.Level)).FontSize(8).SemiBold().LineHeight(1.15f).FontColor(score.Level == ThemeScoreCalculator.LevelAdjust ? p.Enji : p.Navy);
                        table.Cell().Background(isCurrent ? "#F2EEDE" : rowColor).BorderBottom(0.6f).BorderColor(p.Line).PaddingVertical(1.8f).PaddingHorizontal(3.2f).Text(score.ReasonText).FontSize(7.6f).LineHeight(1.3f);
                    }
                });

                column.Item().PaddingTop(4).Text($"強まる年：{(rising.Count == 0 ? "この期間にはありません" : string.Join("・", rising.Select(a => $"{a.Year}年")))}　／　整えたい年：{(adjust.Count == 0 ? "この期間にはありません" : string.Join("・", adjust.Select(a => $"{a.Year}年")))}").FontSize(8.2f).FontColor(p.SubInk);

                column.Item().PaddingTop(16).Text("この方の型").FontSize(11).SemiBold().FontColor(p.Navy);
                // ShowEntire keeps the profile block together instead of splitting it across
                // pages.
                column.Item().PaddingTop(6).ShowEntire().Column(box =>
                {
                    box.Item().Text($"該当する位置：{profile.TypeLabel}").FontSize(9.6f);
                    box.Item().PaddingTop(3).Text($"関わる星：{profile.StarsText}").FontSize(9.6f);
                    box.Item().PaddingTop(3).Text($"天中殺：{profile.TenchusatsuGroupName}").FontSize(9.6f);
                    box.Item().PaddingTop(8).Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(10).Text(profile.SummaryText).FontSize(9.6f).LineHeight(1.6f);
                });

                var extra = ExtraDisclaimerFor(request.Theme);
                if (!string.IsNullOrEmpty(extra))
                {
                    column.Item().PaddingTop(14).Text(extra).FontSize(8.6f).FontColor(p.SubInk).LineHeight(1.5f);
                }
                column.Item().PaddingTop(4).Text("流れの目安であり、出来事を断定するものではありません。").FontSize(8.6f).Italic().FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Other themes return an empty string, which both pages treat as "no extra caution".
    /// </summary>
    private static string ExtraDisclaimerFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Health => "体調を整えたい年・生活で気をつけたい傾向の目安です。病名・体の部位・発症時期を示すものではありません。",
        ThemeKind.Relationship => "関係が動きやすい年の目安です。婚期・出産の時期を断定するものではありません。",
        ThemeKind.Moving => "住まい・移動の動きが出やすい時期の目安です。算命学では方位までは判定しません（方位が出せるのは九星気学です）。",
        _ => ""
    };

    /// <summary>
    /// Any level other than 1, 2 or 3, including 0 or out-of-range values, is labelled as normal.
    /// </summary>
    private static string LabelFor(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "やや強まる",
        ThemeScoreCalculator.LevelStrong => "強まる",
        ThemeScoreCalculator.LevelAdjust => "整えたい時期",
        _ => "平常"
    };

    private static void TryDeletePartialFile(string path)
    {
        // Exceptions are swallowed so that the original save error is the one reported.
        try { if (File.Exists(path)) File.Delete(path); } catch { }
    }

    /// <summary>取得した年が等差数列（等間隔）なら刻み幅を返す。1年刻み・不揃いは null。</summary>
    private static int? DetectUniformStep(IReadOnlyList<int> years)
    {
        // A single year has no spacing to detect.
        if (years.Count < 2) return null;
        // The first gap sets the step, and every later gap must match it. For example, [2020,
        // 2022, 2024] gives 2, [2020, 2021] gives null because the step is 1, and [2020, 2021,
        // 2023] gives null. Duplicate years make the first gap 0, which also yields null.
        var step = years[1] - years[0];
        for (var i = 2; i < years.Count; i++)
        {
            if (years[i] - years[i - 1] != step) return null;
        }
        // 2年以上刻みの場合のみ見出しに明示
        return step > 1 ? step : null;
    }

    /// <summary>2年刻み等の場合に見出しへ刻みを付けるための文字列。1年刻みは何も付けない。</summary>
    private static string HeadingSuffix(int? yearStep) => yearStep is int step ? $"（{step}年刻み）" : "";

    /// <summary>
    /// The family name under which the bundled fonts are registered; the report context uses it for
    /// all text.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    private const bool IsPremiumBuild = true;

    // 同梱フォント
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };
}
