/*
 * Builds the pages of a printed reading report with QuestPDF. Each public Add…Page method appends
 * one or more pages to the document container it is given. The cover draws a frame of its own,
 * while every other page shares ConfigurePage, AddChapterHeader and AddFooter, so all inner pages
 * look alike. Page content comes from two sources: the request's labelled result lines and the
 * free reading text. The private helpers search these by heading or label keywords, cut them into
 * sentences, shorten them and pad them with stock text. Pages appear in the order a caller invokes
 * these methods, and nothing here checks or enforces that order.
 */
namespace SanmeigakuPro.Pdf;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

/// <summary>
/// Static so that it can host the AddChapterHeader extension used by every inner page. Its only
/// state is the read-only lookup tables declared below, so calls may come in any order and may
/// repeat.
/// </summary>
internal static class SanmeiPremiumReportLayout
{
    /// <summary>
    /// Printed both under the cover emblem and at the top of every chapter header, so changing it
    /// changes both places.
    /// </summary>
    private const string ReportName = "算命学鑑定書";

    /// <summary>
    /// Sets the page margin to zero so that the nested border frame below supplies the visible
    /// margins. No footer is added. The caller's subtitle becomes the small gold line at the very
    /// bottom of the frame.
    /// </summary>
    public static void AddCoverPage(QuestPDF.Infrastructure.IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string subtitle)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.Size(PageSizes.A4);
            page.Margin(0);
            page.PageColor(ctx.PaperColor);
            // Every text on the cover inherits this font family and ink colour unless a call sets
            // its own, as the watermark does.
            page.DefaultTextStyle(x => x.FontFamily(ctx.FontName).FontColor(p.Ink).Weight(QuestPDF.Infrastructure.FontWeight.Medium));

            // The watermark appears only in trial mode. It is placed in the Foreground slot, so it
            // is painted over the framed content rather than behind it.
            if (ctx.IsTrial)
            {
                page.Foreground().AlignCenter().AlignMiddle().Text(ctx.TrialWatermarkText).FontFamily(ctx.FontName).FontSize(64).Bold()
                    .FontColor("#18C2A266");
            }

