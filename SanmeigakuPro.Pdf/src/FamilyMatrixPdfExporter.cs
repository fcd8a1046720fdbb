/*
 * Validates a family request, computes every unordered member pair's compatibility once, builds
 * each member's annual fortune range from the current year, and writes a QuestPDF document to
 * disk. Export is the only entry point. It checks inputs, prepares the output folder and fonts,
 * and folds branding and theme into one PdfReportContext that every page builder shares. The
 * precomputed pair list feeds both the matrix page and the detail page, so each pair is analyzed
 * only once. Pages appear in the order the builders are called inside Document.Create. The written
 * file is then reopened to measure its size and count its pages for the result.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 家族相性マトリクス鑑定書（3〜6名）のPDFを組む。
///
/// 構成: 表紙 / メンバー一覧 / 相性マトリクス一覧 / ペア詳細 / 家族の天中殺カレンダー / 結び。
/// </summary>
public sealed class FamilyMatrixPdfExporter : IFamilyMatrixPdfExporter
{
    /// <summary>
    /// Font files registered under the single family name FontName, looked up in resources/fonts
    /// under the application base directory on every export.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    ];

    /// <summary>
    /// Family name that page text is set in through ctx; it must match the name passed to
    /// PdfFonts.EnsureRegistered or text would not use the bundled files.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    /// <summary>
    /// Number of consecutive years requested per member, starting at the current calendar year;
    /// with 12 and a current year of Y, the calendar covers Y through Y+11.
    /// </summary>
    private const int TimelineYears = 12;
    /// <summary>
    /// Cap on pair detail blocks. With the validated maximum of six members there are 6×5/2 = 15
    /// pairs, exactly this value.
    /// </summary>
    private const int MaxPairDetails = 15;

    /// <summary>
    /// Used only to build the annual fortune ranges; pair compatibility comes from the static
    /// CompatibilityAnalyzer instead.
    /// </summary>
    private readonly ISanmeigakuCalculationEngine calculationEngine;

    public FamilyMatrixPdfExporter(ISanmeigakuCalculationEngine engine)
    {
        calculationEngine = engine;
    }

    public FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request)
    {
        // All validation runs before any directory, font or file work, so a rejected request
        // leaves nothing on disk.
        if (string.IsNullOrWhiteSpace(request.FamilyName))
        {
            throw new ArgumentException("Family name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // Accepts 3 to 6 members inclusive; 2 or 7 members throw here, and the message reports the
        // count actually given.
        if (request.Members.Count is < 3 or > 6)
        {
            throw new ArgumentOutOfRangeException(nameof(request), $"家族相性マトリクスは{3}〜{6}名に対応しています（{request.Members.Count}名が指定されました）。");
        }

        // Ensures the target folder exists before GeneratePdf writes to it; an existing folder is
        // left as is.
        Directory.CreateDirectory(request.OutputDirectory);
        // Font registration has to precede document generation so the text style named FontName
        // resolves to the bundled files.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null profile falls back to the default branding; the theme is resolved from the
        // request's id and both go into ctx.
        var profile = request.Profile ?? SanmeiBranding.DefaultProfile;
        var theme = SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId);
        // One context object is passed to every page builder; the trial flag together with the
        // watermark and paywall heading strings is handled inside PdfReportComponents.
        var ctx = new PdfReportContext(
            profile,
            request.IsTrial,
            FontName,
            theme,
            TrialWatermarkText: "体験版　SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        var members = request.Members;
        var pairs = BuildPairs(members);
        // The void label comes from the first member's chart and is used in every heading; the
        // member check guarantees index 0 exists.
        var voidLabel = members[0].Chart.Profile.VoidLabel;
        // Read once so the fortune ranges, the calendar heading and the column years all start at
        // the same year.
        var currentYear = DateTime.Now.Year;

        // 家族の年間運勢の推移（天中殺カレンダー用）。
        List<(string Name, IReadOnlyList<AnnualFortune> Timeline)> timelines =
            members.Select(m => (m.DisplayName, calculationEngine.BuildAnnualFortuneRange(m.Chart, currentYear, TimelineYears))).ToList();

        // The six builders add page groups in this fixed order: cover, members, matrix, pair
        // details, calendar, closing.
        var doc = Document.Create(container =>
        {
            AddCoverPage(container, ctx, request.FamilyName, members);
            AddMemberOverviewPage(container, ctx, members, voidLabel);
            AddMatrixPage(container, ctx, members, pairs);
            // Adds a single QuestPDF page whose column flows, so it may span several physical
            // pages when many pairs are shown.
            AddPairDetailPages(container, ctx, pairs);
            AddTenchusatsuTimelinePage(container, ctx, timelines, currentYear, voidLabel);
            AddClosingPage(container, ctx, request.FamilyName);
        });

        // The name combines the family name, a timestamp to the second and a fixed suffix, and the
        // whole string is passed through MakeSafeFileName.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.FamilyName}_{DateTime.Now:yyyyMMdd_HHmmss}_家族相性マトリクス.pdf");
        var path = Path.Combine(request.OutputDirectory, fileName);
        doc.GeneratePdf(path);

        // Pages are counted from the written file because flowing content decides the physical
        // page count only at generation time.
        var pageCount = PdfPageCounter.Count(path);
        var fileSize = new FileInfo(path).Length;
        // The result carries the path, byte size, page count, pair count, creation time and a
        // message naming the member and pair counts.
        return new FamilyMatrixPdfResult(path, fileSize, pageCount, pairs.Count, DateTimeOffset.Now, $"家族相性マトリクスPDF（{members.Count}名・{pairs.Count}組）を作成しました。");
    }

    // --- ペア計算 ---

    private sealed record MemberPair(int IndexA, int IndexB, FamilyMatrixMember A, FamilyMatrixMember B, CompatibilityResult Result);

    /// <summary>
    /// The inner loop starts at i+1, so each unordered pair appears once with IndexA &lt; IndexB.
    /// Three members give (0,1),(0,2),(1,2); six members give 15 pairs, and this order is the order
    /// of the detail blocks.
    /// </summary>
    private static List<MemberPair> BuildPairs(IReadOnlyList<FamilyMatrixMember> members)
    {
        var pairs = new List<MemberPair>();
        for (var i = 0; i < members.Count; i++)
        {
            for (var j = i + 1; j < members.Count; j++)
            {
                var result = CompatibilityAnalyzer.Analyze(members[i].Chart, members[j].Chart);
                pairs.Add(new MemberPair(i, j, members[i], members[j], result));
            }
        }

        return pairs;
    }

    /// <summary>
    /// Finds the theme named 総合 and maps its grade to a symbol; for example 普通 gives △. A missing
    /// theme yields an empty grade, which falls to ▲ like any unrecognized grade.
    /// </summary>
    private static string GradeSymbol(CompatibilityResult result)
    {
        var grade = result.Themes.FirstOrDefault(t => t.Theme == "総合")?.Grade ?? "";
        return grade switch
        {
            "良好" => "◎",
            "おおむね良好" => "○",
            "普通" => "△",
            _ => "▲"
        };
    }

    // --- ページ描画 ---

    private static void AddCoverPage(IDocumentContainer container, PdfReportContext ctx, string familyName, IReadOnlyList<FamilyMatrixMember> members)
    {
        // Cover page: heading, a numbered member table with birth dates, an explanatory panel and
        // the creation date.
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "家族相性マトリクス鑑定書", $"{familyName} 様　ご家族・親しいご関係にある{members.Count}名の相性を一覧できる鑑定書");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(30);
                        columns.RelativeColumn();
                        columns.ConstantColumn(120);
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "No", "お名前", "生年月日" })
                        {
                            header.Cell().Background(p.Navy).Padding(6).Text(label).FontColor(Colors.White).FontSize(9.5f).SemiBold();
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        var member = members[i];
                        // Odd rows take the palette's Washi fill and even rows are white, so row 0
                        // is white.
                        var fill = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(6).Text((i + 1).ToString()).FontSize(10);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(6).Text(member.DisplayName).FontSize(11).SemiBold().FontColor(p.Navy);
                        // The date uses unpadded month and day, so 7 March 1985 prints as
                        // 1985年3月7日.
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(6).Text(member.Chart.Input.BirthDate.ToString("yyyy年M月d日")).FontSize(10);
                    }
                });

                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                    .Text("本書は、ご家族や親しいご関係にある皆さまの間柄を、算命学の相性鑑定でまとめてご覧いただくための資料です。" +
                        "どなたかを評価したり比較したりするものではなく、お互いの持ち味を知り、日々の関わり方を見つめ直すヒントとしてご活用ください。")
                    .FontSize(9.8f)
                    .LineHeight(1.6f);

                // Prints today's local date, read separately from the timestamp used in the file
                // name.
                column.Item().PaddingTop(12).Text($"作成日　{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Member overview: one row per member with the three pillars, Genmei and void group; the name
    /// and group columns share leftover width and the others are fixed.
    /// </summary>
    private static void AddMemberOverviewPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<FamilyMatrixMember> members, string voidLabel)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "メンバー一覧", $"各人の三柱（年柱・月柱・日柱）・元命・{voidLabel}グループ");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.RelativeColumn(1.3f);
                        columns.ConstantColumn(50);
                        columns.ConstantColumn(50);
                        columns.ConstantColumn(50);
                        columns.ConstantColumn(60);
                        columns.RelativeColumn(1.1f);
                    });
                    table.Header(header =>
                    {
                        foreach (var label in new[] { "お名前", "年柱", "月柱", "日柱", "元命", $"{voidLabel}グループ" })
                        {
                            header.Cell().Background(p.Navy).Padding(5).Text(label).FontColor(Colors.White).FontSize(8.8f).SemiBold();
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        var chart = members[i].Chart;
                        var fill = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(members[i].DisplayName).FontSize(9.6f).SemiBold().FontColor(p.Navy);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(chart.YearPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(chart.MonthPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(chart.DayPillar.Pillar.Kanji).FontSize(9.4f);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(chart.Genmei).FontSize(9.4f);
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(chart.Tenchusatsu.GroupName).FontSize(9).FontColor(p.SubInk);
                    }
                });
                column.Item().PaddingTop(10).Text($"※ 元命は月支の蔵干から導く、その人の本質を表す星です。{voidLabel}グループは生年月日から一意に決まる宿命的な巡りの区分です。")
                    .FontSize(8.4f)
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Matrix page: an n×n grid whose cells hold each pair's overall symbol, with a dash on the
    /// diagonal.
    /// </summary>
    private static void AddMatrixPage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<FamilyMatrixMember> members, IReadOnlyList<MemberPair> pairs)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "相性マトリクス", "総合評価　◎良好・○おおむね良好・△普通・▲要調整（対角線は該当なしの―）");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(78);
                        // Adds one equal relative column per member after the fixed 78-point label
                        // column; six members split the remaining width six ways.
                        foreach (var _ in members) columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        // The empty corner cell keeps the header aligned with the row-label
                        // column.
                        header.Cell().Background(p.Navy).Padding(5).Text("").FontSize(8.6f).FontColor(Colors.White);
                        foreach (var member in members)
                        {
                            header.Cell().Background(p.Navy).Padding(4).AlignCenter().Text(member.DisplayName).FontSize(8).SemiBold().FontColor(Colors.White);
                        }
                    });
                    for (var i = 0; i < members.Count; i++)
                    {
                        var fill = i % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(members[i].DisplayName).FontSize(9).SemiBold().FontColor(p.Navy);
                        for (var j = 0; j < members.Count; j++)
                        {
                            if (i == j)
                            {
                                table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).AlignCenter().Text("―").FontSize(11).FontColor(p.SubInk);
                            }
                            else
                            {
                                // Pairs are stored only with IndexA < IndexB, so both orders are
                                // checked; cells (i,j) and (j,i) therefore show the same symbol.
                                // BuildPairs covers every i ≠ j, so a match exists for every
                                // off-diagonal cell.
                                var pair = pairs.First(pr =>
                                    (pr.IndexA == i && pr.IndexB == j) || (pr.IndexA == j && pr.IndexB == i));
                                table.Cell().Background(fill).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).AlignCenter().Text(GradeSymbol(pair.Result)).FontSize(13).Bold().FontColor(p.Navy);
                            }
                        }
                    }
                });
                column.Item().PaddingTop(10).Text("※ 評価記号は既存の1対1相性鑑定（総合スコア）の区分をそのまま用いています。優劣ではなく、関わり方の目安としてご覧ください。")
                    .FontSize(8.6f)
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Pair details: up to MaxPairDetails blocks in BuildPairs order, each with names, symbol and
    /// score, relations, a theme table, a one-line summary and an optional premium note.
    /// </summary>
    private static void AddPairDetailPages(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<MemberPair> pairs)
    {
        var p = ctx.Palette;
        var shown = pairs.Take(MaxPairDetails).ToList();
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "ペア別　相性の詳しい所見", $"{shown.Count}組・成立している関係／分野別評価／ひとこと所見");
                foreach (var pair in shown)
                {
                    // ShowEntire keeps each pair block whole on one physical page and moves it to
                    // the next page instead of splitting it.
                    column.Item().PaddingTop(14).ShowEntire().Column(block =>
                    {
                        block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8).Row(row =>
                        {
                            row.RelativeItem(1f).Text($"{pair.A.DisplayName}　×　{pair.B.DisplayName}").FontSize(12).Bold().FontColor(p.Navy);
                            row.AutoItem().Text($"{GradeSymbol(pair.Result)}　{pair.Result.TotalScore}点").FontSize(12).Bold().FontColor(p.Enji);
                        });

                        // Shows at most the first three relations as Category：Relation joined by
                        // ／, or a fixed sentence when there are none.
                        var relations = pair.Result.Relations.Count == 0
                            ? "際立った合・冲はありません。"
                            : string.Join("／", pair.Result.Relations.Take(3).Select(r => $"{r.Category}：{r.Relation}"));
                        block.Item().PaddingTop(5).Text("成立している関係　" + relations).FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);

                        block.Item().PaddingTop(6).Table(table =>
                        {
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn(76);
                                columns.ConstantColumn(56);
                                columns.RelativeColumn();
                            });
                            // One row per theme in the result, including the 総合 theme that also
                            // drives the symbol.
                            foreach (var theme in pair.Result.Themes)
                            {
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).Text(theme.Theme).FontSize(8.6f).SemiBold();
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).AlignCenter().Text(theme.Grade).FontSize(8.2f).FontColor(p.Navy);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(3).Text(theme.Comment).FontSize(8.2f).FontColor(p.SubInk);
                            }
                        });

                        block.Item().PaddingTop(6).Text("ひとこと　" + FirstLine(pair.Result.Summary)).FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);

                        // The premium note is added only when the library is enabled and has an
                        // entry for the two members' Genmei values, looked up in A-then-B order.
                        if (PremiumReadingLibrary.Enabled)
                        {
                            var entry = PremiumReadingLibrary.FindCompatibilityPair(pair.A.Chart.Genmei, pair.B.Chart.Genmei);
                            if (entry is not null)
                            {
                                block.Item().PaddingTop(4).Text("中心星の相性　" + FirstTwoSentences(entry.Body)).FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
                            }
                        }
                    });
                }
                // The overflow note is added only when there are more pairs than MaxPairDetails;
                // the matrix still shows every pair.
                if (pairs.Count > MaxPairDetails)
                {
                    column.Item().PaddingTop(12).Text($"※ 組み合わせが多いため、ペア詳細は{MaxPairDetails}組まで掲載しています。全体のご関係は前ページの相性マトリクスをご覧ください。")
                        .FontSize(8.4f)
                        .FontColor(p.SubInk);
                }
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Normalizes CRLF to LF and keeps the text before the first newline: "A\r\nB" gives "A". When
    /// that first line is blank, as in "\nB", the whole summary is returned.
    /// </summary>
    private static string FirstLine(string summary)
    {
        var line = summary.Replace("\r\n", "\n").Split('\n').FirstOrDefault();
        return string.IsNullOrWhiteSpace(line) ? summary : line;
    }

    /// <summary>
    /// Splits on 。, drops blank pieces, keeps two and re-appends 。 after trimming: "甲。乙。丙" gives
    /// "甲。乙。". Text without 。 gains one ("abc" gives "abc。"); if nothing remains, the body is
    /// returned unchanged.
    /// </summary>
    private static string FirstTwoSentences(string body)
    {
        var sentences = body.Split('。').Where(s => !string.IsNullOrWhiteSpace(s)).Take(2).Select(s => s.Trim() + "。");
        var joined = string.Concat(sentences);
        return string.IsNullOrWhiteSpace(joined) ? body : joined;
    }

    /// <summary>
    /// Calendar page: one row per member and one column per year, with ● in that member's void
    /// years.
    /// </summary>
    private static void AddTenchusatsuTimelinePage(IDocumentContainer container, PdfReportContext ctx, IReadOnlyList<(string Name, IReadOnlyList<AnnualFortune> Timeline)> timelines, int currentYear, string voidLabel)
    {
        var p = ctx.Palette;
        // 各メンバーの年連続が共通の開始年・共通の年数である前提で列を決める。
        var years = timelines.Count > 0 ? timelines[0].Timeline.Count : TimelineYears;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, $"家族の{voidLabel}カレンダー", $"{currentYear}年から{years}年間・誰がいつ{voidLabel}かをまとめて確認できる一覧（●が該当年）");
                column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(86);
                        for (var i = 0; i < years; i++) columns.RelativeColumn();
                    });
                    table.Header(header =>
                    {
                        header.Cell().Background(p.Navy).Padding(4).Text("お名前").FontColor(Colors.White).FontSize(7.8f).SemiBold();
                        for (var i = 0; i < years; i++)
                        {
                            // Year labels are computed as currentYear + i rather than read from
                            // the fortune entries.
                            header.Cell().Background(p.Navy).Padding(3).AlignCenter().Text((currentYear + i).ToString()).FontColor(Colors.White).FontSize(7);
                        }
                    });
                    for (var r = 0; r < timelines.Count; r++)
                    {
                        var fill = r % 2 == 1 ? p.Washi : "#FFFFFF";
                        table.Cell().Background(fill).BorderBottom(0.6f).BorderColor(p.Line).Padding(4).Text(timelines[r].Name).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                        foreach (var fortune in timelines[r].Timeline)
                        {
                            // Every year gets a cell, empty when the year is not a void year, so
                            // each row fills the same columns as the header.
                            table.Cell().Background(fill).BorderBottom(0.6f).BorderColor(p.Line).Padding(3).AlignCenter()
                                .Text(fortune.IsTenchusatsu ? "●" : "").FontSize(9).FontColor(p.Enji);
                        }
                    }
                });
                column.Item().PaddingTop(8).Text($"※ {voidLabel}の年は行動を控える年ではなく、力を蓄え、内面と向き合う時期とされています。ご家族どうしで重なる年・重ならない年を知り、お互いを労わり合う参考にしてください。")
                    .FontSize(8.4f)
                    .FontColor(p.SubInk);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Closing page: a heading with no subtitle, a fixed message with the family name, and a
    /// disclaimer section.
    /// </summary>
    private static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string familyName)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "結び・ご利用にあたって", null);
                column.Item().PaddingTop(12).Text($"{familyName} 様のご家族・親しいご関係にある皆さまが、それぞれの持ち味を知り、日々の関わり方を見つめ直すきっかけになれば幸いです。本書の評価は優劣を示すものではなく、お互いを理解し合うためのヒントとしてご活用ください。")
                    .FontSize(10.5f)
                    .LineHeight(1.65f);
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile's disclaimer is followed, after a newline, by a fixed line about
                // reproduction.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
