/*
 * Builds a two-page PDF life map for one client. It validates the request, fetches one annual
 * fortune per requested year from the calculation engine, and has ThemeScoreCalculator turn those
 * into per-theme, per-year levels. When both partner charts are given, it computes an extra
 * overlap row over the same years. Both pages are composed in one QuestPDF document and rendered
 * to bytes before anything is written to the output directory. Invalid input throws, while render
 * and save failures come back as a result with an empty path and zeros.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Pdf;

public sealed class LifeMapPdfExporter : ILifeMapPdfExporter
{
    /// <summary>
    /// Supplies the annual fortunes; apart from this the exporter keeps no instance state.
    /// </summary>
    private readonly ISanmeigakuCalculationEngine _engine;
    /// <summary>
    /// Name under which the bundled font files are registered; it is also passed into the report
    /// context so both pages use it.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    /// <summary>
    /// Looked up in resources/fonts beneath the application base directory on every export.
    /// </summary>
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };
    private const bool IsPremiumBuild = true;

    public LifeMapPdfExporter(ISanmeigakuCalculationEngine engine)
    {
        _engine = engine;
    }

    /// <summary>
    /// Throws ArgumentException for a blank customer name, a blank output directory, or a null or
    /// empty year list. Every later failure is reported through the returned message, with an empty
    /// path and zero size and page count.
    /// </summary>
    public LifeMapPdfResult Export(LifeMapPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        // Created before rendering so the later write has a target; an existing directory is left
        // as it is.
        Directory.CreateDirectory(request.OutputDirectory);
        // Registration happens before Document.Create, since the pages refer to FontName when they
        // are composed.
        PdfFonts.EnsureRegistered(
            FontName,
            Path.Combine(AppContext.BaseDirectory, "resources", "fonts"),
            BundledFontFiles);

        // A missing profile falls back to the default branding profile, and the design theme is
        // resolved from the request's id. The two trailing strings are trial marks that the
        // context carries alongside IsTrial.
        var ctx = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        var chart = request.PersonChart;
        if (request.Years == null || request.Years.Count == 0)
            throw new ArgumentException("Years must contain at least one year.", nameof(request));
        // Sorting makes the first and last annuals the period's start and end in headings and in
        // the success message. Duplicate years are kept and give duplicate columns.
        var years = request.Years.OrderBy(y => y).ToList();
        // For example, years 2030, 2024, 2027 sort to 2024, 2027, 2030 and give a step of 3, while
        // 2024, 2025, 2026 give null because their step is 1.
        var yearStep = DetectUniformStep(years);
        // Each year is requested as a one-year range and its single entry is taken, so annuals
        // stays in sorted order with one entry per grid column.
        var annuals = years
            .Select(y => _engine.BuildAnnualFortuneRange(chart, y, 1).First())
            .ToList();
        var scores = ThemeScoreCalculator.Compute(chart, annuals);

        IReadOnlyList<ThemeYearScore>? compatibilityRow = null;
        string? compatibilityRowLabel = null;
        // The overlap row is built only when both partner charts are present; a single chart is
        // ignored. Both partners use the same sorted years, so the row lines up with the grid
        // columns.
        if (request.CompatibilityChartA is { } compatChartA
            && request.CompatibilityChartB is { } compatChartB)
        {
            var annualsA = years
                .Select(y => _engine.BuildAnnualFortuneRange(compatChartA, y, 1).First())
                .ToList();
            var annualsB = years
                .Select(y => _engine.BuildAnnualFortuneRange(compatChartB, y, 1).First())
                .ToList();
            // Blank names fall back to fixed default labels, and B's name is also embedded in the
            // row header.
            var nameA = string.IsNullOrWhiteSpace(request.CompatibilityNameA) ? "本人" : request.CompatibilityNameA;
            var nameB = string.IsNullOrWhiteSpace(request.CompatibilityNameB) ? "相手" : request.CompatibilityNameB;
            compatibilityRow = ThemeScoreCalculator.ComputeCompatibilityOverlap(
                compatChartA, annualsA, nameA, compatChartB, annualsB, nameB);
            compatibilityRowLabel = $"相性（{nameB}様）";
        }

        byte[] data;
        try
        {
            // Any exception thrown while composing or rendering, including a grid too wide to fit
            // on one page, lands in the catch below. Nothing has been written to disk at that
            // point.
            data = Document.Create(container =>
            {
                AddCoverPage(container, ctx, request, annuals, yearStep);
                AddGridPage(container, ctx, request, annuals, scores, compatibilityRow, compatibilityRowLabel, yearStep);
            }).GeneratePdf();
        }
        catch (Exception exception)
        {
            // The message reports how many year points were requested, because too many columns is
            // the expected cause.
            return new LifeMapPdfResult(
                "",
                0,
                0,
                DateTimeOffset.Now,
                $"テーマ別ライフマップPDFの作成に失敗しました（対象期間が{annuals.Count}点あり、表がページに収まらない可能性があります。年数を減らして再度お試しください）。詳細: {exception.Message}");
        }

        // A timestamp down to the second keeps repeated exports for the same client from
        // overwriting each other. MakeSafeFileName is applied to the whole name, customer name
        // included.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_テーマ別ライフマップ.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        try
        {
            File.WriteAllBytes(outputPath, data);
        }
        catch (Exception exception)
        {
            // Removes any partly written file so a failed save leaves no broken PDF behind.
            TryDeletePartialFile(outputPath);
            return new LifeMapPdfResult(
                "",
                0,
                0,
                DateTimeOffset.Now,
                $"テーマ別ライフマップPDFの保存に失敗しました。詳細: {exception.Message}");
        }
        // Page count and size are read back from the saved file rather than from the byte array.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;
        return new LifeMapPdfResult(
            outputPath,
            fileSize,
            pageCount,
            DateTimeOffset.Now,
            $"テーマ別ライフマップ（{annuals[0].Year}〜{annuals[^1].Year}年）を作成しました。");
    }

    /// <summary>
    /// Errors during deletion are swallowed so the caller can still return the save-failure message
    /// it has already built.
    /// </summary>
    private static void TryDeletePartialFile(string path)
    {
        try
        {
            if (File.Exists(path)) File.Delete(path);
        }
        catch
        {
            // 失敗しても上位で通常メッセージを返す。
        }
    }

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LifeMapPdfRequest request,
        IReadOnlyList<AnnualFortune> annuals,
        int? yearStep)
    {
        var p = ctx.Palette;
        var suffix = HeadingSuffix(yearStep);
        // With years 2024, 2027, 2030 this shows 3 points at a 3-year step. Otherwise it shows
        // annuals.Count as a number of years, even when the years are not consecutive.
        var periodDetail = yearStep is { } step
            ? $"（{annuals.Count}点・{step}年刻み）"
            : $"（{annuals.Count}年間）";

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    "テーマ別ライフマップ",
                    $"{annuals[0].Year}〜{annuals[^1].Year}年{suffix}　総合運・金運・健康体調・恋愛結婚・仕事転職・住まい移動の一覧");

                column.Item().PaddingTop(20).AlignCenter()
                    .Text($"{request.CustomerName}　様")
                    .FontSize(20)
                    .Bold()
                    .FontColor(p.Navy);
                column.Item().PaddingTop(20).AlignCenter()
                    .Width(220)
                    .LineHorizontal(0.8f)
                    .LineColor(p.Gold);

                // A fixed 160-point key column, with the value column taking the remaining width.
                column.Item().PaddingTop(18).Table(table =>
                {
                    table.ColumnsDefinition(cols =>
                    {
                        cols.ConstantColumn(160);
                        cols.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(
                        table,
                        ctx,
                        "対象期間",
                        $"{annuals[0].Year}〜{annuals[^1].Year}年{periodDetail}");
                    PdfReportComponents.AddKeyValueRow(
                        table,
                        ctx,
                        "掲載テーマ",
                        "総合運・金運・健康体調・恋愛結婚・仕事転職・住まい移動");
                    PdfReportComponents.AddKeyValueRow(
                        table,
                        ctx,
                        "記号の見方",
                        "・平常　○やや強まる　◎強まる　△整えたい時期");
                    // The creation date is read at render time, separately from the file-name
                    // timestamp.
                    PdfReportComponents.AddKeyValueRow(
                        table,
                        ctx,
                        "作成日",
                        DateTime.Now.ToString("yyyy年M月d日"));
                });

                column.Item().PaddingTop(16)
                    .Background(p.Washi)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Padding(12)
                    .Text("この一覧は、命式の大運・年運でテーマごとの十大主星・十二大従星・天中殺が重なっているかどうかだけから作った、年ごとの目安です。流れの目安であり、出来事を断定するものではありません。")
                    .FontSize(9.6f)
                    .LineHeight(1.65f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out one row per theme in ThemeScoreCalculator.AllThemes order and one column per
    /// annual, plus the optional compatibility row and the notes below the table. Each theme-year
    /// cell is looked up in scores by theme and year, so scores must hold an entry for every theme
    /// and every annual year, or First throws while rendering.
    /// </summary>
    private static void AddGridPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LifeMapPdfRequest request,
        IReadOnlyList<AnnualFortune> annuals,
        IReadOnlyList<ThemeYearScore> scores,
        IReadOnlyList<ThemeYearScore>? compatibilityRow,
        string? compatibilityRowLabel,
        int? yearStep)
    {
        var p = ctx.Palette;
        var suffix = HeadingSuffix(yearStep);
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The subtitle appears only for an evenly stepped year list; otherwise the heading
                // has none.
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    "テーマ×年の一覧表",
                    suffix.Length > 0 ? $"{annuals[0].Year}〜{annuals[^1].Year}年{suffix}" : null);
                // Set inside the table builder and read after the table; QuestPDF runs the table
                // handler while the column is composed, so the flag is final by the time the
                // footnote check runs.
                var hasAnyAllNormalRow = false;

                // ShowEntire keeps the whole table on one page, so a long year list can make
                // rendering fail instead of spilling onto another page.
                column.Item().PaddingTop(8).ShowEntire().Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        // A 76-point theme-name column; the year columns share the rest equally,
                        // so each one narrows as years are added.
                        columns.ConstantColumn(76);
                        foreach (var _ in annuals) columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        header.Cell().Background(p.Navy).Padding(3).Text("テーマ").FontSize(7.6f).SemiBold().FontColor(Colors.White);
                        foreach (var a in annuals)
                        {
                            header.Cell().Background(p.Navy).Padding(3).AlignCenter()
                                .Text($"{a.Year}\n{a.Age}歳")
                                .FontSize(6.6f)
                                .FontColor(Colors.White);
                        }
                    });

                    for (var rowIndex = 0; rowIndex < ThemeScoreCalculator.AllThemes.Count; rowIndex++)
                    {
                        var theme = ThemeScoreCalculator.AllThemes[rowIndex];
                        // Odd rows get the washi shade, giving alternating stripes that start with
                        // white.
                        var bg = rowIndex % 2 == 1 ? p.Washi : "#FFFFFF";
                        var name = ThemeScoreCalculator.DisplayName(theme);
                        // If several scores share a theme and year, First keeps the first match.
                        var rowScoresList = annuals
                            .Select(a => scores.First(s => s.Theme == theme && s.Year == a.Year))
                            .ToList();
                        // A row whose levels are all normal gets ※ after its name and switches on
                        // the footnote below the table.
                        var isAllNormal = ThemeScoreCalculator.IsAllNormal(rowScoresList);
                        if (isAllNormal) hasAnyAllNormalRow = true;
                        table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                            .Text(isAllNormal ? $"{name}※" : name)
                            .FontSize(8)
                            .SemiBold()
                            .FontColor(p.Navy);

                        foreach (var a in annuals)
                        {
                            var score = scores.First(s => s.Theme == theme && s.Year == a.Year);
                            // Level 3 (△) is drawn in Enji and every other level in Navy.
                            table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignCenter()
                                .Text(SymbolFor(score.Level))
                                .FontSize(10)
                                .Bold()
                                .FontColor(score.Level == ThemeScoreCalculator.LevelAdjust ? p.Enji : p.Navy);
                        }
                    }

                    // Skipped when the overlap row is null, empty or has no label.
                    if (compatibilityRow != null && compatibilityRow.Count > 0 && compatibilityRowLabel is not null)
                    {
                        // ToDictionary throws on a repeated year.
                        var byYear = compatibilityRow.ToDictionary(s => s.Year);
                        // Uses the row index just after the last theme, so the striping continues
                        // unbroken.
                        var bg = ThemeScoreCalculator.AllThemes.Count % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderTop(1.2f).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                            .Text(compatibilityRowLabel)
                            .FontSize(7.6f)
                            .SemiBold()
                            .FontColor(p.Navy);
                        foreach (var a in annuals)
                        {
                            // Years missing from the overlap row get an empty cell instead of a
                            // symbol.
                            var score = byYear.TryGetValue(a.Year, out var s) ? s : null;
                            table.Cell().Background(bg).BorderTop(1.2f).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignCenter()
                                .Text(score is null ? "" : SymbolFor(score.Level))
                                .FontSize(10)
                                .Bold()
                                .FontColor(score is { Level: ThemeScoreCalculator.LevelAdjust } ? p.Enji : p.Navy);
                        }
                    }
                });

                column.Item().PaddingTop(10)
                    .Text("各セルの詳しい根拠は、本アプリの「テーマ別ライフマップ」画面でセルを選ぶとご覧いただけます。")
                    .FontSize(8.4f)
                    .FontColor(p.SubInk);
                if (hasAnyAllNormalRow)
                {
                    column.Item().PaddingTop(4)
                        .Text("※ 印のテーマは、この期間に大きな動きが見られません。")
                        .FontSize(8.4f)
                        .FontColor(p.SubInk);
                }
                column.Item().PaddingTop(6)
                    .Text("流れの目安であり、出来事を断定するものではありません。")
                    .FontSize(8.4f)
                    .Italic()
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Levels 1, 2 and 3 map to ○, ◎ and △, matching the cover legend; any other value, including
    /// 0, shows the normal dot.
    /// </summary>
    private static string SymbolFor(int level) => level switch
    {
        ThemeScoreCalculator.LevelRising => "○",
        ThemeScoreCalculator.LevelStrong => "◎",
        ThemeScoreCalculator.LevelAdjust => "△",
        _ => "・"
    };

    /// <summary>年リストが等間隔（差が2以上で一定）の場合、その差を返す（例: 3,6,9 → 3）。</summary>
    private static int? DetectUniformStep(IReadOnlyList<int> years)
    {
        // With fewer than two years there is no step.
        if (years.Count < 2) return null;
        var diff = years[1] - years[0];
        for (var i = 2; i < years.Count; i++)
        {
            if (years[i] - years[i - 1] != diff) return null;
        }
        // A step of 1 (consecutive years) counts as no step, and so does 0 from duplicate years,
        // so headings mention a step only for sparse year lists.
        return diff > 1 ? diff : null;
    }

    /// <summary>
    /// A step of 3 gives a full-width bracketed 3-year-step suffix; null gives an empty string,
    /// which AddGridPage uses to drop its subtitle.
    /// </summary>
    private static string HeadingSuffix(int? yearStep) => yearStep is { } s ? $"（{s}年刻み）" : "";
}