            // The frame is built from the outside in: an 18pt inset, a 1.4pt navy border, 5pt of
            // space, then a 0.55pt gold border with the content padding inside it. Layers let the
            // bottom block hug the foot of the frame however tall the main column is, because
            // layers share one area instead of stacking.
            page.Content().Padding(18)
                .Border(1.4f).BorderColor(p.Navy).Padding(5)
                .Border(0.55f).BorderColor(p.Gold).PaddingHorizontal(34).PaddingVertical(30)
                .Layers(layers =>
                {
                    layers.PrimaryLayer().Column(column =>
                    {
                        // A fixed 105pt row holds two 105pt constant items for square side
                        // emblems. The relative centre item takes whatever width remains for the
                        // compass and the report name.
                        column.Item().Height(105).Row(row =>
                        {
                            row.ConstantItem(105).Svg(BranchWheelSvg(p.Gold));
                            row.RelativeItem().AlignCenter().Column(center =>
                            {
                                center.Item().AlignCenter().Width(42).Height(42).Svg(CompassSvg(p.Gold));
                                center.Item().PaddingTop(10).AlignCenter().Text(ReportName).FontSize(11).Bold().FontColor(p.Navy);
                            });
                            row.ConstantItem(105).Svg(HumanChartSvg(p.Gold));
                        });

                        column.Item().PaddingTop(38).AlignCenter().Text("あなたの宿命と、").FontSize(31).Bold().FontColor(p.Navy);
                        column.Item().PaddingTop(3).AlignCenter().Text("未来を整える羅針盤").FontSize(31).Bold().FontColor(p.Navy);
                        column.Item().PaddingTop(17).AlignCenter().Width(315).LineHorizontal(0.8f).LineColor(p.Gold);

                        // The honorific is appended with a full-width space. It is printed even
                        // when CustomerName is empty.
                        column.Item().PaddingTop(46).AlignCenter().Text(request.CustomerName + "　様").FontSize(25).Bold().FontColor(p.Navy);
                        column.Item().PaddingTop(13).AlignCenter().Width(270).LineHorizontal(1.1f).LineColor(p.Navy);

                        // Theme and rule-set badges are auto-sized to their text and separated by
                        // an 18pt constant item. The centred row shrinks to fit the two badges.
                        column.Item().PaddingTop(22).AlignCenter().Row(row =>
                        {
                            row.AutoItem().Background(p.Navy).Border(0.7f).BorderColor(p.Gold)
                                .PaddingHorizontal(18).PaddingVertical(8)
                                .Text(request.Theme).FontSize(12.5f).SemiBold().FontColor(Colors.White);
                            row.ConstantItem(18);
                            row.AutoItem().Background(p.Enji).Border(0.7f).BorderColor(p.Gold)
                                .PaddingHorizontal(18).PaddingVertical(8)
                                .Text(request.RuleSetName).FontSize(12.5f).SemiBold().FontColor(Colors.White);
                        });

                        column.Item().PaddingTop(27).AlignCenter().Text("作成日").FontSize(9.5f).FontColor(p.SubInk);
                        // The date is taken from DateTime.Now at the moment the page is composed
                        // and formatted with the ja-JP culture. Rendering the same request on
                        // another day therefore prints a different date.
                        column.Item().PaddingTop(4).AlignCenter()
                            .Text(DateTime.Now.ToString("yyyy年 M月 d日", CultureInfo.GetCultureInfo("ja-JP")))
                            .FontSize(12).FontColor(p.Navy);
                        // Places the ring-shaped seal with one kanji, drawn by Seal.
                        column.Item().PaddingTop(18).AlignCenter().Element(e => Seal(e, p, "命"));
                    });

                    // Because this is a separate layer, the bottom block is aligned to the foot of
                    // the frame rather than placed after the main column.
                    layers.Layer().AlignBottom().Column(bottom =>
                    {
                        // The practitioner line is skipped when the profile name is blank. The
                        // gold rule and notices below it are always drawn.
                        if (!string.IsNullOrWhiteSpace(ctx.Profile.PractitionerName))
                        {
                            bottom.Item().AlignCenter().Text("鑑定士　" + ctx.Profile.PractitionerName).FontSize(10.5f).SemiBold().FontColor(p.Navy);
                        }

                        bottom.Item().PaddingTop(10).AlignCenter().Width(315).LineHorizontal(.7f).LineColor(p.Gold);
                        bottom.Item().PaddingTop(8).AlignCenter()
                            .Text("本鑑定書は算命学に基づく人生の指針を得るための参考資料です。")
                            .FontSize(8.5f).FontColor(p.SubInk);
                        bottom.Item().PaddingTop(3).AlignCenter()
                            .Text("結果を保証するものではなく、最終的なご判断はご自身の責任でお願いいたします。")
                            .FontSize(8.2f).FontColor(p.SubInk);
                        bottom.Item().PaddingTop(8).AlignCenter().Text(subtitle).FontSize(8).FontColor(p.Gold);
                    });
                });
        });
    }

    /// <summary>
    /// All values are computed before container.Page is called, so the page lambda only captures
    /// finished strings and lists. The three insight lists come back with exactly 3, 2 and 1
    /// entries, because SelectInsights pads to the requested count.
    /// </summary>
    public static void AddDestinySummaryPage(QuestPDF.Infrastructure.IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter = "03")
    {
        var p = ctx.Palette;
        var lines = request.SummaryLines;
        // FindValue scans the lines in list order and takes the first label containing any key, so
        // the order of the lines decides the result, not the order of the keys. A dash is shown
        // only when no line matches at all.
        var dayStem = FindValue(lines, "日干", "日柱") ?? "―";
        var mainStar = FindValue(lines, "元命", "中心星", "胸") ?? "―";
        // Takes the first sentence of the section whose heading contains the overall-reading
        // keyword, or else of the first section, shortened to 72 characters. The built-in sentence
        // is used only when the reading text yields no sections.
        var message = FirstMeaningfulSentence(request.ReadingText) ?? "命式の特徴を、これからの選択に活かすための案内図です。";
        // Produces zero to five rows, one per element that has a matching line, each with a bar
        // weight between 8 and 100.
        var elementRows = ElementRows(lines);
        var strengths = SelectInsights(request.ReadingText, lines, new[] { "才能", "強み", "本質" }, 3);
        var cautions = SelectInsights(request.ReadingText, lines, new[] { "注意", "課題", "弱み" }, 2);
        var opening = SelectInsights(request.ReadingText, lines, new[] { "開運", "守護神", "活かし方" }, 1);

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, chapter, "宿命サマリー", "命式の核を、わかりやすく要約した導入ページ");
                column.Item().PaddingTop(12).Row(row =>
                {
                    row.RelativeItem().Text(request.CustomerName + "　様").FontSize(16).Bold().FontColor(p.Navy);
                    row.AutoItem().Text("日干").FontSize(9).FontColor(p.SubInk);
                    row.AutoItem().PaddingLeft(7).Text(dayStem).FontSize(16).Bold().FontColor(p.Navy);
                    row.ConstantItem(18);
                    row.AutoItem().Text("主星").FontSize(9).FontColor(p.SubInk);
                    row.AutoItem().PaddingLeft(7).Text(mainStar).FontSize(16).Bold().FontColor(p.Navy);
                });

                column.Item().PaddingTop(8).BorderTop(.8f).BorderBottom(.8f).BorderColor(p.Gold)
                    .PaddingVertical(10).AlignCenter()
                    .Text(message).FontSize(15).Bold().FontColor(p.Navy);

                column.Item().PaddingTop(14).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        AddMiniHeading(left, ctx, "五行バランス");
                        // An empty element list means no line matched, so a placeholder box
                        // replaces the bars.
                        if (elementRows.Count == 0)
                        {
                            left.Item().PaddingTop(12).Border(.8f).BorderColor(p.Line).Padding(12)
                                .Text("五行データは、鑑定実行後に命式から反映されます。").FontSize(9.5f).FontColor(p.SubInk);
                        }
                        else
                        {
                            foreach (var item in elementRows)
                            {
                                left.Item().PaddingTop(8).Row(r =>
                                {
                                    r.ConstantItem(24).Text(item.Element).FontSize(10.5f).Bold().FontColor(p.Navy);
                                    // Each bar is two relative items weighted Percent and max(1,
                                    // 100 − Percent). For example, Percent 60 gives 60:40, so 60%
                                    // of the width is coloured. Percent 100 gives 100:1, which
                                    // leaves a one-part washi sliver.
                                    r.RelativeItem((float)item.Percent).Height(8).Background(item.Color);
                                    r.RelativeItem((float)Math.Max(1, 100 - item.Percent)).Height(8).Background(p.Washi);
                                    r.ConstantItem(44).AlignRight().Text(item.Display).FontSize(8.8f).FontColor(p.SubInk);
                                });
                            }
                        }

                        // This note box is drawn whether or not element data exists.
                        left.Item().PaddingTop(12).Border(.7f).BorderColor(p.Line).Padding(8)
                            .Text("数値だけでなく、強い五行の活かし方と不足する五行の補い方を本文で確認します。")
                            .FontSize(8.6f).LineHeight(1.45f).FontColor(p.SubInk);
                    });

                    row.ConstantItem(18);
                    row.RelativeItem().Column(right =>
                    {
                        AddMiniHeading(right, ctx, "人体星図");
                        // The null-conditional makes a null ChartSvgs fall into the placeholder
                        // branch. Only the first SVG in the list is shown here.
                        if (request.ChartSvgs?.Count > 0)
                        {
                            right.Item().PaddingTop(8).Height(230).Border(.8f).BorderColor(p.Line).Padding(8)
                                .Svg(request.ChartSvgs[0]);
                        }
                        else
                        {
                        right.Item().PaddingTop(8).Height(230).Border(.8f).BorderColor(p.Line).Padding(10)
                            .AlignMiddle().AlignCenter().Text("人体星図は鑑定実行後に表示されます").FontSize(9.5f).FontColor(p.SubInk);
                        }
                    });
                });

                column.Item().PaddingTop(16).LineHorizontal(.8f).LineColor(p.Gold);
                column.Item().PaddingTop(12).Row(row =>
                {
                    // Three equal columns separated by 14pt gaps. The accent colour only changes
                    // each column's top border.
                    row.RelativeItem().Element(e => InsightColumn(e, ctx, "あなたの3つの強み", strengths, p.Navy));
                    row.ConstantItem(14);
                    row.RelativeItem().Element(e => InsightColumn(e, ctx, "注意したい傾向", cautions, p.Enji));
                    row.ConstantItem(14);
                    row.RelativeItem().Element(e => InsightColumn(e, ctx, "開運の鍵", opening, p.Gold));
                });
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Birth date, gender and old-calendar birth date rows are added only when non-blank, so the
    /// table height varies with the request. The calendar-basis and creation-date rows are always
    /// present.
    /// </summary>
    public static void AddBasicInfoPage(QuestPDF.Infrastructure.IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, chapter, "基本情報と計算条件", "鑑定結果を正しく読むための前提");

                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(105);
                        c.RelativeColumn();
                    });
                    table.AddKeyValueRow(ctx, "お名前", request.CustomerName + " 様");
                    table.AddKeyValueRow(ctx, "鑑定テーマ", request.Theme);
                    table.AddKeyValueRow(ctx, "使用流派", request.RuleSetName);
                    if (!string.IsNullOrWhiteSpace(request.BirthGregorian))
                    {
                        table.AddKeyValueRow(ctx, "生年月日", request.BirthGregorian);
                    }
                    if (!string.IsNullOrWhiteSpace(request.GenderLabel))
                    {
                        table.AddKeyValueRow(ctx, "性別", request.GenderLabel);
                    }
                    if (!string.IsNullOrWhiteSpace(request.BirthOldCalendar))
                    {
                        table.AddKeyValueRow(ctx, "生年月日（旧暦）", request.BirthOldCalendar);
                    }
                    table.AddKeyValueRow(ctx, "暦の基準", "十二節入り（節入りマスター準拠・JST）／出生時刻は使用しません");
                    // This date is read from DateTime.Now again, separately from the cover, and
                    // uses a format without spaces.
                    table.AddKeyValueRow(ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日", CultureInfo.GetCultureInfo("ja-JP")));
                });

                column.Item().PaddingTop(16).Background(p.Washi).Border(.8f).BorderColor(p.Line).Padding(12)
                    .Text("算命学では、生年月日の干支から陰占を、そこから導かれる星から陽占を組み立てます。本書は計算結果だけでなく、その意味と日常での活かし方まで順に読み解ける構成です。")
                    .FontSize(9.7f).LineHeight(1.55f).FontColor(p.Ink);

                column.Item().PaddingTop(20).AlignCenter().Text("鑑定書の読み進め方").FontSize(13).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(10).Row(row =>
                {
                    // Three ReadingGuide cards share the row equally, with 12pt spacers between
                    // them.
                    ReadingGuide(row, ctx, "陰占", "生まれ持った素材", "干支・蔵干・五行から、宿命の土台と環境との関わりを確認します。");
                    row.ConstantItem(12);
                    ReadingGuide(row, ctx, "陽占", "表に現れる性質", "人体星図と主星・従星から、才能や対人面の表れ方を読みます。");
                    row.ConstantItem(12);
                    ReadingGuide(row, ctx, "運勢", "時間による変化", "大運・年運・天中殺から、動く時期と整える時期を見渡します。");
                });

                column.Item().PaddingTop(22).Text("確認しておきたいこと").FontSize(11.5f).Bold().FontColor(p.Enji);
                var notes = new[]
                {
                    "流派設定により、蔵干や星の配置など一部の解釈が異なる場合があります。",
                    "本書では表紙に記載した流派設定を一貫して使用しています。",
                    "判断に迷う箇所は、単独の星ではなく命式全体と運勢の流れを合わせて読みます。"
                };
                // Each fixed note is a row with a 16pt diamond bullet column and a wrapping text
                // column.
                foreach (var note in notes)
                {
                    column.Item().PaddingTop(7).Row(row =>
                    {
                        row.ConstantItem(16).Text("◆").FontSize(8).FontColor(p.Gold);
                        row.RelativeItem().Text(note).FontSize(9.2f).LineHeight(1.45f).FontColor(p.SubInk);
                    });
                }
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// 「出所＝名称（意味）」の付録表を描くページ。
    /// extraSvg を指定すると、表の上に関係線つきの命式図を置く。
    /// </summary>
    public static void AddGroupPage(
        QuestPDF.Infrastructure.IDocumentContainer container,
        PdfReportContext ctx,
        string chapter,
        string title,
        string subtitle,
        IReadOnlyList<ReadingLineDto> lines,
        string[] groups,
        string? extraSvg = null,
        string? extraSvgCaption = null)
    {
        // Rows are kept in the order of the input lines. A line is included only when its Group
        // exactly equals one of the requested group names.
        var p = ctx.Palette;
        var rows = lines.Where(l => groups.Contains(l.Group)).ToList();

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, chapter, title, subtitle);
                column.Item().PaddingTop(13).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(64);
                        c.ConstantColumn(98);
                        c.ConstantColumn(105);
                        c.RelativeColumn();
                    });
                    // The header row is drawn in navy with white text for the four columns:
                    // category, item, result and reading.
                    table.Header(header =>
                    {
                        foreach (var title in new[] { "区分", "項目", "結果", "読み解き" })
                        {
                            header.Cell().Background(p.Navy).Padding(6).Text(title)
                                .FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });

                    // With no matching rows, one cell spans all four columns. The loop below then
                    // adds nothing.
                    if (rows.Count == 0)
                    {
                        table.Cell().ColumnSpan(4).BorderBottom(.8f).BorderColor(p.Line).Padding(8)
                            .Text("該当データなし（鑑定実行後に反映されます）").FontSize(9.5f);
                    }
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var line = rows[i];
                        // Zebra striping: odd indexes get the washi colour and even indexes white,
                        // so the first data row is white.
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(line.Group).FontSize(9.2f);
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(line.Label).FontSize(9.2f).SemiBold();
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(line.Value).FontSize(9.2f).FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(line.Note).FontSize(8.7f).FontColor(p.SubInk);
                    }
                });

                // When a figure is supplied, it replaces the key-points strip, because the branch
                // returns before the notes are built.
                if (extraSvg != null)
                {
                    // 位相法（干合・支合・半会・方三位・天剋地冲）の早見図。大きめに掲載し、読み解きの線を図に寄せる。
                    var hasRelation = rows.Any(r => r.Group == "位相法" && IsouRelationRelevantKinds.Contains(r.Label));
                    // ShowEntire keeps the heading, figure and caption together on one page. If
                    // they do not fit in the space left, the block moves to the next page.
                    column.Item().ShowEntire().Column(figure =>
                    {
                        figure.Item().PaddingTop(17).Element(e => AddMiniHeading(e, ctx, extraSvgCaption ?? "関係図"));
                        figure.Item().PaddingTop(7).Background(p.Washi).Border(.8f).BorderColor(p.Line).Padding(8)
                            .AlignCenter().Width(360).Svg(extraSvg);
                        // hasRelation is true only when a row in the 位相法 group has a label exactly
                        // equal to one of IsouRelationRelevantKinds. It chooses between the
                        // caption that explains the lines and the caption saying no notable
                        // relation exists.
                        figure.Item().PaddingTop(6).Text(
                            hasRelation
                                ? "線は、年柱・月柱・日柱の間で成立している干合・支合・三合・半会・方三位・冲・刑・害・破・天剋地冲を示します。"
                                : "現在の命式では、年柱・月柱・日柱の間に特筆すべき合・冲はありません。")
                            .FontSize(8.6f).FontColor(p.SubInk);
                    });
                    // This return leaves only the column lambda; the footer below is still added.
                    return;
                }

                // Picks up to three notes that pass IsReadableNote, in row order with duplicates
                // removed. Each is cut to 92 characters before display.
                var notes = rows.Select(x => x.Note).Where(IsReadableNote).Distinct().Take(3).ToList();
                if (notes.Count > 0)
                {
                    column.Item().PaddingTop(17).Element(e => AddMiniHeading(e, ctx, "このページの読みどころ"));
                    column.Item().PaddingTop(7)
                        .Row(row =>
                        {
                            // A 10pt spacer follows every note, including the last, so the row
                            // always ends with a gap.
                            foreach (var note in notes)
                            {
                                row.RelativeItem().BorderTop(2).BorderColor(p.Enji).Background(p.Washi).Padding(10)
                                    .Text(Shorten(note, 92)).FontSize(9).LineHeight(1.5f);
                                row.ConstantItem(10);
                            }
                        });
                }
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Labels are compared by exact string equality through the array's Contains, not by substring.
    /// </summary>
    private static readonly string[] IsouRelationRelevantKinds = { "干合", "支合", "三合会局", "正気半会", "雑気半会", "方三位", "支冲", "刑", "害", "破", "天剋地冲" };

    /// <summary>
    /// The pipeline is: filter sections, cut long ones with SplitSection, pack the pieces into
    /// pages, then render one QuestPDF page per group. When nothing survives the filters, no page
    /// is produced at all.
    /// </summary>
    public static void AddNarrativePages(QuestPDF.Infrastructure.IDocumentContainer container, PdfReportContext ctx, string readingText, string chapter, string pageTitle, string subtitle, string[]? onlyHeadings = null)
    {
        var p = ctx.Palette;
        // Drops sections whose body is blank and sections whose heading contains either excluded
        // word. Matching is ordinal substring matching.
        var sections = PdfReportComponents.SplitReadingTextOrdered(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body) && !s.Heading.Contains("免責", StringComparison.Ordinal) && !s.Heading.Contains("位置づけ", StringComparison.Ordinal))
            .ToList();

        // Any substring match counts, since Contains already covers StartsWith. The original
        // section order is kept, not the order of onlyHeadings.
        if (onlyHeadings is { Length: > 0 })
        {
            sections = sections.Where(s => onlyHeadings.Any(k => s.Heading.StartsWith(k, StringComparison.Ordinal) || s.Heading.Contains(k, StringComparison.Ordinal)))
                               .ToList();
        }

        if (sections.Count == 0)
        {
            return;
        }

        // Each section becomes one or more pieces of at most 420 characters. A single sentence
        // longer than that stays whole, so a piece can exceed the limit.
        var displaySections = sections.SelectMany(section => SplitSection(section.Heading, section.Body, 420)).ToList();
        var sectionPages = new List<List<(string Heading, string Body)>>();
        foreach (var section in displaySections)
        {
            var current = sectionPages.LastOrDefault();
            // 最後の項目が見切れないよう、1ページ3節・680文字までに抑える。
            var currentChars = current?.Sum(x => x.Body.Length) ?? 0;
            // Greedy packing with no lookahead. For example, pieces of 400, 300 and 200 characters
            // give page one with 400 alone (400 + 300 = 700 is over the limit) and page two with
            // 300 + 200 = 500. A piece longer than 680 characters still gets a page of its own.
            if (current is null || current.Count >= 3 || currentChars + section.Body.Length > 680)
            {
                current = new List<(string Heading, string Body)>();
                sectionPages.Add(current);
            }

            current.Add(section);
        }

        for (var pageIndex = 0; pageIndex < sectionPages.Count; pageIndex++)
        {
            var pageSections = sectionPages[pageIndex];
            var isLastPage = pageIndex == sectionPages.Count - 1;
            // A single page keeps the plain chapter label. Several pages are numbered like "11-1",
            // "11-2".
            var displayChapter = sectionPages.Count == 1 ? chapter : $"{chapter}-{pageIndex + 1}";
            container.Page(page =>
            {
                page.ConfigurePage(ctx);
                page.Content().Column(column =>
                {
                    column.AddChapterHeader(ctx, displayChapter, pageTitle, pageIndex == 0 ? subtitle : "鑑定本文　続き");
                    // The lead quote is the first sentence of the page's first section. On the
                    // first page it is compared with the sentence the summary page shows, taken
                    // from the full, unfiltered reading text. When they match, the second sentence
                    // is used instead, so the same quote does not appear twice.
                    var lead = FirstSentence(pageSections[0].Body);
                    if (pageIndex == 0)
                    {
                        var firstMeaningful = FirstMeaningfulSentenceRaw(readingText);
                        if (!string.IsNullOrWhiteSpace(firstMeaningful) && string.Equals(lead.Trim(), firstMeaningful.Trim(), StringComparison.Ordinal))
                        {
                            var second = SecondSentence(pageSections[0].Body);
                            if (!string.IsNullOrWhiteSpace(second))
                            {
                                lead = second!;
                            }
                        }
                    }

                    // The lead is cut to 78 characters and wrapped in corner brackets.
                    column.Item().PaddingTop(10).BorderTop(.8f).BorderBottom(.8f).BorderColor(p.Gold)
                        .PaddingVertical(9).PaddingHorizontal(14).AlignCenter()
                        .Text("「" + Shorten(lead, 78) + "」")
                        .FontSize(12.5f).Bold().FontColor(p.Enji);

                    // Section numbers restart at 1 on every page, because i counts within
                    // pageSections.
                    for (var i = 0; i < pageSections.Count; i++)
                    {
                        var section = pageSections[i];
                        column.Item().PaddingTop(12).Row(row =>
                        {
                            row.ConstantItem(26).Height(26).Background(p.Navy).AlignMiddle().AlignCenter()
                                .Text((i + 1).ToString(CultureInfo.InvariantCulture)).FontSize(12).Bold().FontColor(Colors.White);
                            row.ConstantItem(9);
                            row.RelativeItem().PaddingTop(2).Text(section.Heading).FontSize(14).Bold().FontColor(p.Navy);
                        });

                        column.Item().PaddingTop(5).Text(section.Body).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                    }

                    // Non-final pages stop here, so the three-action strip appears only once,
                    // after the last section.
                    if (!isLastPage)
                    {
                        return;
                    }

                    column.Item().PaddingTop(14).BorderTop(.8f).BorderColor(p.Gold).PaddingTop(9).AlignCenter()
                        .Text("今日からできる3つのこと").FontSize(12).Bold().FontColor(p.Navy);
                    column.Item().PaddingTop(7).Row(row =>
                    {
                        // AddAction items are relative, so the three actions share the width
                        // equally around the 10pt spacers.
                        AddAction(row, ctx, "1", "感じたことを一行だけ書く");
                        row.ConstantItem(10);
                        AddAction(row, ctx, "2", "整える時間を予定に入れる");
                        row.ConstantItem(10);
                        AddAction(row, ctx, "3", "完璧になる前に小さく試す");
                    });
                });
                page.AddFooter(ctx);
            });
        }
    }

    /// <summary>結び（この鑑定書の使い方）。</summary>
    public static void AddClosingPage(QuestPDF.Infrastructure.IDocumentContainer container, PdfReportContext ctx, string readingText)
    {
        var p = ctx.Palette;
        var summary = ClosingQuote(readingText);

        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, "結", "鑑定を日々に活かす", "読み終えた今日から、少しずつ行動へ移すために");
                column.Item().PaddingTop(14).BorderTop(.8f).BorderBottom(.8f).BorderColor(p.Gold)
                    .PaddingVertical(12).PaddingHorizontal(16).AlignCenter()
                    .Text("「" + Shorten(summary, 105) + "」")
                    .FontSize(13).Bold().FontColor(p.Enji);

                column.Item().PaddingTop(18).AlignCenter().Text("この鑑定書の使い方").FontSize(13).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(9).Row(row =>
                {
                    ClosingStep(row, ctx, "1", "気になった言葉に印をつける", "すべてを一度に理解せず、心に残る箇所から受け取ります。");
                    row.ConstantItem(12);
                    ClosingStep(row, ctx, "2", "一つだけ行動を選ぶ", "開運の指針から、今週できる小さな行動を一つ決めます。");
                    row.ConstantItem(12);
                    ClosingStep(row, ctx, "3", "季節ごとに読み返す", "環境や心境が変わると、同じ言葉から新しい意味が見えてきます。");
                });

                column.Item().PaddingTop(15).Text("鑑定士メモ").FontSize(11.5f).Bold().FontColor(p.Navy);
                // A fixed 62pt-high washi box gives the practitioner space to write notes on the
                // printed page.
                column.Item().PaddingTop(5).Height(62).Border(.8f).BorderColor(p.Line).Background(p.Washi).Padding(9)
                    .Text("ご相談時にお伝えした補足や、次回確認したいことをご記入ください。")
                    .FontSize(8.7f).FontColor(p.SubInk);

                column.Item().PaddingTop(14).Text("振り返りのための3つの問い").FontSize(11.5f).Bold().FontColor(p.Navy);
                // Each question is drawn with an empty box glyph and a bottom rule.
                foreach (var question in new[] { "いまの自分に最も重なった言葉は何でしたか。", "強みを活かすために、やめてもよい習慣はありますか。", "次に鑑定書を読み返す日を、いつにしますか。" })
                {
                    column.Item().PaddingTop(5).BorderBottom(.7f).BorderColor(p.Line).PaddingBottom(5)
                        .Text("□　" + question).FontSize(9.4f).FontColor(p.Ink);
                }

                column.Item().PaddingTop(12).Text("ご利用にあたって").FontSize(10.5f).Bold().FontColor(p.Enji);
                // The profile disclaimer is followed by a fixed line about copying. If the
                // disclaimer is empty, the text starts with a blank line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(8.5f).LineHeight(1.5f).FontColor(p.SubInk);
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>鑑定士からのメッセージを段落ごとに載せるページ。</summary>
    public static void AddCustomMessagePage(QuestPDF.Infrastructure.IDocumentContainer container, PdfReportContext ctx, string chapter, string title, string body)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, chapter, title, "鑑定士からのメッセージ");
                // CRLF is normalised first, so Windows line endings do not leave stray characters.
                // Entries are trimmed, and empty or whitespace-only lines are dropped.
                var paragraphs = body.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                // No paragraphs means the body was empty or whitespace, so it is printed once as
                // given.
                if (paragraphs.Length == 0)
                {
                    column.Item().PaddingTop(14).Text(body).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                    return;
                }

                foreach (var paragraph in paragraphs)
                {
                    column.Item().PaddingTop(14).Text(paragraph).FontSize(10.2f).LineHeight(1.62f).FontColor(p.Ink);
                }
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>目次ページ。entries：符号・見出し・説明の3列。未指定時は標準構成の目次。</summary>
    public static void AddTableOfContentsPage(
        QuestPDF.Infrastructure.IDocumentContainer container,
        PdfReportContext ctx,
        string chapter = "02",
        (string Chapter, string Title, string Description)[]? entries = null)
    {
        var p = ctx.Palette;
        // A null entries argument falls back to StandardTableOfContents. An empty array gives a
        // table with no rows.
        var tocEntries = entries ?? StandardTableOfContents;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, chapter, "目次", "この鑑定書の構成");
                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(48);
                        c.ConstantColumn(170);
                        c.RelativeColumn();
                    });
                    // The table has no header row. Rows alternate white and washi, starting with
                    // white.
                    for (var i = 0; i < tocEntries.Length; i++)
                    {
                        var (chapterNo, tocTitle, desc) = tocEntries[i];
                        var rowBg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(7)
                            .Text(chapterNo).FontSize(11).Bold().FontColor(p.Navy);
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(7)
                            .Text(tocTitle).FontSize(10).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(rowBg).BorderBottom(.8f).BorderColor(p.Line).Padding(7)
                            .Text(desc).FontSize(9.3f).FontColor(p.SubInk);
                    }
                });
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// 鑑定書末尾の「付録・星の早見表」：十大主星・十二大従星の標準テーブル。
    /// </summary>
    public static void AddStarGlossaryPages(QuestPDF.Infrastructure.IDocumentContainer container, PdfReportContext ctx, string chapter)
    {
        // Main stars keep the order of ShuseiCatalog.AllStars. Subsidiary stars follow the local
        // JuseiOrder list, so a star missing from that list never appears here.
        var rows = SanmeigakuPro.Core.Services.ShuseiCatalog.AllStars
            .Select(s => (Star: s, Meaning: SanmeigakuPro.Core.Services.ShuseiCatalog.Meaning(s))).ToList();
        var juseiRows = JuseiOrder.Select(s => (Star: s, Meaning: SanmeigakuPro.Core.Services.JuseiCatalog.Meaning(s))).ToList();

        // Two pages are produced, with chapter labels suffixed "-1" and "-2" to the given chapter.
        AddStarGlossaryPage(container, ctx, chapter + "-1", "十大主星（陽占の主星）", "十大主星\u300010星", rows);
        AddStarGlossaryPage(container, ctx, chapter + "-2", "十二大従星（陽占の従星）", "十二大従星\u300012星", juseiRows);
    }

    /// <summary>
    /// Renders one glossary page. The two-column table lists the star name and its meaning with
    /// zebra striping, using the rows in the order given.
    /// </summary>
    private static void AddStarGlossaryPage(
        QuestPDF.Infrastructure.IDocumentContainer container,
        PdfReportContext ctx,
        string pageChapter,
        string subtitle,
        string groupTitle,
        IReadOnlyList<(string Star, string Meaning)> rows)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            page.Content().Column(column =>
            {
                column.AddChapterHeader(ctx, pageChapter, "付録・星の早見表", subtitle);
                column.Item().PaddingTop(10).Text(groupTitle).FontSize(12.5f).Bold().FontColor(p.Navy);
                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(78);
                        c.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        foreach (var title in new[] { "星名", "意味（通説）" })
                        {
                            header.Cell().Background(p.Navy).Padding(6).Text(title)
                                .FontSize(9).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < rows.Count; i++)
                    {
                        var (star, meaning) = rows[i];
                        var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(star).FontSize(10).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(6)
                            .Text(meaning).FontSize(9.3f).LineHeight(1.4f);
                    }
                });
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// An extension method so that any ColumnDescriptor can start with the same six-item block. The
    /// chapter text is free-form, such as "05", "11-2" or "結". Every inner page calls it first, so
    /// changing it changes the top of every page except the cover.
    /// </summary>
    internal static void AddChapterHeader(this ColumnDescriptor column, PdfReportContext ctx, string chapter, string title, string subtitle)
    {
        column.Item().AlignCenter().Text(ReportName).FontSize(8.5f).FontColor(ctx.Palette.Navy);
        column.Item().PaddingTop(4).AlignCenter().Width(140).LineHorizontal(.6f).LineColor(ctx.Palette.Gold);
        column.Item().PaddingTop(5).AlignCenter().Text(chapter).FontSize(25).Bold().FontColor(ctx.Palette.Navy);
        column.Item().PaddingTop(1).AlignCenter().Text(title).FontSize(22).Bold().FontColor(ctx.Palette.Navy);
        column.Item().PaddingTop(3).AlignCenter().Text(subtitle).FontSize(9.5f).FontColor(ctx.Palette.SubInk);
        column.Item().PaddingTop(7).AlignCenter().Width(250).LineHorizontal(.8f).LineColor(ctx.Palette.Gold);
    }

    /// <summary>
    /// The chapter labels are only text; nothing ties them to the pages actually produced.
    /// Reordering or adding pages requires updating this table by hand.
    /// </summary>
    private static readonly (string Chapter, string Title, string Description)[] StandardTableOfContents =
    {
        ("03", "宿命サマリー", "命式の核をひと目で把握する導入ページ"),
        ("04", "基本情報と計算条件", "鑑定に使用した情報と、計算の前提"),
        ("05", "陰占（年月日の干支）", "干支・蔵干・天中殺"),
        ("06", "陽占（人体星図）", "十大主星・十二大従星・エネルギー"),
        ("07", "図解（人体星図・五行・大運曲線）", "命式を図であらためて確認する"),
        ("08", "位相法と判定", "干合・支合・三合・冲刑害破と、守護神・五行・立運"),
        ("09", "高度技法と開運ナビ", "異常干支・宿命中殺・五本能と、開運の指針"),
        ("10", "看命法・宿命分析", "六親・適職・健康・運気の流れ、身強身弱とスケール"),
        ("11", "鑑定本文", "人体星図が物語る性質・才能・運気の読み解き"),
        ("12", "大運", "10年ごとの運勢の流れ"),
        ("13", "年運", "年ごとの運勢の流れ"),
        ("14", "天中殺と運気の見取り図", "今後の天中殺と年運エネルギーを図で見渡す"),
        ("15", "日運カレンダー", "各日の干支と吉凶の目安"),
        ("16", "付録・星の早見表", "十大主星・十二大従星の名称と意味"),
        ("結", "鑑定を日々に活かす", "読み終えた後の使い方")
    };

    /// <summary>十二大従星の早見表での表示順。</summary>
    private static readonly string[] JuseiOrder = { "天貴星", "天恍星", "天南星", "天禄星", "天将星", "天堂星", "天胡星", "天極星", "天庫星", "天馳星", "天報星", "天印星" };

    /// <summary>鑑定本文から拾える記述が目標件数に満たない場合に補う定型文。</summary>
    private static readonly string[] GenericInsightFillers =
    {
        "詳しい意味と活かし方は、続く鑑定本文で丁寧に読み解きます。",
        "命式全体の組み合わせと合わせて読むと、より立体的に見えてきます。",
        "運気の流れと重ね合わせることで、意味合いがより鮮明になります。"
    };

    /// <summary>
    /// This overload adds an item to a column. The IContainer overload below serves places that go
    /// through Element.
    /// </summary>
    private static void AddMiniHeading(ColumnDescriptor column, PdfReportContext ctx, string title)
    {
        column.Item().AlignCenter().Text(title).FontSize(12).Bold().FontColor(ctx.Palette.Navy);
    }

    private static void AddMiniHeading(IContainer container, PdfReportContext ctx, string title)
    {
        container.AlignCenter().Text(title).FontSize(12).Bold().FontColor(ctx.Palette.Navy);
    }

    /// <summary>
    /// Draws a column with a 2pt top border in the accent colour and a centred title. Each item is
    /// cut to 70 characters and prefixed with a diamond.
    /// </summary>
    private static void InsightColumn(IContainer container, PdfReportContext ctx, string title, IReadOnlyList<string> items, string accent)
    {
        container.BorderTop(2).BorderColor(accent).PaddingTop(8).Column(column =>
        {
            column.Item().AlignCenter().Text(title).FontSize(11.5f).Bold().FontColor(ctx.Palette.Navy);
            foreach (var item in items)
            {
                column.Item().PaddingTop(7).Text("◆ " + Shorten(item, 70))
                    .FontSize(8.8f).LineHeight(1.45f).FontColor(ctx.Palette.Ink);
            }
        });
    }

    /// <summary>
    /// A relative item, so several actions in one row split the width equally. The number sits in a
    /// 20pt square.
    /// </summary>
    private static void AddAction(RowDescriptor row, PdfReportContext ctx, string number, string text)
    {
        row.RelativeItem().BorderTop(1.4f).BorderColor(ctx.Palette.Enji).PaddingTop(7).Row(inner =>
        {
            inner.ConstantItem(20).Height(20).Background(ctx.Palette.Enji).AlignMiddle().AlignCenter()
                .Text(number).FontSize(9).Bold().FontColor(Colors.White);
            inner.ConstantItem(7);
            inner.RelativeItem().Text(text).FontSize(8.8f).SemiBold().FontColor(ctx.Palette.Navy);
        });
    }

    /// <summary>
    /// Draws a card with a gold top border and washi background. The number square is 22pt and the
    /// body text sits below the title row.
    /// </summary>
    private static void ClosingStep(RowDescriptor row, PdfReportContext ctx, string number, string title, string body)
    {
        row.RelativeItem().BorderTop(2).BorderColor(ctx.Palette.Gold).Background(ctx.Palette.Washi).Padding(10).Column(column =>
        {
            column.Item().Row(inner =>
            {
                inner.ConstantItem(22).Height(22).Background(ctx.Palette.Navy).AlignMiddle().AlignCenter()
                    .Text(number).FontSize(10).Bold().FontColor(Colors.White);
                inner.ConstantItem(7);
                inner.RelativeItem().PaddingTop(2).Text(title).FontSize(9.5f).Bold().FontColor(ctx.Palette.Navy);
            });
            column.Item().PaddingTop(7).Text(body).FontSize(8.5f).LineHeight(1.45f).FontColor(ctx.Palette.SubInk);
        });
    }

    /// <summary>
    /// A relative item with a navy top rule, holding a title, a subtitle in enji and the body text.
    /// </summary>
    private static void ReadingGuide(RowDescriptor row, PdfReportContext ctx, string title, string subtitle, string body)
    {
        row.RelativeItem().BorderTop(2).BorderColor(ctx.Palette.Navy).PaddingTop(8).Column(column =>
        {
            column.Item().Text(title).FontSize(13).Bold().FontColor(ctx.Palette.Navy);
            column.Item().PaddingTop(2).Text(subtitle).FontSize(9).SemiBold().FontColor(ctx.Palette.Enji);
            column.Item().PaddingTop(7).Text(body).FontSize(8.7f).LineHeight(1.5f).FontColor(ctx.Palette.SubInk);
        });
    }

    /// <summary>
    /// Draws two concentric rings as SVG in the primary layer, with the kanji centred on top in a
    /// second layer, inside a fixed 54pt square.
    /// </summary>
    private static void Seal(IContainer container, PdfPalette p, string kanji)
    {
        var svg = $"<svg viewBox='0 0 100 100' xmlns='http://www.w3.org/2000/svg'><circle cx='50' cy='50' r='45' fill='none' stroke='{p.Enji}' stroke-width='3'/><circle cx='50' cy='50' r='39' fill='none' stroke='{p.Enji}' stroke-width='1'/></svg>";
        container.Width(54).Height(54).Layers(layers =>
        {
            layers.PrimaryLayer().Svg(svg);
            layers.Layer().AlignCenter().AlignMiddle().Text(kanji).FontSize(25).Bold().FontColor(p.Enji);
        });
    }

    /// <summary>
    /// Returns the Value of the first line in list order whose Label contains any key, using
    /// ordinal matching. It returns null only when nothing matches; an empty Value is returned as
    /// it is.
    /// </summary>
    private static string? FindValue(IReadOnlyList<ReadingLineDto> lines, params string[] keys)
    {
        return lines.FirstOrDefault(line => keys.Any(key => line.Label.Contains(key, StringComparison.Ordinal)))?.Value;
    }

    /// <summary>
    /// Display is the raw text shown beside the bar. Percent is the bar weight, already clamped to
    /// a range of 8 to 100.
    /// </summary>
    private sealed record ElementRow(string Element, string Color, string Display, double Percent);

    /// <summary>
    /// Walks the five elements in a fixed order, each with its own bar colour. For each one it
    /// takes the first line that mentions 五行 in Group or Label and whose Label contains the element
    /// character or whose Value starts with it. Elements with no such line are skipped.
    /// </summary>
    private static List<ElementRow> ElementRows(IReadOnlyList<ReadingLineDto> lines)
    {
        var rows = new List<ElementRow>();
        var order = new[] { ("木", "#4F7651"), ("火", "#9A3A3E"), ("土", "#B08534"), ("金", "#777A7D"), ("水", "#334F78") };
        var parsed = new List<(string Element, string Color, string Display, double? Value)>();
        foreach (var (element, color) in order)
        {
            var line = lines.FirstOrDefault(x => (x.Group.Contains("五行", StringComparison.Ordinal) || x.Label.Contains("五行", StringComparison.Ordinal))
                && (x.Label.Contains(element, StringComparison.Ordinal) || x.Value.StartsWith(element, StringComparison.Ordinal)));
            if (line is null)
            {
                continue;
            }

            // Value is preferred, and Note is used when Value is blank. Only the first signed
            // decimal number in that text is parsed. Text without a number gives a null value, but
            // the text is still displayed.
            var raw = string.IsNullOrWhiteSpace(line.Value) ? line.Note : line.Value;
            var numberText = Regex.Match(raw ?? string.Empty, @"-?\d+(?:\.\d+)?").Value;
            parsed.Add((element, color, raw ?? "―", double.TryParse(numberText, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : null));
        }

        if (parsed.Count == 0)
        {
            return rows;
        }

        // Bars are scaled against the largest absolute value. For example, values 3, 1 and −2 give
        // a maximum of 3, so the bars are 100, 33.3 and 66.7, and any bar under 8 is raised to 8.
        // Rows without a number get a fixed 45.
        var maxAbsolute = parsed.Where(x => x.Value.HasValue).Select(x => Math.Abs(x.Value!.Value)).DefaultIfEmpty(1).Max();
        foreach (var item in parsed)
        {
            rows.Add(new ElementRow(
                item.Element,
                item.Color,
                item.Display,
                item.Value.HasValue ? Math.Clamp(Math.Abs(item.Value.Value) / maxAbsolute * 100, 8, 100) : 45));
        }

        return rows;
    }

    /// <summary>
    /// Candidates from sections come first: the first sentence of each section whose heading
    /// contains a key. Then come lines whose Label or Group contains a key, using Note or else
    /// "Label: Value". Blanks and duplicates are removed and the list is cut to count. A blank
    /// section body still contributes, because FirstSentence returns its fallback sentence for
    /// blank text.
    /// </summary>
    private static IReadOnlyList<string> SelectInsights(string readingText, IReadOnlyList<ReadingLineDto> lines, string[] keys, int count)
    {
        var fromSections = PdfReportComponents.SplitReadingTextOrdered(readingText)
            .Where(s => keys.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
            .Select(s => FirstSentence(s.Body));
        var fromLines = lines.Where(l => keys.Any(k => l.Label.Contains(k, StringComparison.Ordinal) || l.Group.Contains(k, StringComparison.Ordinal)))
            .Select(l => string.IsNullOrWhiteSpace(l.Note) ? $"{l.Label}: {l.Value}" : l.Note);
        var picked = fromSections
            .Concat(fromLines)
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Distinct()
            .Take(count)
            .ToList();

        // Fills remaining slots with stock sentences not already picked. For example, with count 3
        // and one text found, the result is that text plus the first two fillers.
        foreach (var filler in GenericInsightFillers)
        {
            if (picked.Count >= count)
            {
                break;
            }

            if (!picked.Contains(filler))
            {
                picked.Add(filler);
            }
        }

        // 定型文だけでは足りない場合は、最後の定型文を繰り返して目標件数まで補う。
        while (picked.Count < count)
        {
            picked.Add(GenericInsightFillers[^1]);
        }

        return picked;
    }

    /// <summary>人向けの記載（「。」を含む案内文）か、略号かステータスだけの行かを判定する。</summary>
    private static bool IsReadableNote(string? note)
    {
        if (string.IsNullOrWhiteSpace(note))
        {
            return false;
        }

        var trimmed = note.Trim();
        if (trimmed.Contains('。'))
        {
            return true;
        }

        if (trimmed.StartsWith("干支番号", StringComparison.Ordinal) || trimmed.StartsWith("蔵干", StringComparison.Ordinal))
        {
            return false;
        }

        return trimmed.Length >= 20;
    }

    /// <summary>「。！？」または改行で文を分け、maxChars 以内ごとの節に分割する。</summary>
    private static IEnumerable<(string Heading, string Body)> SplitSection(string heading, string body, int maxChars)
    {
        var text = body.Replace("\r\n", "\n").Trim();
        if (text.Length <= maxChars)
        {
            yield return (heading, text);
            yield break;
        }

        var sentences = Regex.Split(text, @"(?<=[。！？])|\n+")
            .Where(x => !string.IsNullOrWhiteSpace(x))
            .Select(x => x.Trim())
            .ToList();
        var buffer = new List<string>();
        var length = 0;
        var index = 0;
        // Sentences are packed greedily. For example, with maxChars 420, sentences of 200, 150 and
        // 100 characters give 350 characters under the original heading, then 100 characters under
        // the heading with the continuation suffix. Pieces are joined with no separator, so former
        // line breaks vanish.
        foreach (var part in sentences)
        {
            if (buffer.Count > 0 && length + part.Length > maxChars)
            {
                yield return (index == 0 ? heading : heading + "（続き）", string.Join("", buffer));
                index++;
                buffer.Clear();
                length = 0;
            }

            buffer.Add(part);
            length += part.Length;
        }

        if (buffer.Count > 0)
        {
            yield return (index == 0 ? heading : heading + "（続き）", string.Join("", buffer));
        }
    }

    /// <summary>鑑定本文の「総合」を含む節（なければ先頭の節）から先頭文を取り出す。</summary>
    private static string? FirstMeaningfulSentenceRaw(string text)
    {
        var sections = PdfReportComponents.SplitReadingTextOrdered(text);
        var integrated = sections.FirstOrDefault(s => s.Heading.Contains("総合", StringComparison.Ordinal));
        if (!string.IsNullOrWhiteSpace(integrated.Body))
        {
            return FirstSentence(integrated.Body);
        }

        return sections.Count > 0 ? FirstSentence(sections[0].Body) : null;
    }

    /// <summary>
    /// The same sentence, cut to 72 characters, for display on the summary page and as the closing
    /// fallback.
    /// </summary>
    private static string? FirstMeaningfulSentence(string text)
    {
        var sentence = FirstMeaningfulSentenceRaw(text);
        return sentence is null ? null : Shorten(sentence, 72);
    }

    /// <summary>
    /// 結び（この鑑定書の使い方）に添える引用文を、鑑定本文の「開運の指針」冒頭から取得する。
    /// なければ「総合所見」の2文目、それもなければ総合所見の先頭文へフォールバックする。
    /// </summary>
    private static string ClosingQuote(string readingText)
    {
        var sections = PdfReportComponents.SplitReadingTextOrdered(readingText);
        var fortune = sections.FirstOrDefault(s => s.Heading.Contains("開運の指針", StringComparison.Ordinal));
        if (!string.IsNullOrWhiteSpace(fortune.Body))
        {
            return Shorten(FirstSentence(fortune.Body), 105);
        }

        var integrated = sections.FirstOrDefault(s => s.Heading.Contains("総合", StringComparison.Ordinal));
        if (!string.IsNullOrWhiteSpace(integrated.Body))
        {
            var second = SecondSentence(integrated.Body);
            if (!string.IsNullOrWhiteSpace(second))
            {
                return Shorten(second, 105);
            }
        }

        return FirstMeaningfulSentence(readingText) ?? "鑑定結果は、日々の選択を整えるための参考としてご活用ください。";
    }

    /// <summary>
    /// Whitespace runs, including line breaks, are collapsed to single spaces. The text is then cut
    /// just after the first 。, ！ or ？, keeping the mark. For example, "A。B。" gives "A。". With no
    /// such mark the whole normalised text is returned. Blank input gives the fixed encouragement
    /// sentence, never null.
    /// </summary>
    private static string FirstSentence(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "鑑定結果を日々の選択に活かしていきましょう。";
        }

        var normalized = Regex.Replace(text.Trim(), @"\s+", " ");
        var index = normalized.IndexOfAny(new[] { '。', '！', '？', '\n' });
        return index < 0 ? normalized : normalized[..(index + 1)];
    }

    /// <summary>先頭の一文目を取り出した残りから、さらに次の一文（2文目）を返す。無ければ null。</summary>
    private static string? SecondSentence(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var normalized = Regex.Replace(text.Trim(), @"\s+", " ");
        var firstEnd = normalized.IndexOfAny(new[] { '。', '！', '？', '\n' });
        if (firstEnd < 0 || firstEnd + 1 >= normalized.Length)
        {
            return null;
        }

        var rest = normalized[(firstEnd + 1)..].TrimStart();
        if (rest.Length == 0)
        {
            return null;
        }

        var secondEnd = rest.IndexOfAny(new[] { '。', '！', '？', '\n' });
        return secondEnd < 0 ? rest : rest[..(secondEnd + 1)];
    }

    /// <summary>
    /// Text longer than max keeps its first max characters, with trailing whitespace trimmed, and
    /// gains an ellipsis, so the result can be max + 1 characters long. Blank, null or short text
    /// is returned unchanged.
    /// </summary>
    private static string Shorten(string? text, int max)
    {
        return !string.IsNullOrWhiteSpace(text) && text.Length > max ? text[..max].TrimEnd() + "…" : text!;
    }

    /// <summary>
    /// The stroke colour is interpolated straight into the SVG attributes, so callers must pass a
    /// plain colour string. This draws two rings crossed by four diameters.
    /// </summary>
    private static string BranchWheelSvg(string stroke)
    {
        return $"<svg viewBox='0 0 120 120' xmlns='http://www.w3.org/2000/svg'><circle cx='60' cy='60' r='49' fill='none' stroke='{stroke}' stroke-width='1'/><circle cx='60' cy='60' r='34' fill='none' stroke='{stroke}' stroke-width='0.7'/><path d='M60 11V109M11 60H109M25 25L95 95M95 25L25 95' fill='none' stroke='{stroke}' stroke-width='0.7'/></svg>";
    }

    /// <summary>
    /// Draws a ring around an eight-pointed outline star, in the given stroke colour.
    /// </summary>
    private static string CompassSvg(string stroke)
    {
        return $"<svg viewBox='0 0 100 100' xmlns='http://www.w3.org/2000/svg'><circle cx='50' cy='50' r='42' fill='none' stroke='{stroke}' stroke-width='2'/><path d='M50 8L58 42L92 50L58 58L50 92L42 58L8 50L42 42Z' fill='none' stroke='{stroke}' stroke-width='2'/></svg>";
    }

    /// <summary>
    /// Draws a stick figure with five small circles, sized to the 105pt side slots of the cover
    /// header.
    /// </summary>
    private static string HumanChartSvg(string stroke)
    {
        return $"<svg viewBox='0 0 120 120' xmlns='http://www.w3.org/2000/svg'><circle cx='60' cy='17' r='8' fill='none' stroke='{stroke}'/><path d='M60 25V81M60 38L31 53M60 38L89 53M60 81L40 108M60 81L80 108' fill='none' stroke='{stroke}'/><circle cx='60' cy='45' r='5' fill='none' stroke='{stroke}'/><circle cx='31' cy='53' r='5' fill='none' stroke='{stroke}'/><circle cx='89' cy='53' r='5' fill='none' stroke='{stroke}'/><circle cx='60' cy='75' r='5' fill='none' stroke='{stroke}'/></svg>";
    }
}
