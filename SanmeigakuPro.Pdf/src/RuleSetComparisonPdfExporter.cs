/*
 * Builds a multi-page PDF that sets one client's chart, as computed by each rule set in the
 * request, side by side, then writes it to disk and reports the path, size and page count. Export
 * validates the request, registers the bundled fonts, builds a shared report context and treats
 * the first entry as the baseline. It then adds the pages in a fixed order. Each table page
 * compares every entry's values with the baseline's by plain string inequality and passes the
 * result to Cell, which picks the highlight. The baseline row therefore never shows a highlight
 * against itself.
 */
using FortuneKit.Pdf;
using SanmeigakuPro.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 流派比較レポートpdfを生成する。7ページの印刷価値の高い設計：
/// ①表紙 / ②四柱+元命+天中殺+立運 / ③蔵干 / ④人体星図5位置 / ⑤十二大従星の運勢表 /
/// ⑥差の解説 / ⑦免責・ご利用にあたって。差のあるセルは<see cref="DiffHighlight"/>で淡色ハイライト。
/// 鑑定本文は含めず構造指標のみ。
/// </summary>
public sealed class RuleSetComparisonPdfExporter : IRuleSetComparisonPdfExporter
{
    /// <summary>
    /// Font files are looked up by these names in the fonts folder under the application base
    /// directory and registered under FontName before any page is built.
    /// </summary>
    private static readonly string[] BundledFontFiles = new[]
    {
        "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf",
    };
    /// <summary>
    /// Family name that PdfFonts registers and that the report context passes to every page, so the
    /// two must match.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    /// <summary>
    /// Background that Cell uses in place of the zebra color whenever a value differs from the
    /// baseline.
    /// </summary>
    private const string DiffHighlight = "#F6DE9E";

    /// <summary>
    /// These labels serve three purposes: they are the column headers of the body-chart table, the
    /// keys that StarAt matches against each star's Position, and the source of that table's column
    /// count, so all three stay in step.
    /// </summary>
    private static readonly string[] JintaiPositions = ["頭", "胸", "腹", "左手", "右手"];

    /// <summary>
    /// Renders every page into a new file in the output directory and returns its path, size,
    /// actual page count and a summary message that includes the number of rule sets.
    /// </summary>
    public RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // The first entry becomes the baseline below, so an empty list is rejected here, before
        // any directory or file is touched.
        if (request.Entries.Count == 0)
        {
            throw new ArgumentException("At least one rule set entry is required.", nameof(request));
        }

