/*
 * Renders one PDF of preparation sheets for a target date and saves it into the requested output
 * directory. Export checks the directory, registers the bundled font family and builds one
 * PdfReportContext that every page helper reads for palette, font and trial settings. It then lays
 * out either a single empty-day page or one page per appointment in order of scheduled time. After
 * QuestPDF writes the file, the file is read back from disk to report its real page count and byte
 * size. AddCompactRow and SectionTitle are the small layout pieces that both page methods reuse.
 */
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Pdf;

public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// The same family name goes to EnsureRegistered and to the context, so registration and page
    /// styling always refer to one family.
    /// </summary>
    private const string FontName = "SanmeiMincho";
    /// <summary>
    /// These are looked up under resources/fonts beside the running executable.
    /// </summary>
    private static readonly string[] BundledFontFiles =
    {
        "ShipporiMincho-Medium.ttf",
        "ShipporiMincho-SemiBold.ttf",
        "ShipporiMincho-Bold.ttf"
    };

    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // A whitespace-only path counts as missing, so it throws before anything touches the disk.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        // CreateDirectory does nothing when the folder already exists, so repeated exports reuse
        // it.
        Directory.CreateDirectory(request.OutputDirectory);
        // Registration happens before Document.Create so the font family exists when the page
        // lambdas style their text; it runs on every export.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        var designTheme = SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId);
        // A missing branding profile falls back to SanmeiBranding.DefaultProfile; the two trailing
        // labels are passed alongside IsTrial for trial copies.
        var ctx = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            designTheme,
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        var document = Document.Create(container =>
        {
            // An empty day yields exactly one notice page and skips the appointment loop.
            if (request.Appointments.Count == 0)
            {
                AddEmptyDayPage(container, ctx, request.TargetDate);
                return;
            }

            // Sorting a DateTimeOffset compares instants, and OrderBy is stable, so two bookings
            // at the same moment keep their input order.
            foreach (var a in request.Appointments.OrderBy(a => a.ScheduledAt))
            {
                AddAppointmentPage(container, ctx, request.TargetDate, a);
            }
        });

        // The name is the target date as yyyyMMdd, then the local export time as HHmmss, so
        // exports for the same date made in different seconds get distinct files.
        var fileName = PdfReportComponents.MakeSafeFileName($"{request.TargetDate:yyyyMMdd}_{DateTime.Now:HHmmss}_鑑定準備シート.pdf");
        var fullPath = Path.Combine(request.OutputDirectory, fileName);
        document.GeneratePdf(fullPath);

        // The count comes from the written file because a long appointment page can flow onto
        // further pages, so pages may exceed bookings.
        var pageCount = PdfPageCounter.Count(fullPath);
        var fileSize = new FileInfo(fullPath).Length;

        // The message reports both the booking count and the page count, which can differ for the
        // reason above.
        return new PrepSheetPdfResult(
            fullPath,
            fileSize,
            pageCount,
            DateTimeOffset.Now,
            $"{request.TargetDate:yyyy年M月d日}の鑑定準備シートを作成しました（予約 {request.Appointments.Count} 件・{pageCount}頁）。");
    }

    /// <summary>
    /// Builds the notice page for a date with no bookings, using the same page setup, heading and
    /// footer as appointment pages.
    /// </summary>
    private static void AddEmptyDayPage(IDocumentContainer container, PdfReportContext ctx, DateOnly targetDate)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The ddd specifier prints the abbreviated weekday name of the current culture.
                PdfReportComponents.AddHeading(column, ctx, "鑑定準備シート", $"{targetDate:yyyy年M月d日（ddd）}");
                column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14).Text("本日の鑑定予定はありません。").FontSize(11).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Lays out one booking: details table, then chart sections only when a chart exists, then a
    /// blank notes box that is always added.
    /// </summary>
    private static void AddAppointmentPage(
        IDocumentContainer container,
        PdfReportContext ctx,
        DateOnly targetDate,
        PrepSheetAppointmentInput a)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // The time uses ScheduledAt.LocalDateTime, so it is shown in the machine's local
                // zone, not the offset stored with the booking.
                PdfReportComponents.AddHeading(
                    column,
                    ctx,
                    "鑑定準備シート",
                    $"{targetDate:yyyy年M月d日（ddd）}　{a.ScheduledAt.LocalDateTime:HH:mm}〜");

                column.Item().PaddingTop(8).Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        c.ConstantColumn(90);
                        c.RelativeColumn();
                    });

                    // The suffix is always appended; in C# a null name concatenates as empty,
                    // leaving only the suffix.
                    AddCompactRow(table, ctx, "お名前", a.CustomerName + " 様");
                    AddCompactRow(table, ctx, "時刻", $"{a.ScheduledAt.LocalDateTime:HH:mm}");
                    // A blank or whitespace-only menu or memo is shown as a dash rather than an
                    // empty cell.
                    AddCompactRow(table, ctx, "メニュー", string.IsNullOrWhiteSpace(a.Theme) ? "—" : a.Theme);
                    AddCompactRow(table, ctx, "予約メモ", string.IsNullOrWhiteSpace(a.Memo) ? "—" : a.Memo);
                });

                // Without a chart, only the booking table, this notice and the notes box appear.
                if (a.Chart is null)
                {
                    column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                        .Text("この方は命式が未登録（顧客DBに生年月日の登録がありません）のため、予約情報のみを表示しています。")
                        .FontSize(9.8f).LineHeight(1.5f).FontColor(p.SubInk);
                }
                else
                {
                    var chart = a.Chart;
                    // Callers must supply a Snapshot whenever Chart is set; the null-forgiving
                    // operator removes the check, so a missing snapshot throws on first use.
                    var snapshot = a.Snapshot!;

                    column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "命式サマリー"));
                    column.Item().PaddingTop(4).Table(table =>
                    {
                        table.ColumnsDefinition(c =>
                        {
                            c.ConstantColumn(90);
                            c.RelativeColumn();
                        });
                        AddCompactRow(table, ctx, "三柱", $"{chart.YearPillar.Pillar.Kanji}・{chart.MonthPillar.Pillar.Kanji}・{chart.DayPillar.Pillar.Kanji}（日干 {chart.DayStem}）");
                        AddCompactRow(table, ctx, "元命", chart.Genmei);
                        // Both the label and the value come from the chart, so this row's wording
                        // follows the chart's profile.
                        AddCompactRow(table, ctx, chart.Profile.VoidLabel, chart.Tenchusatsu.GroupName);
                        // A null CurrentLuck shows a dash; when the period is flagged
                        // IsTenchusatsu, a suffix built from VoidLabel is added.
                        AddCompactRow(
                            table,
                            ctx,
                            "現在の大運",
                            snapshot.CurrentLuck is { } luck
                                ? $"第{luck.Order}期　{luck.Pillar.Kanji}（{luck.StartAge}〜{luck.EndAge}歳・{luck.Shusei}・{luck.Jusei}）{(luck.IsTenchusatsu ? $"・{chart.Profile.VoidLabel}の大運" : "")}"
                                : "—");
                        // ThisYear and the month fields are used without null checks, so the
                        // snapshot must always carry them.
                        AddCompactRow(
                            table,
                            ctx,
                            "今年の運気",
                            $"{snapshot.ThisYear.Year}年　{snapshot.ThisYear.Pillar.Kanji}（{snapshot.ThisYear.Shusei}・{snapshot.ThisYear.Jusei}）{(snapshot.ThisYear.IsTenchusatsu ? $"・{chart.Profile.VoidLabel}" : "")}");
                        AddCompactRow(
                            table,
                            ctx,
                            "今月の運気",
                            $"{snapshot.ThisMonthTermName}　{snapshot.ThisMonthPillar.Kanji}（{snapshot.ThisMonthShusei}・{snapshot.ThisMonthJusei}）{(snapshot.ThisMonthIsTenchusatsu ? $"・{chart.Profile.VoidLabel}" : "")}");
                        AddCompactRow(table, ctx, "当日の運気", $"{snapshot.Today.Mark}　{snapshot.Today.Headline}");
                    });

                    column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "前回鑑定の要点"));
                    column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Column(inner =>
                    {
                        // Only null triggers the first-visit text; an empty string would print the
                        // prefix alone.
                        inner.Item().Text(a.LastReadingSummary is null
                                ? "前回の鑑定履歴は見つかりませんでした（初回の可能性があります）。"
                                : "前回鑑定：" + a.LastReadingSummary)
                            .FontSize(9.4f).FontColor(p.Ink);
                        // The note line is added only when a summary is present, so the box
                        // shrinks to one line otherwise.
                        if (a.LastCockpitNoteSummary is not null)
                        {
                            inner.Item().PaddingTop(3).Text("直近の鑑定メモ：" + a.LastCockpitNoteSummary)
                                .FontSize(9f).FontColor(p.SubInk).LineHeight(1.4f);
                        }
                    });

                    column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "前回からの変わり目（上位3件）"));
                    // Every entry in RecentChanges is printed in list order; this method does not
                    // sort or trim it.
                    if (a.RecentChanges.Count == 0)
                    {
                        column.Item().PaddingTop(4).Text("この期間に運気の大きな変わり目はありませんでした。")
                            .FontSize(9.4f).FontColor(p.SubInk);
                    }
                    else
                    {
                        column.Item().PaddingTop(4).Table(table =>
                        {
                            table.ColumnsDefinition(c =>
                            {
                                // Fixed widths hold the date and category, and the title takes the
                                // remaining width.
                                c.ConstantColumn(70);
                                c.ConstantColumn(46);
                                c.RelativeColumn();
                            });

                            foreach (var change in a.RecentChanges)
                            {
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(change.Date.ToString("yyyy/M/d")).FontSize(8.4f);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(change.Category).SemiBold().FontSize(8.4f).FontColor(p.Navy);
                                table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f)
                                    .Text(change.Title).FontSize(8.4f);
                            }
                        });
                    }
                }

                // Added for every booking, with or without a chart, as space for handwritten
                // notes.
                column.Item().PaddingTop(10).Element(e => SectionTitle(e, ctx, "当日の話題メモ"));
                // The fixed height keeps the box the same size whatever text it holds.
                column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(90).Padding(8).Text(string.Empty).FontSize(10);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Adds two cells per call; with a two-column table each call fills exactly one row, key on the
    /// left and value on the right.
    /// </summary>
    private static void AddCompactRow(TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        table.Cell().Background(ctx.Palette.Washi).BorderBottom(1).BorderColor(ctx.Palette.Line).Padding(4)
            .Text(key).SemiBold().FontSize(9.4f);
        table.Cell().BorderBottom(1).BorderColor(ctx.Palette.Line).Padding(4)
            .Text(value).FontSize(9.4f);
    }

    /// <summary>
    /// Draws a thin colored bar, a gap, the bold title, and a rule underneath spanning the full
    /// width.
    /// </summary>
    private static void SectionTitle(IContainer container, PdfReportContext ctx, string title)
    {
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(4).Background(ctx.Palette.Enji);
                row.ConstantItem(8);
                row.RelativeItem().Text(title).Bold().FontSize(11).FontColor(ctx.Palette.Enji);
            });
            col.Item().PaddingTop(3).LineHorizontal(0.6f).LineColor(ctx.Palette.Line);
        });
    }
}
