/*
 * Builds a two-part teaching PDF with QuestPDF and saves it to the requested folder. Export checks
 * the request, registers the bundled fonts, and builds one shared report context that every page
 * builder uses for fonts, palette, footer and trial marking. It then composes the student half
 * (answers blanked) and the teacher half (answers shown), with the same page builders called twice
 * and switched by a reveal flag. The page count and file size are read back from the saved file
 * for the result.
 */
using FortuneKit.Domain;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 講師キットPDF出力の QuestPDF 実装。
/// 受講生用（答えを伏せた穴埋めシート）と講師用（解答入り）を
/// それぞれ「表紙・作業シートページ・ヒントページ・練習問題ページ」で構成する。
/// </summary>
public sealed class LecturerKitPdfExporter : ILecturerKitPdfExporter
{
    /// <summary>
    /// Family name under which the bundled font files are registered; the report context passes it
    /// to every page.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    /// <summary>
    /// Printed at the foot of both cover pages, so the student and teacher halves carry the same
    /// usage note.
    /// </summary>
    private const string UsageNote = "※ 本教材は受講生への配布可。教材そのものの転売はご遠慮ください。";

    /// <summary>
    /// Three weights registered under one family, so the SemiBold() and Bold styles used below
    /// resolve to real font files.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    [
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf",
    ];

    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        // Only the output directory and the pillar fields are required; the other field lists may
        // be empty and the tenchusatsu field may be null.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        if (request.PillarFields.Count == 0)
        {
            throw new ArgumentException("Pillar fields are required.", nameof(request));
        }

        // Creating an existing directory is a no-op, so repeated exports into one folder need no
        // extra check.
        Directory.CreateDirectory(request.OutputDirectory);
        var fontDirectory = Path.Combine(AppContext.BaseDirectory, "resources", "fonts");
        // Registration must happen before the document is built, because every text style refers
        // to this font family.
        PdfFonts.EnsureRegistered(FontName, fontDirectory, BundledFontFiles);

        var ctx = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            ReportDesignThemes.Resolve(null),
            TrialWatermarkText: "体験版\u3000SAMPLE",
            TrialPrefix: "【体験版・SAMPLE】 ");

        // Any scope other than the two named values falls to the last label, so a new enum member
        // would be printed as the full range.
        var scopeLabel = request.Scope switch
        {
            LecturerKitScope.InsenOnly => "陰占のみ",
            LecturerKitScope.ThroughYousen => "陽占まで",
            _ => "全部",
        };
        // Every level other than Intermediate gets the beginner label; the cover page later compares
        // against this exact string.
        var levelLabel = request.Level == LecturerKitLevel.Intermediate ? "中級" : "初級";
        // Counts masked cells across all sections; a null tenchusatsu field adds 0. Example: 3
        // masked pillar cells, 2 jintai, 0 jusei and a masked tenchusatsu give 6.
        var maskedCount = request.PillarFields.Count(f => f.IsMasked)
            + request.JintaiFields.Count(f => f.IsMasked)
            + request.JuseiFields.Count(f => f.IsMasked)
            + (request.TenchusatsuField?.IsMasked == true ? 1 : 0);

        var document = Document.Create(container =>
        {
            // 受講生用（伏せた側）→ 講師用（開いた側）の順。揃えて印刷・配布できる2セット。
            AddCoverPage(container, ctx, request, scopeLabel, levelLabel, maskedCount, isAnswerHalf: false);
            // The student half passes reveal false, so masked answers, formulas, correct-choice
            // marks and quiz explanations stay hidden.
            AddFieldsPage(container, ctx, request, reveal: false);
            AddHintPage(container, ctx, request, reveal: false);
            AddQuizPage(container, ctx, request, reveal: false);

            // The teacher half repeats the same four builders with reveal true, so both halves
            // keep identical layout and order.
            AddCoverPage(container, ctx, request, scopeLabel, levelLabel, maskedCount, isAnswerHalf: true);
            AddFieldsPage(container, ctx, request, reveal: true);
            AddHintPage(container, ctx, request, reveal: true);
            AddQuizPage(container, ctx, request, reveal: true);
        });

        // The timestamp runs to the second, so repeated exports with the same labels normally get
        // distinct names.
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"{request.MaterialLabel}_{request.Birth:yyyyMMdd}_{scopeLabel}_{levelLabel}_{DateTime.Now:yyyyMMdd_HHmmss}_講師キット.pdf");
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(filePath);

        // The count is read from the saved file rather than worked out, because a fields page or a
        // long hint or quiz page can spill onto more pages. The hint and quiz pages may also be
        // skipped.
        var pageCount = PdfPageCounter.Count(filePath);
        var fileInfo = new FileInfo(filePath);
        // The finish time is taken separately from the file-name timestamp, so the two can differ
        // slightly.
        return new LecturerKitPdfResult(
            filePath,
            fileInfo.Length,
            pageCount,
            maskedCount,
            DateTimeOffset.Now,
            $"講師キットPDF（{scopeLabel}・{levelLabel}・穴埋め{maskedCount}箇所・{pageCount}頁）を作成しました。");
    }

    private static void AddCoverPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        string scopeLabel,
        string levelLabel,
        int maskedCount,
        bool isAnswerHalf)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            // Shared page setup and footer frame every page the same way in both halves.
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    "算命学\u3000講師キット",
                    isAnswerHalf ? "解答編（講師用）" : "ワークシート（受講生用）");

                column.Item().PaddingTop(20).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(110);
                        columns.RelativeColumn();
                    });
                    PdfReportComponents.AddKeyValueRow(table, ctx, "教材ラベル", request.MaterialLabel);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "出題範囲", scopeLabel);
                    // The note is chosen by comparing levelLabel with the beginner text, so that
                    // string must match the one set in Export.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "穴埋めレベル", levelLabel
                        + (levelLabel == "初級" ? "（答えの一部を伏せる）" : "（主要値を伏せる）"));
                    PdfReportComponents.AddKeyValueRow(table, ctx, "穴埋め箇所数", $"{maskedCount}箇所");
                    // The creation date is taken from the clock while this page is being built,
                    // not from the time stored in the file name.
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", $"{DateTime.Now:yyyy年M月d日}");
                });

                // Name and date blanks appear only on the worksheet half, which is handed to
                // students.
                if (!isAnswerHalf)
                {
                    column.Item().PaddingTop(28).Text("氏名\u3000＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿").FontSize(11);
                    column.Item().PaddingTop(10).Text("受講日\u3000\u3000\u3000\u3000年\u3000\u3000月\u3000\u3000日").FontSize(11);
                }

                // The instruction box switches wording by half: grading guidance for the teacher,
                // fill-in guidance for the student.
                column.Item()
                    .PaddingTop(30)
                    .Background(p.Washi)
                    .Border(1)
                    .BorderColor(p.Line)
                    .Padding(10)
                    .Text(isAnswerHalf
                        ? "この解答編は講師の採点用です。受講生にお渡しの際は、答え合わせの段階でご利用ください。"
                        : "命式の空欄（＿）を、ヒントと練習問題を参考に埋めてください。空欄以外の値は手がかりとしてそのまま使えます。")
                    .FontSize(9.6f)
                    .LineHeight(1.6f);

                column.Item().PaddingTop(16).Text(UsageNote).FontSize(8.6f).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddFieldsPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    "命式\u3000穴埋めシート",
                    $"生年月日 {request.Birth:yyyy年M月d日}\u3000性別 {GenderLabel(request.Gender)}" + (reveal ? "（解答）" : ""));

                column.Item().PaddingTop(14).Text("陰占（年柱・月柱・日柱）")
                    .FontSize(11.5f).SemiBold().FontColor(p.Navy);
                // The pillar table is always drawn, because Export rejects a request without
                // pillar fields.
                column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.PillarFields, reveal));

                // Optional sections appear only when they have rows, so a narrow scope leaves out
                // their headings.
                if (request.JintaiFields.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("陽占（人体星図・十大主星）")
                        .FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.JintaiFields, reveal));
                }

                if (request.JuseiFields.Count > 0)
                {
                    column.Item().PaddingTop(18).Text("十二大従星（人生三期のエネルギー）")
                        .FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, request.JuseiFields, reveal));
                }

                if (request.TenchusatsuField is { } tenchusatsu)
                {
                    column.Item().PaddingTop(18).Text("天中殺").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    // The single field is wrapped in a one-element collection so it can use the
                    // same table builder as the lists.
                    column.Item().PaddingTop(6).Element(e => AddFieldTable(e, ctx, [tenchusatsu], reveal));
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddFieldTable(
        IContainer container,
        PdfReportContext ctx,
        IReadOnlyList<LecturerKitFieldDto> fields,
        bool reveal)
    {
        var p = ctx.Palette;
        container.Table(table =>
        {
            table.ColumnsDefinition(columns =>
            {
                columns.ConstantColumn(110);
                columns.RelativeColumn();
            });

            table.Header(header =>
            {
                header.Cell().Background(p.Navy).Padding(5).Text("項目").FontColor(Colors.White).SemiBold().FontSize(9.5f);
                header.Cell().Background(p.Navy).Padding(5).Text("値").FontColor(Colors.White).SemiBold().FontSize(9.5f);
            });

            for (var i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                // Odd rows get the washi tint and row 0 stays white, giving alternating stripes.
                var background = i % 2 == 1 ? p.Washi : "#FFFFFF";
                table.Cell().Background(background).BorderBottom(0.8f).BorderColor(p.Line).Padding(6).Text(field.Label).FontSize(10).SemiBold();
                // This flag is true when a masked field is being blanked on the student half.
                // Unmasked fields show their answer on both halves.
                var hideAnswer = field.IsMasked && !reveal;
                table.Cell()
                    .Background(background)
                    .BorderBottom(0.8f)
                    .BorderColor(p.Line)
                    .Padding(6)
                    .Text(hideAnswer ? "\u3000\u3000＿＿＿＿＿＿\u3000\u3000" : field.Answer)
                    .FontSize(10.5f)
                    .SemiBold()
                    .FontColor(field.IsMasked && reveal ? p.Enji : p.Ink);
            }
        });
    }

    private static void AddHintPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        // With no hint steps no page is added, which lowers the page count by one per half.
        if (request.HintSteps.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    reveal ? "計算のなぜ\u3000解説" : "計算のなぜ\u3000ヒント",
                    reveal
                        ? "各ステップの式・値と、やさしい解説"
                        : "式や値はワークシート側では伏せています。まず自分で導いてみましょう");

                foreach (var step in request.HintSteps)
                {
                    // ShowEntire keeps each step's title, formula and explanation together instead
                    // of splitting them across a page break.
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"{step.No}．{step.Title}").FontSize(11).SemiBold().FontColor(p.Navy);
                        // Formulas appear only on the answer half. The explanation below is
                        // printed on both halves.
                        if (reveal)
                        {
                            block.Item().PaddingTop(3).Background(p.Washi).Padding(6)
                                .Text(step.Formula)
                                .FontSize(9.6f)
                                .SemiBold()
                                .FontColor(p.Enji);
                        }

                        block.Item().PaddingTop(4)
                            .Text(step.Explanation)
                            .FontSize(9.5f)
                            .FontColor(p.Ink)
                            .LineHeight(1.6f);
                    });
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    private static void AddQuizPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        LecturerKitPdfRequest request,
        bool reveal)
    {
        // An empty quiz adds no page, in the same way as an empty hint list.
        if (request.Quiz.Count == 0)
        {
            return;
        }

        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    reveal ? "練習問題\u3000解答" : "練習問題",
                    $"{request.Quiz.Count}問\u30004択形式");

                foreach (var q in request.Quiz)
                {
                    column.Item().PaddingTop(12).ShowEntire().Column(block =>
                    {
                        block.Item().Text($"問{q.No}．{q.Question}").FontSize(10.6f).SemiBold().FontColor(p.Navy);
                        foreach (var choice in q.Choices)
                        {
                            // Every choice flagged correct is marked on the answer half; the
                            // student half shows all choices plainly.
                            var isCorrectShown = reveal && choice.IsCorrect;
                            block.Item().PaddingTop(2).PaddingLeft(10)
                                .Text($"{choice.Label}\u3000{choice.Text}{(isCorrectShown ? "\u3000←正解" : "")}")
                                .FontSize(9.8f)
                                .FontColor(isCorrectShown ? p.Enji : p.Ink);
                        }

                        // Explanations appear only on the answer half, so the worksheet does not
                        // give away the correct choice.
                        if (reveal)
                        {
                            block.Item().PaddingTop(4)
                                .Text($"解説\u3000{q.Explanation}")
                                .FontSize(9).FontColor(p.SubInk).LineHeight(1.55f);
                        }
                    });
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Any value other than male or female maps to the unknown label instead of throwing.
    /// </summary>
    private static string GenderLabel(Gender gender)
    {
        return gender switch
        {
            Gender.Male => "男性",
            Gender.Female => "女性",
            _ => "性別不明",
        };
    }
}