        // Creates the folder if it is missing and does nothing if it already exists, so
        // GeneratePdf always has a place to write.
        Directory.CreateDirectory(request.OutputDirectory);
        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Registration happens on every export, before the document is defined, so the font name
        // is known when pages are laid out.
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);

        // A request without its own profile falls back to the default branding profile. The
        // closing page later reads its Disclaimer.
        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        // One context is shared by all pages and carries the profile, the trial flag, the font and
        // the resolved design theme. The two trial strings are the watermark and the footer prefix
        // that the shared components receive.
        var ctx = new PdfReportContext(
            profile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            TrialWatermarkText: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");
        var entries = request.Entries;
        // Every highlight compares against this first entry. Reordering the request's entries
        // changes which cells are marked.
        var baseline = entries[0];

        // The calls run in order, and each adds a single page definition, so this order is the
        // order of pages in the file.
        var document = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request, baseline);
            AddCorePage(container, ctx, entries, baseline);
            AddHiddenStemPage(container, ctx, entries, baseline);
            AddJintaiPage(container, ctx, entries, baseline);
            AddJuseiPage(container, ctx, entries, baseline);
            AddExplanationPage(container, ctx, entries, baseline);
            AddClosingPage(container, ctx, request);
        });

        // The whole name, including the customer name, passes through MakeSafeFileName. The local
        // timestamp runs to the second, for example a customer named Sato at 14:05:09 gives
        // Sato_yyyyMMdd_140509_… before sanitizing.
        var safeName = PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_流派比較レポート.pdf");
        var outputPath = Path.Combine(request.OutputDirectory, safeName);
        document.GeneratePdf(outputPath);

        // The page count is read back from the written file rather than assumed, because a table
        // or the explanation blocks can overflow onto extra pages.
        var pageCount = PdfPageCounter.Count(outputPath);
        var fileSize = new FileInfo(outputPath).Length;

        return new RuleSetComparisonPdfResult(
            outputPath,
            fileSize,
            pageCount,
            DateTimeOffset.Now,
            $"流派比較レポート（{entries.Count}流派）を作成しました。");
    }

    #region 各ページ

    /// <summary>
    /// The cover shows the client's details, the baseline rule set and a numbered list of every
    /// entry, followed by a fixed note on what the report is for.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "流派比較レポート", $"{request.CustomerName} 様　同一の生年月日を{request.Entries.Count}流派で計算した監査資料");

                // Two columns hold the labels and the values: a fixed 120-point label column and a
                // value column that takes the remaining width.
                column.Item().PaddingTop(16).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", request.CustomerName + " 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "比較する流派の数", $"{request.Entries.Count} 流派");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "比較の基準", $"{baseline.DisplayName}（{baseline.Category}）");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                // 比較する流派の一覧
                column.Item().PaddingTop(10).Table(table =>
                {
                    // The widths are No, name, category and description. The description column
                    // gets twice the name's relative share because it holds the longest text.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(28);
                        columns.RelativeColumn(1.1f);
                        columns.ConstantColumn(56);
                        columns.RelativeColumn(2.2f);
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "No", "流派名", "区分", "特徴" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });
                    // Entries are numbered from one. Index 0 prints as 1 and keeps a white
                    // background.
                    for (var i = 0; i < request.Entries.Count; i++)
                    {
                        var entry = request.Entries[i];
                        // Odd indexes get the washi tone, so the second, fourth and later rows are
                        // shaded. The same rule is used on every table page.
                        var zebraBg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text((i + 1).ToString()).FontSize(8.6f);
                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.Category).FontSize(8.4f).FontColor(p.SubInk);
                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.Description).FontSize(7.8f).FontColor(p.SubInk);
                    }
                });

                column.Item().PaddingTop(14).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12).Text(
                    "本レポートは、同じ生年月日を複数の流派（計算条件のプリセット）で計算し、結果の違いを比べるための監査資料です。" +
                    "どの流派が優れているかを示すものではなく、算命学の各流派が前提とする計算条件の違いをご確認いただくためのものです。")
                    .FontSize(9.6f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lists the three pillars, the genmei, the tenchusatsu group and the luck-start note for each
    /// rule set, with cells highlighted where they differ from the baseline.
    /// </summary>
    private static void AddCorePage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonEntry> entries, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "比較表　陰占の中核と天中殺・立運", $"基準＝{baseline.DisplayName}。基準と異なるセルを淡色でハイライトしています");

                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
                {
                    // Seven columns are defined, so each row below must add exactly seven cells,
                    // the name plus six calls to Cell. Otherwise the table fills the next row in
                    // the wrong places.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f);
                        columns.ConstantColumn(42);
                        columns.ConstantColumn(42);
                        columns.ConstantColumn(42);
                        columns.ConstantColumn(60);
                        columns.RelativeColumn(0.9f);
                        columns.RelativeColumn(1.4f);
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "流派", "年柱", "月柱", "日柱", "元命", "天中殺", "立運" })
                        {
                            header.Cell().Background(p.Navy).Padding(4).Text(h).FontSize(8.4f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];
                        var chart = entry.Chart;
                        var zebraBg = i % 2 == 1 ? p.Washi : "#FFFFFF";

                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(entry.DisplayName).FontSize(8.6f).SemiBold().FontColor(p.Navy);
                        // Pillars are compared by their Kanji text only, so two pillars with the
                        // same kanji count as equal.
                        Cell(table, p, zebraBg, chart.YearPillar.Pillar.Kanji, chart.YearPillar.Pillar.Kanji != baseline.Chart.YearPillar.Pillar.Kanji);
                        Cell(table, p, zebraBg, chart.MonthPillar.Pillar.Kanji, chart.MonthPillar.Pillar.Kanji != baseline.Chart.MonthPillar.Pillar.Kanji);
                        Cell(table, p, zebraBg, chart.DayPillar.Pillar.Kanji, chart.DayPillar.Pillar.Kanji != baseline.Chart.DayPillar.Pillar.Kanji);
                        Cell(table, p, zebraBg, chart.Genmei, chart.Genmei != baseline.Chart.Genmei);
                        Cell(table, p, zebraBg, chart.Tenchusatsu.GroupName, chart.Tenchusatsu.GroupName != baseline.Chart.Tenchusatsu.GroupName);
                        // The luck-start note is free text and gets a smaller font, so it fits the
                        // widest relative column without crowding the row.
                        Cell(table, p, zebraBg, chart.LuckStartNote, chart.LuckStartNote != baseline.Chart.LuckStartNote, fontSize: 7.6f);
                    }
                });

                column.Item().PaddingTop(10).Text("※ 元命は月支の蔵干から導く本質の星、立運は大運が始まる年齢の数え方です。天中殺は生年月日から一意に決まる宿命的な巡りの区分です。")
                    .FontSize(8.2f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Compares the selected hidden stem of the year, month and day branches, one row per rule set.
    /// </summary>
    private static void AddHiddenStemPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonEntry> entries, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "比較表　蔵干（各柱の代表蔵干）", "年支・月支・日支それぞれの代表蔵干（十大主星の判定に使う蔵干）");

                // Four equal-share columns follow the wider name column, and each row adds one
                // name cell and three calls to Cell.
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "流派", "年支蔵干", "月支蔵干", "日支蔵干" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];
                        var chart = entry.Chart;
                        var zebraBg = i % 2 == 1 ? p.Washi : "#FFFFFF";

                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        // The hidden stem is compared as a plain string against the baseline's
                        // stem for the same pillar.
                        Cell(table, p, zebraBg, chart.YearPillar.SelectedHiddenStem, chart.YearPillar.SelectedHiddenStem != baseline.Chart.YearPillar.SelectedHiddenStem);
                        Cell(table, p, zebraBg, chart.MonthPillar.SelectedHiddenStem, chart.MonthPillar.SelectedHiddenStem != baseline.Chart.MonthPillar.SelectedHiddenStem);
                        Cell(table, p, zebraBg, chart.DayPillar.SelectedHiddenStem, chart.DayPillar.SelectedHiddenStem != baseline.Chart.DayPillar.SelectedHiddenStem);
                    }
                });

                column.Item().PaddingTop(10).Text("※ 蔵干（二十八元）の日数区分や四正（子・卯・午・酉）の扱いの違いは、代表蔵干の差として現れます。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Shows the star at each of the five body positions for every rule set.
    /// </summary>
    private static void AddJintaiPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonEntry> entries, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "比較表　人体星図（十大主星・5位置）", "頭・胸・腹・左手・右手の5位置に配される十大主星");

                column.Item().PaddingTop(10).Table(table =>
                {
                    // One column is added per JintaiPositions label, so adding a position widens
                    // the table without any other change here.
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f);
                        foreach (var _ in JintaiPositions)
                        {
                            columns.RelativeColumn();
                        }
                    });
                    table.Header(header =>
                    {
                        header.Cell().Background(p.Navy).Padding(5).Text("流派").FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        foreach (var position in JintaiPositions)
                        {
                            header.Cell().Background(p.Navy).Padding(5).AlignCenter().Text(position).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];
                        var zebraBg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        foreach (var position in JintaiPositions)
                        {
                            // The lookup runs separately for this entry and for the baseline. If
                            // both lack a position, both give an empty string and the cell is not
                            // highlighted. If only one has it, the cell is highlighted.
                            var star = StarAt(entry, position);
                            var baseStar = StarAt(baseline, position);
                            Cell(table, p, zebraBg, star, star != baseStar, alignCenter: true);
                        }
                    }
                });

                column.Item().PaddingTop(10).Text("※ 人体星図の左右（左手・右手）の配当は流派により異なる場合があります（例：中森系・朱学院系）。星の名称自体は共通です。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Returns the Star of the first JintaiStars item whose Position equals the label exactly, or
    /// an empty string when none matches.
    /// </summary>
    private static string StarAt(RuleSetComparisonEntry entry, string position)
        => entry.Chart.JintaiStars.FirstOrDefault(j => j.Position == position)?.Star ?? "";

    /// <summary>
    /// Compares the first three jusei stars of each chart, shown as early, middle and late life.
    /// </summary>
    private static void AddJuseiPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonEntry> entries, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "比較表　十二大従星（初年期・中年期・晩年期）", "年支・月支・日支に配される十二大従星（エネルギーの巡り）");

                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f);
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                        columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var h in new[] { "流派", "初年期", "中年期", "晩年期" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                        }
                    });

                    for (var i = 0; i < entries.Count; i++)
                    {
                        var entry = entries[i];
                        var juseiEntries = entry.Chart.JuseiEntries;
                        var baseJusei = baseline.Chart.JuseiEntries;
                        var zebraBg = i % 2 == 1 ? p.Washi : "#FFFFFF";

                        table.Cell().Background(zebraBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5).Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                        // Exactly three cells are drawn per row to match the three period columns.
                        // Any stars beyond index 2 are not shown.
                        for (var j = 0; j < 3; j++)
                        {
                            // A chart with fewer than three entries pads with empty strings. If
                            // one chart has two stars and the baseline has three, the third cell
                            // compares an empty string with a star and is highlighted.
                            var star = j < juseiEntries.Count ? juseiEntries[j].Star : "";
                            var baseStar = j < baseJusei.Count ? baseJusei[j].Star : "";
                            Cell(table, p, zebraBg, star, star != baseStar, alignCenter: true);
                        }
                    }
                });

                column.Item().PaddingTop(10).Text("※ 立運の起点となる大運の順逆（男女×年干の陰陽の組み合わせ）が変わると、初年期〜晩年期の従星も変わることがあります。")
                    .FontSize(8.4f).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Prints the baseline's description, then one block with the name, category and description
    /// for each of the other rule sets, and ends with a fixed note on the calculation axes.
    /// </summary>
    private static void AddExplanationPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<RuleSetComparisonEntry> entries, RuleSetComparisonEntry baseline)
    {
        var p = ctx.Palette;
        // Entries are filtered by RuleSetId, not by position, so any entry that shares the
        // baseline's id is also left out.
        var others = entries.Where(e => e.RuleSetId != baseline.RuleSetId).ToList();

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "差の解説", "どの設定軸（計算条件）の違いが、それぞれの流派の結果の違いを生んでいるか");

                column.Item().PaddingTop(4).Text($"基準（{baseline.DisplayName}）：{baseline.Description}")
                    .FontSize(9.4f).LineHeight(1.6f).FontColor(p.SubInk);

                foreach (var entry in others)
                {
                    // ShowEntire keeps each rule set's block whole on one page, moving it to the
                    // next page rather than splitting it.
                    column.Item().ShowEntire().PaddingTop(12).Column(block =>
                    {
                        block.Item().Row(row =>
                        {
                            // A narrow colored bar, then a fixed gap, then the title in the
                            // remaining width.
                            row.ConstantItem(5).Background(p.Enji);
                            row.ConstantItem(8);
                            row.RelativeItem().Text($"{entry.DisplayName}（{entry.Category}）").FontSize(10.5f).Bold().FontColor(p.Navy);
                        });
                        block.Item().PaddingTop(4).Text(entry.Description).FontSize(9.2f).LineHeight(1.6f).FontColor(p.Ink);
                    });
                }

                column.Item().PaddingTop(16).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10).Text(
                    "上記の説明は、各流派が採用している計算条件（年切替・節入り判定・蔵干の取り方・人体星図の配置・大運の順逆・立運の端数処理・守護神の扱い・位相の範囲・表記）の違いに基づくものです。" +
                    "設定軸そのものはすべての流派で共通しており、選ぶ値が異なるために結果が変わります。")
                    .FontSize(8.8f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// The last page restates the report's purpose with the customer's name and then prints the
    /// profile's disclaimer.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, RuleSetComparisonPdfRequest request)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "免責事項・ご利用にあたって");

                column.Item().PaddingTop(12).Text(
                        "本レポートは、" + request.CustomerName + " 様の同一の生年月日を複数の流派（計算条件のプリセット）で計算し、違いが生じる項目を並べただけの監査資料です。" +
                        "流派の優劣を判定・保証するものではなく、前提の違いをご確認いただくための資料です。")
                    .FontSize(10.5f).LineHeight(1.65f);

                column.Item().PaddingTop(18).Text("免責事項").FontSize(11f).SemiBold().FontColor(p.Enji);
                // A fixed no-reproduction line is appended after the profile's disclaimer text, on
                // a new line.
                column.Item().PaddingTop(4).Text(
                        ctx.Profile.Disclaimer +
                        "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    #endregion

    #region テーブル共通

    /// <summary>
    /// 比較表の1セルを描画する。<paramref name="isDiff"/>がtrueなら予約色（淡いゴールド）でハイライトし、臙脂色の文字にする。
    /// </summary>
    private static void Cell(TableDescriptor table, PdfPalette p, string zebraBg, string value, bool isDiff, bool alignCenter = false, float fontSize = 8.6f)
    {
        // The highlight replaces the zebra color rather than blending with it, so a differing cell
        // looks the same on shaded and white rows.
        var bg = isDiff ? DiffHighlight : zebraBg;
        var container = table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4);
        // The optional centering is applied to the container before Text is added. The chain
        // returns a new container each time, which is why the result is reassigned.
        if (alignCenter)
        {
            container = container.AlignCenter();
        }

        // Differing values are also drawn in the enji color, so they remain distinguishable from
        // normal ink even where the background tint does not print.
        container.Text(value).FontSize(fontSize).FontColor(isDiff ? p.Enji : p.Ink);
    }

    #endregion
}
