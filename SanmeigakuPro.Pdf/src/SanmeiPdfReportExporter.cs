/*
 * Builds fortune-reading reports as QuestPDF documents and either saves one as a PDF file or
 * renders its pages as PNG byte arrays for preview. Both entry points check the request, register
 * the bundled font family, build the same PdfReportContext and read the optional layout settings
 * before BuildDocument picks a builder by report kind. Standard and lifetime reports are made from
 * keyed chapter descriptors. ApplyChapterLayout reorders and filters these descriptors, and they
 * are numbered from 3 in their final order, so the table of contents and the chapter headers
 * always agree. The other kinds print a fixed page sequence. Page content comes from
 * request.SummaryLines, filtered by Group and Label, and from pre-rendered SVG charts picked by
 * list index.
 */
using System.Globalization;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Text;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// Implements both the exporter and the previewer on the same document builders, so a preview shows
/// exactly the pages the PDF would contain. The only instance state is the optional layout store,
/// which is read again on every call.
/// </summary>
public sealed class SanmeiPdfReportExporter : IReadingReportExporter, IReadingReportPreviewer
{
    /// <summary>
    /// Family name under which the bundled font files are registered. The same name goes into every
    /// PdfReportContext, so the pages can only use the fonts if registration and context use this
    /// one constant.
    /// </summary>
    private const string FontName = "SanmeiMincho";

    private const bool IsPremiumBuild = true;
    // シッポリ明朝（Medium・SemiBold・Bold の3ウェイト）
    // resources/fonts/ に同梱したファイルを使用する。
    private static readonly string[] BundledFontFiles = { "ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf" };
    /// <summary>
    /// Fixed order of the four theme rows printed at the end of each lifetime period page; each
    /// entry is passed with the period's main star to ReadingMaster.StarForTheme.
    /// </summary>
    private static readonly string[] LifetimeThemeOrder = { "仕事", "恋愛", "金運", "健康" };

    /// <summary>
    /// Null when none is injected; LoadLayoutSettings then yields null, which gives the default
    /// chapter order and no custom message chapter.
    /// </summary>
    private readonly IReportLayoutStore? _layoutStore;

    /// <summary>
    /// The store is optional so the exporter works without saved layout settings.
    /// </summary>
    public SanmeiPdfReportExporter(IReportLayoutStore? layoutStore = null)
        => _layoutStore = layoutStore;

    /// <summary>
    /// All work runs synchronously and the result is wrapped in a completed task. The token is
    /// checked once, before any file work starts, so generation cannot be stopped once it begins.
    /// </summary>
    public Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // The customer name is required because it becomes the first part of the output file name.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));

        // Only the file export needs a folder; RenderPagesAsync skips this check because it writes
        // nothing.
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
            throw new ArgumentException("Output directory is required.", nameof(request));

        cancellationToken.ThrowIfCancellationRequested();

        // Creates any missing parent folders and does nothing when the folder already exists.
        Directory.CreateDirectory(request.OutputDirectory);

        // The product name is used in the file name and in the result message. Unknown kinds fall
        // back to the standard name, which matches the default branch in BuildDocument.
        var productName = request.Kind switch
        {
            ReportExportKind.Summary => "要約版鑑定書",
            ReportExportKind.AnnualFortune => "年運レポート",
            ReportExportKind.Compatibility => "相性鑑定書",
            ReportExportKind.Lifetime => "一生鑑定書",
            _ => "標準版鑑定書"
        };

        // The name is customer, local timestamp to the second, and product name, passed through
        // MakeSafeFileName. Two exports of the same kind for the same customer within one second
        // therefore get the same path.
        var safeFileName = PdfReportComponents.MakeSafeFileName(
            $"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_{productName}.pdf");

        var outputPath = Path.Combine(request.OutputDirectory, safeFileName);

        // Called on every export with the folder under the application base directory; the three
        // bundled weights are registered under FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // A null profile falls back to the default branding profile, and the design theme is
        // resolved from its id. The two fixed sample labels are passed for trial output together
        // with request.IsTrial.
        var context = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Layout settings are read at export time, so chapter changes saved between two exports
        // take effect on the next one.
        var document = BuildDocument(request, context, LoadLayoutSettings());
        document.GeneratePdf(outputPath);

        // The file size is read back from disk after GeneratePdf has written the file.
        var fileInfo = new FileInfo(outputPath);

        // CreatedAt is taken after generation, so it can differ slightly from the timestamp in the
        // file name.
        return Task.FromResult(new ReportExportResultDto(
            FilePath: outputPath,
            FileSizeBytes: fileInfo.Length,
            CreatedAt: DateTimeOffset.Now,
            Message: $"{productName}（PDF）を作成しました。"));
    }

    /// <summary>
    /// Returns null when no store was injected, and otherwise whatever the store loads, null
    /// included.
    /// </summary>
    private ReportLayoutSettings? LoadLayoutSettings() => _layoutStore?.Load();

    /// <summary>
    /// Only the standard and lifetime builders receive layout settings. Summary, annual and
    /// compatibility reports ignore saved chapter order, hidden chapters and the custom message.
    /// </summary>
    private static Document BuildDocument(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
        => request.Kind switch
        {
            ReportExportKind.Summary => BuildSummary(request, ctx),
            ReportExportKind.AnnualFortune => BuildAnnualFortune(request, ctx),
            ReportExportKind.Compatibility => BuildCompatibility(request, ctx),
            ReportExportKind.Lifetime => BuildLifetime(request, ctx, layoutSettings),
            _ => BuildStandard(request, ctx, layoutSettings)
        };

    /// <summary>プレビュー用に、レポートのページをPNGのバイト列にレンダリングする。</summary>
    public Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default)
    {
        // No output directory is needed here because the pages are returned in memory.
        if (string.IsNullOrWhiteSpace(request.CustomerName))
            throw new ArgumentException("Customer name is required.", nameof(request));

        // Checked once before rendering; image generation itself runs to completion.
        cancellationToken.ThrowIfCancellationRequested();

        // The same font registration as the PDF export, so the preview uses the same fonts.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);

        // Built exactly as in ExportAsync; changes to the context arguments should be made in both
        // places to keep the preview in line with the file.
        var context = new PdfReportContext(
            request.Profile ?? SanmeiBranding.DefaultProfile,
            request.IsTrial,
            FontName,
            SanmeiPremiumDesignThemes.Resolve(request.DesignThemeId),
            "体験版　SAMPLE",
            "【体験版・SAMPLE】 ");

        // Pages are rasterized at 150 DPI as high-quality PNG, giving one byte array per page.
        var settings = new ImageGenerationSettings
        {
            RasterDpi = 150,
            ImageFormat = ImageFormat.Png,
            ImageCompressionQuality = ImageCompressionQuality.High
        };

        // ToList renders every page before returning, and the list keeps the document's page
        // order.
        var images = BuildDocument(request, context, LoadLayoutSettings()).GenerateImages(settings).ToList();
        return Task.FromResult<IReadOnlyList<byte[]>>(images);
    }

    /// <summary>
    /// Pads to at least two digits with invariant digits: 3 gives "03", 12 gives "12" and 100 gives
    /// "100".
    /// </summary>
    private static string FormatChapterNumber(int number)
        => number.ToString("00", CultureInfo.InvariantCulture);

    /// <summary>レポート情報の章立て順を、クライアント設定に従って並び替える（章番号は並び順から動的に採番するため欠番なし）。</summary>
    private static List<ChapterDescriptor> ApplyChapterLayout(List<ChapterDescriptor> all, IReadOnlyList<ReportChapterSetting>? settings)
    {
        // With no settings, or an empty list, the default order is kept but the custom message
        // chapter is removed. The custom message therefore only appears when at least one chapter
        // setting exists.
        if (settings is null || settings.Count == 0)
            return all.Where(d => d.Key != "custom-message").ToList();

        // ToDictionary throws on duplicate keys, so every descriptor list passed in must have
        // unique keys, as both builders do.
        var map = all.ToDictionary(d => d.Key);
        var seen = new HashSet<string>();
        var ordered = new List<ChapterDescriptor>();

        // 設定に書かれた順に、表示状態と並び順を反映する
        foreach (var setting in settings)
        {
            // Adding to seen before checking Enabled does two things. A duplicate key keeps only
            // its first setting, and a disabled chapter is marked as handled, so the fallback loop
            // below will not add it back.
            if (!seen.Add(setting.Key))
                continue;
            if (!setting.Enabled)
                continue;

            // Setting keys with no matching descriptor are ignored.
            if (map.TryGetValue(setting.Key, out var descriptor))
                ordered.Add(descriptor);
        }

        // 設定に無い章（将来追加された章など）は既定の順で末尾に通す
        foreach (var descriptor in all)
        {
            // Chapters missing from the settings are appended in their default order. Example:
            // settings [chart, basic-info disabled] over [destiny-summary, basic-info, chart,
            // in-sen] give [chart, destiny-summary, in-sen]. The custom message chapter lands at
            // the end in the same way when it is not listed.
            if (seen.Add(descriptor.Key))
                ordered.Add(descriptor);
        }

        return ordered;
    }

    /// <summary>鑑定士からのメッセージ章があれば、章一覧の末尾に追加する。</summary>
    private static void AppendCustomChapterIfNeeded(List<ChapterDescriptor> target, PdfReportContext ctx, ReportLayoutSettings? settings)
    {
        if (settings is null)
            return;

        var body = (settings.CustomChapterBody ?? "").Trim();
        if (body.Length == 0)
            return;

        var title = string.IsNullOrWhiteSpace(settings.CustomChapterTitle) ? "鑑定士より" : settings.CustomChapterTitle.Trim();
        target.Add(new ChapterDescriptor(
            "custom-message",
            (c, num) => SanmeiPremiumReportLayout.AddCustomMessagePage(c, ctx, num, title, body),
            title));
    }

    /// <summary>並び替え・絞り込み後の章に合わせて目次（タイトル一覧）を作る。</summary>
    private static (string Number, string Title, string Description)[] BuildTocEntries(
        IReadOnlyList<ChapterDescriptor> ordered, IReadOnlyList<ReportChapterInfo> catalog, int startNumber)
    {
        // One entry per ordered chapter, numbered with the same startNumber and index as
        // RenderChapters, so the listed numbers match the chapter headers.
        var entries = new (string Number, string Title, string Description)[ordered.Count];
        for (var i = 0; i < ordered.Count; i++)
        {
            var descriptor = ordered[i];
            // The catalog is searched linearly by key. A key missing from the catalog still gets
            // an entry, showing the raw key with an empty description.
            var info = catalog.FirstOrDefault(c => c.Key == descriptor.Key);
            // Title precedence is the descriptor's own override (the custom message title), then
            // the catalog's display name, then the key.
            var title = descriptor.TitleOverride ?? info?.DisplayName ?? descriptor.Key;
            entries[i] = (FormatChapterNumber(startNumber + i), title, info?.Description ?? "");
        }
        return entries;
    }

    /// <summary>並び替え済みの章を対応する見開きを呼び出して描画する（章番号は並び順から動的に採番）。</summary>
    private static void RenderChapters(IDocumentContainer container, IReadOnlyList<ChapterDescriptor> ordered, int startNumber)
    {
        // The number follows only the list position. A chapter that prints several pages, or none
        // because its data is missing, still uses exactly one number.
        for (var i = 0; i < ordered.Count; i++)
            ordered[i].Render(container, FormatChapterNumber(startNumber + i));
    }

    /// <summary>標準版鑑定書の章立ての定義（並び順・絞り込みはクライアント設定に従う）。</summary>
    private static Document BuildStandard(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // The descriptors are built first so the ordering, the table of contents and the rendering
        // all work from one list.
        var all = BuildStandardChapterDescriptors(request, ctx, layoutSettings);
        var ordered = ApplyChapterLayout(all, layoutSettings?.StandardChapters);

        return Document.Create(container =>
        {
            // The cover comes first without a number; the table of contents is fixed at "02",
            // which is why chapters start at 3.
            AddCoverPage(container, request, ctx, "標準版　総合鑑定");

            // A closing entry labelled "結" is appended after the numbered chapters to list the
            // closing page.
            var tocEntries = BuildTocEntries(ordered, ReportLayoutCatalog.StandardChapters, startNumber: 3)
                .Append(("結", "鑑定を日々に活かす", "読み終えた後の使い方"))
                .ToArray();
            SanmeiPremiumReportLayout.AddTableOfContentsPage(container, ctx, "02", tocEntries);

            // Renders chapters in the same order and with the same start number as the table of
            // contents entries above.
            RenderChapters(container, ordered, startNumber: 3);

            // The closing page always follows the last chapter, whatever the layout settings hide.
            SanmeiPremiumReportLayout.AddClosingPage(container, ctx, request.ReadingText);
        });
    }

    private static List<ChapterDescriptor> BuildStandardChapterDescriptors(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        // Shared by the group-page lambdas below; each one filters it by its own group names when
        // it renders.
        var lines = request.SummaryLines;

        // 主テーマに応じて、看命法ページの収録を切り替える
        var theme = request.Theme ?? "";
        // A blank theme or one containing "総合" counts as general and selects every detail
        // category.
        var isGeneral = string.IsNullOrWhiteSpace(theme) || theme.Contains("総合");

        // Builds the group list for the kanmei chapter from substrings of the theme. A theme
        // containing both "恋愛" and "仕事" gives 六親法, 適職・才能 and 運気の流れ. "運気の流れ" is always included,
        // and "宿命分析" only for general themes.
        var detailCats = new List<string>();
        if (isGeneral || theme.Contains("恋愛") || theme.Contains("結婚")) detailCats.Add("六親法");
        if (isGeneral || theme.Contains("仕事") || theme.Contains("転職")) detailCats.Add("適職・才能");
        if (isGeneral || theme.Contains("健康")) detailCats.Add("健康・体質");
        detailCats.Add("運気の流れ");
        if (isGeneral) detailCats.Add("宿命分析");
        var detailCatsArray = detailCats.ToArray();

        // The order here is the default chapter order, and the keys must match both the catalog
        // and the saved settings. The lambdas capture request, ctx and lines and only run when
        // RenderChapters calls them with a chapter number.
        var all = new List<ChapterDescriptor>
        {
            new("destiny-summary",      (c, num) => SanmeiPremiumReportLayout.AddDestinySummaryPage(c, request, ctx, num)),
            new("basic-info",           (c, num) => SanmeiPremiumReportLayout.AddBasicInfoPage(c, request, ctx, num)),
            new("in-sen",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "陰占（年月日の干支）", "干支・蔵干・天中殺", lines, new[] { "陰占" })),
            new("you-sen",              (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "陽占（人体星図）", "十大主星・十二大従星・エネルギー", lines, new[] { "陽占", "従星" })),
            new("chart",                (c, num) => AddChartPage(c, request, ctx, num)),
            new("isohou",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "位相法と判定", "干合・支合・三合・冲刑害破／守護神・五行・立運", lines, new[] { "位相法", "判定", "五行" }, ChartSvgAt(request, 5), "位相法関係図（年柱・月柱・日柱）")),
            new("cosmic-wheel",         (c, num) => AddCosmicWheelPage(c, request, ctx, num)),
            new("advanced",             (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "高度技法と開運ナビ", "異常干支・宿命中殺・五本能／守護神ベースの開運の指針", lines, new[] { "高度技法", "開運ナビ" })),
            new("shugojin-season",      (c, num) => AddShugojinSeasonPage(c, request, ctx, num)),
            new("kanmei",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "看命法・宿命分析", "六親・適職・健康・運気の流れ／身強身弱・スケール・特殊命式", lines, detailCatsArray)),
            new("region-reading",       (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "人体星図の領域リーディング", "北=目上・精神世界／南=部下・現実生活／東=社会・仲間／西=配偶者・家庭／中央=本人の本質", lines, new[] { "領域リーディング" })),
            new("narrative",            (c, num) => SanmeiPremiumReportLayout.AddNarrativePages(c, ctx, request.ReadingText, num, "本質と才能", "人体星図が物語る、性質・才能・運気のすべて")),
            new("taiun",                (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "大運", "10年ごとの運勢の流れ", lines, new[] { "大運" })),
            new("nenun",                (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "年運", "年ごとの運勢の流れ", lines, new[] { "年運", "月運" })),
            new("tenchusatsu-overview", (c, num) => AddTenchusatsuOverviewPage(c, request, ctx, num)),
            new("tenchusatsu-deep",     (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "天中殺の完全ガイド", "ご本人の天中殺グループの詳解・大運天中殺・年運天中殺・月運日運の位置づけ・過ごし方", lines, new[] { "天中殺深掘り" })),
            new("day-calendar",         (c, num) => AddDayCalendarPage(c, request, ctx, num)),
            new("glossary",             (c, num) => SanmeiPremiumReportLayout.AddStarGlossaryPages(c, ctx, num))
        };

        // The optional custom message goes last in the default order, so it stays last unless the
        // settings place it elsewhere.
        AppendCustomChapterIfNeeded(all, ctx, layoutSettings);
        return all;
    }

    /// <summary>
    /// Returns null when the list is null or has no element at the index. With three SVGs, index 5
    /// gives null and the matching figure is skipped.
    /// </summary>
    private static string? ChartSvgAt(ReportExportRequest request, int index)
        => request.ChartSvgs is { Count: > 0 } list && list.Count > index ? list[index] : null;

    /// <summary>
    /// The summary report ignores layout settings and prints a fixed cover, three numbered pages
    /// and a closing page.
    /// </summary>
    private static Document BuildSummary(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "要約版　鑑定書");

            SanmeiPremiumReportLayout.AddDestinySummaryPage(container, request, ctx, "02");
            SanmeiPremiumReportLayout.AddGroupPage(container, ctx, "03", "陰占と陽占", "干支・人体星図・従星", lines, new[] { "陰占", "陽占", "従星" });
            // Unlike the standard and lifetime narrative chapters, this call passes an explicit
            // list of four headings to AddNarrativePages.
            SanmeiPremiumReportLayout.AddNarrativePages(container, ctx, request.ReadingText, "04", "本質と活かし方", "あなたの軸となる性質と開運の指針", new[] { "総合所見", "人体星図", "十二大従星", "開運の指針" });

            SanmeiPremiumReportLayout.AddClosingPage(container, ctx, request.ReadingText);
        });
    }

    /// <summary>
    /// Page numbers are fixed here. When the tenchusatsu overview or the day calendar finds no data
    /// and prints nothing, the remaining pages keep their numbers.
    /// </summary>
    private static Document BuildAnnualFortune(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "年運レポート");

            SanmeiPremiumReportLayout.AddBasicInfoPage(container, request, ctx, "02");
            SanmeiPremiumReportLayout.AddGroupPage(container, ctx, "03", "大運", "10年ごとの運勢の流れ", lines, new[] { "大運" });
            SanmeiPremiumReportLayout.AddGroupPage(container, ctx, "04", "年運・月運", "年・月ごとの運勢の流れ", lines, new[] { "年運", "月運" });
            AddTenchusatsuOverviewPage(container, request, ctx, "05");
            SanmeiPremiumReportLayout.AddNarrativePages(container, ctx, request.ReadingText, "06", "運勢の読み解き", "時の流れに沿った運気と開運の指針", new[] { "大運", "年運", "天中殺", "開運の指針", "いまの10年" });
            AddDayCalendarPage(container, request, ctx, "07");

            SanmeiPremiumReportLayout.AddClosingPage(container, ctx, request.ReadingText);
        });
    }

    /// <summary>
    /// The compatibility report prints a fixed cover, relationship page, narrative and closing
    /// page, with no layout settings.
    /// </summary>
    private static Document BuildCompatibility(ReportExportRequest request, PdfReportContext ctx)
    {
        var lines = request.SummaryLines;

        // An extra closing heading about the central stars is added only when the premium reading
        // library is enabled.
        var narrativeHeadings = PremiumReadingLibrary.Enabled
            ? new[] { "総合所見", "位相法", "テーマ別相性", "五行の補完", "天中殺", "総括ポイント", "中心星の相性" }
            : new[] { "総合所見", "位相法", "テーマ別相性", "五行の補完", "天中殺", "総括ポイント" };

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "相性鑑定書");

            // One group page combines three summary groups: basic information, the relationship
            // groups and the theme scores.
            SanmeiPremiumReportLayout.AddGroupPage(container, ctx, "02", "お二人の命式と関係性", "基本情報・位相法の関係・テーマ別スコア", lines,
                new[] { "基本情報", "位相法・関係", "テーマ別スコア" });

            SanmeiPremiumReportLayout.AddNarrativePages(container, ctx, request.ReadingText, "03", "相性の読み解き", "二人の星が織りなす関係性", narrativeHeadings);

            SanmeiPremiumReportLayout.AddClosingPage(container, ctx, request.ReadingText);
        });
    }

    /// <summary>
    /// Mirrors BuildStandard but uses the lifetime descriptors, the lifetime catalog and the
    /// lifetime chapter settings.
    /// </summary>
    private static Document BuildLifetime(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var all = BuildLifetimeChapterDescriptors(request, ctx, layoutSettings);
        var ordered = ApplyChapterLayout(all, layoutSettings?.LifetimeChapters);

        return Document.Create(container =>
        {
            AddCoverPage(container, request, ctx, "一生鑑定書　― 0歳から100歳までの運気の見取り図 ―");

            // The table of contents is built from the lifetime catalog with the same start number
            // as the rendered chapters, followed by the closing entry.
            var tocEntries = BuildTocEntries(ordered, ReportLayoutCatalog.LifetimeChapters, startNumber: 3)
                .Append(("結", "鑑定を日々に活かす", "読み終えた後の使い方"))
                .ToArray();
            SanmeiPremiumReportLayout.AddTableOfContentsPage(container, ctx, "02", tocEntries);

            RenderChapters(container, ordered, startNumber: 3);

            SanmeiPremiumReportLayout.AddClosingPage(container, ctx, request.ReadingText);
        });
    }

    /// <summary>
    /// Differs from the standard list in three ways. Kanmei always shows all five detail
    /// categories, without theme filtering. Lifetime luck overview and period chapters are added.
    /// There is no day calendar chapter.
    /// </summary>
    private static List<ChapterDescriptor> BuildLifetimeChapterDescriptors(ReportExportRequest request, PdfReportContext ctx, ReportLayoutSettings? layoutSettings)
    {
        var lines = request.SummaryLines;

        var all = new List<ChapterDescriptor>
        {
            new("destiny-summary",      (c, num) => SanmeiPremiumReportLayout.AddDestinySummaryPage(c, request, ctx, num)),
            new("basic-info",           (c, num) => SanmeiPremiumReportLayout.AddBasicInfoPage(c, request, ctx, num)),
            new("in-sen",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "陰占（年月日の干支）", "干支・蔵干・天中殺", lines, new[] { "陰占" })),
            new("you-sen",              (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "陽占（人体星図）", "十大主星・十二大従星・エネルギー", lines, new[] { "陽占", "従星" })),
            new("chart",                (c, num) => AddChartPage(c, request, ctx, num)),
            new("isohou",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "位相法と判定", "干合・支合・三合・冲刑害破／守護神・五行・立運", lines, new[] { "位相法", "判定", "五行" }, ChartSvgAt(request, 5), "位相法関係図（年柱・月柱・日柱）")),
            new("cosmic-wheel",         (c, num) => AddCosmicWheelPage(c, request, ctx, num)),
            new("advanced",             (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "高度技法と開運ナビ", "異常干支・宿命中殺・五本能／守護神ベースの開運の指針", lines, new[] { "高度技法", "開運ナビ" })),
            new("shugojin-season",      (c, num) => AddShugojinSeasonPage(c, request, ctx, num)),
            new("kanmei",               (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "看命法・宿命分析", "六親・適職・健康・運気の流れ／身強身弱・スケール・特殊命式", lines, new[] { "六親法", "適職・才能", "健康・体質", "運気の流れ", "宿命分析" })),
            new("region-reading",       (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "人体星図の領域リーディング", "北=目上・精神世界／南=部下・現実生活／東=社会・仲間／西=配偶者・家庭／中央=本人の本質", lines, new[] { "領域リーディング" })),
            new("narrative",            (c, num) => SanmeiPremiumReportLayout.AddNarrativePages(c, ctx, request.ReadingText, num, "本質と才能", "人体星図が物語る、性質・才能・運気のすべて")),
            new("luck-overview",        (c, num) => AddLifetimeLuckOverviewPage(c, request, ctx, num)),
            new("luck-periods",         (c, num) => AddLifetimeLuckPeriodPages(c, request, ctx, num)),
            new("tenchusatsu-overview", (c, num) => AddTenchusatsuOverviewPage(c, request, ctx, num)),
            new("tenchusatsu-deep",     (c, num) => SanmeiPremiumReportLayout.AddGroupPage(c, ctx, num, "天中殺の完全ガイド", "ご本人の天中殺グループの詳解・大運天中殺・年運天中殺・月運日運の位置づけ・過ごし方", lines, new[] { "天中殺深掘り" })),
            new("glossary",             (c, num) => SanmeiPremiumReportLayout.AddStarGlossaryPages(c, ctx, num))
        };

        // As in the standard list, the custom message chapter goes at the end of the default
        // order.
        AppendCustomChapterIfNeeded(all, ctx, layoutSettings);
        return all;
    }

    /// <summary>
    /// The four lifetime groups are matched by position: row i of each group describes period i.
    /// The number of 干支 rows sets the number of table rows, and shorter groups leave blank cells.
    /// </summary>
    private static void AddLifetimeLuckOverviewPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var lines = request.SummaryLines;
        var kanjiRows = lines.Where(l => l.Group == "生涯大運干支").ToList();
        var starRows = lines.Where(l => l.Group == "生涯大運主星").ToList();
        var juseiRows = lines.Where(l => l.Group == "生涯大運従星").ToList();
        var noteRows = lines.Where(l => l.Group == "生涯大運注記").ToList();
        // The label of the last column comes from the "天中殺表記" info row, with a fixed default when
        // that row is absent.
        var voidLabel = FindLifetimeInfo(lines, "天中殺表記") ?? "天中殺";
        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);

            page.Content().Column(column =>
            {
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "大運総覧", "0歳から100歳まで・大運10期の一覧とエネルギーの流れ");

                // Without period rows the table is replaced by a placeholder sentence, but the
                // curve figure below can still appear.
                if (kanjiRows.Count == 0)
                {
                    column.Item().PaddingTop(14).Text("大運データは、鑑定実行後に反映されます。").FontSize(9.5f).FontColor(p.SubInk);
                }
                else
                {
                    // Six fixed-width columns plus one relative column that takes the remaining
                    // width for the marker.
                    column.Item().PaddingTop(13).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(30);
                            columns.ConstantColumn(65);
                            columns.ConstantColumn(50);
                            columns.ConstantColumn(50);
                            columns.ConstantColumn(65);
                            columns.ConstantColumn(90);
                            columns.RelativeColumn();
                        });

                        table.Header(header =>
                        {
                            // The header texts are fixed except the last one, which uses the
                            // resolved label.
                            foreach (var h in new[] { "期", "年齢", "西暦", "干支", "主星", "従星（点数）", voidLabel })
                            {
                                header.Cell().Background(p.Navy).Padding(5).Text(h).FontSize(8.6f).SemiBold().FontColor(Colors.White);
                            }
                        });

                        for (var i = 0; i < kanjiRows.Count; i++)
                        {
                            // Odd rows get the palette's washi background and even rows white,
                            // which gives alternating stripes.
                            var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                            var kanji = kanjiRows[i];
                            // The main star is empty when the star group has fewer rows than the
                            // 干支 group.
                            var star = i < starRows.Count ? starRows[i].Value : "";
                            // Shows the value with its Note as a point score in full-width
                            // brackets; Note is inserted as stored, even when empty.
                            var jusei = i < juseiRows.Count ? juseiRows[i].Value + "（" + juseiRows[i].Note + "点）" : "";
                            // A period is marked when its note row exists and has a non-blank
                            // Value; the mark is a ● in the palette's enji color.
                            var hasNote = i < noteRows.Count && !string.IsNullOrWhiteSpace(noteRows[i].Value);

                            // The period number is 1-based and independent of the row labels. The
                            // next cells take the 干支 row's Label, Note and Value in that order.
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text((i + 1).ToString(CultureInfo.InvariantCulture)).FontSize(9f);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(kanji.Label).FontSize(9f);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(kanji.Note).FontSize(9f);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(kanji.Value).FontSize(10).SemiBold().FontColor(p.Navy);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(star).FontSize(9f);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(jusei).FontSize(9f);
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).Text(hasNote ? "●" : "").FontSize(9f).FontColor(p.Enji);
                        }
                    });
                }

                // 大運エネルギー曲線（描画済みのSVGを挿入）
                var curveSvg = ChartSvgAt(request, 2);
                // SVG index 2 is used as the decade energy curve. ShowEntire keeps the title, the
                // figure and its footnote together on one page.
                if (curveSvg is not null)
                {
                    column.Item().ShowEntire().Column(figure =>
                    {
                        figure.Item().PaddingTop(18).AlignCenter().Text("大運エネルギー曲線（10期・0〜100歳）").FontSize(12).Bold().FontColor(p.Navy);
                        figure.Item().PaddingTop(7).Border(0.8f).BorderColor(p.Line).Background(p.Washi).Padding(8)
                            .AlignCenter().Width(380).Svg(curveSvg);
                        figure.Item().PaddingTop(6).Text("※ 点の高さは各期の十二大従星の点数（1〜12点）です。天中殺の期は臙脂色の点で示します。").FontSize(8.6f).FontColor(p.SubInk);
                    });
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>大運10期ごとの詳細ページ（年運一覧・読み解き・分野別の傾向）。</summary>
    private static void AddLifetimeLuckPeriodPages(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string baseChapter)
    {
        // Pages are built from the same positional lifetime groups as the overview, plus the
        // per-period 位相 readings and the per-age yearly rows.
        var lines = request.SummaryLines;
        var kanjiRows = lines.Where(l => l.Group == "生涯大運干支").ToList();
        var starRows = lines.Where(l => l.Group == "生涯大運主星").ToList();
        var juseiRows = lines.Where(l => l.Group == "生涯大運従星").ToList();
        var noteRows = lines.Where(l => l.Group == "生涯大運注記").ToList();
        var isouDeep = lines.Where(l => l.Group == "生涯大運位相深読み").ToList();
        var yearRows = lines.Where(l => l.Group == "生涯年運").ToList();
        // An empty group name suppresses the tenchusatsu advice on every period page.
        var tenchusatsuGroupName = FindLifetimeInfo(lines, "天中殺グループ") ?? "";
        var voidLabel = FindLifetimeInfo(lines, "天中殺表記") ?? "天中殺";

        // Without period rows this chapter prints no pages but still uses its chapter number.
        if (kanjiRows.Count == 0)
            return;

        var p = ctx.Palette;

        // Each period gets its own page, numbered "base-k" under the chapter number.
        for (var i = 0; i < kanjiRows.Count; i++)
        {
            var kanji = kanjiRows[i];
            // The age range is parsed from the period label. A label like "10-19歳" gives 10 and
            // 19, and rangeLabel rebuilds "10-19歳" so it can match the 位相 rows. A label without
            // "digits-digits" gives 0 and 0.
            var (startAge, endAge) = ParseAgeRange(kanji.Label);
            var rangeLabel = $"{startAge}-{endAge}歳";

            var star = i < starRows.Count ? starRows[i].Value : "";
            var jusei = i < juseiRows.Count ? juseiRows[i].Value : "";
            var energy = i < juseiRows.Count ? juseiRows[i].Note : "";
            var noteRow = i < noteRows.Count ? noteRows[i] : null;
            // A period counts as tenchusatsu when its note row has a non-blank Value; the note
            // row's own Note is shown separately as the relation note.
            var isTenchusatsu = noteRow is not null && !string.IsNullOrWhiteSpace(noteRow.Value);
            var relationNote = noteRow?.Note ?? "";

            var myIsou = isouDeep.Where(r => r.Label == rangeLabel).ToList();
            // Keeps yearly rows whose Label parses as an integer age inside the inclusive range.
            // For 10 to 19 these are ages 10 through 19; non-numeric labels are skipped.
            var myYears = yearRows.Where(r => int.TryParse(r.Label, NumberStyles.Integer, CultureInfo.InvariantCulture, out var a) && a >= startAge && a <= endAge).ToList();

            // The third period under chapter "15" is labelled "15-3".
            var chapterLabel = $"{baseChapter}-{i + 1}";
            var periodTitle = $"大運　第{i + 1}期";
            // The subtitle combines the 干支 row's Note with the parsed ages and the 干支, star and 従星
            // values, any of which may be empty.
            var periodSubtitle = $"{kanji.Note}から10年間（{startAge}〜{endAge}歳）　{kanji.Value}・{star}・{jusei}";

            container.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, ctx);

                page.Content().Column(column =>
                {
                    SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapterLabel, periodTitle, periodSubtitle);

                    // Three equal columns separated by fixed 14-point gaps: main star, 従星 with its
                    // score, and the tenchusatsu overlap.
                    column.Item().PaddingTop(12).Row(row =>
                    {
                        row.RelativeItem().Column(left =>
                        {
                            left.Item().Text("主星").FontSize(9.5f).FontColor(p.SubInk);
                            left.Item().PaddingTop(2).Text(star).FontSize(15).Bold().FontColor(p.Navy);
                            // ShuseiCatalog.Meaning is called even when the star is empty because
                            // the row is missing.
                            left.Item().PaddingTop(4).Text(ShuseiCatalog.Meaning(star)).FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);
                        });

                        row.ConstantItem(14);

                        row.RelativeItem().Column(mid =>
                        {
                            mid.Item().Text("従星（エネルギー）").FontSize(9.5f).FontColor(p.SubInk);
                            mid.Item().PaddingTop(2).Text($"{jusei}（{energy}点）").FontSize(15).Bold().FontColor(p.Navy);
                            mid.Item().PaddingTop(4).Text(JuseiCatalog.Meaning(jusei)).FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);
                        });

                        row.ConstantItem(14);

                        row.RelativeItem().Column(right =>
                        {
                            right.Item().Text($"{voidLabel}の重なり").FontSize(9.5f).FontColor(p.SubInk);
                            right.Item().PaddingTop(2).Text(isTenchusatsu ? "該当あり" : "なし").FontSize(15).Bold().FontColor(isTenchusatsu ? p.Enji : p.Navy);
                            // Advice appears only when the period is marked and a group name is
                            // known; otherwise the column shows just the verdict.
                            if (isTenchusatsu && !string.IsNullOrWhiteSpace(tenchusatsuGroupName))
                                right.Item().PaddingTop(4).Text(ReadingMaster.TenchusatsuAdvice(tenchusatsuGroupName)).FontSize(8.6f).LineHeight(1.5f).FontColor(p.Ink);
                        });
                    });

                    // The boxed relation note appears only when the note row carries a non-blank
                    // Note.
                    if (!string.IsNullOrWhiteSpace(relationNote))
                    {
                        column.Item().PaddingTop(10).Border(0.8f).BorderColor(p.Line).Background(p.Washi).Padding(8)
                            .Text("命式との位相・注記　" + relationNote).FontSize(8.8f).LineHeight(1.5f).FontColor(p.SubInk);
                    }

                    column.Item().PaddingTop(14).Text("この10年の年運一覧").FontSize(11).Bold().FontColor(p.Navy);

                    // The yearly table has three fixed columns and one relative column; its header
                    // is repeated by the table when it breaks across pages.
                    column.Item().PaddingTop(6).Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.ConstantColumn(40);
                            columns.ConstantColumn(50);
                            columns.ConstantColumn(90);
                            columns.RelativeColumn();
                        });

                        table.Header(header =>
                        {
                            foreach (var h in new[] { "年齢", "西暦", "干支", "従星" })
                                header.Cell().Background(p.Navy).Padding(4).Text(h).FontSize(8.4f).SemiBold().FontColor(Colors.White);
                        });

                        for (var y = 0; y < myYears.Count; y++)
                        {
                            var row = myYears[y];
                            // The yearly Value is split at its first space into a 干支 part and a 従星
                            // part; "AB CD" gives "AB" and "CD". Without a space, or with a
                            // leading one, the whole value stays in the first part and the second
                            // is empty.
                            var space = row.Value.IndexOf(' ');
                            var kanjiOnly = space > 0 ? row.Value[..space] : row.Value;
                            var juseiOnly = space > 0 ? row.Value[(space + 1)..] : "";
                            var bg = y % 2 == 1 ? p.Washi : "#FFFFFF";

                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(row.Label).FontSize(8.6f);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(kanjiOnly).FontSize(8.6f);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(juseiOnly).FontSize(9f).SemiBold().FontColor(p.Navy);
                            table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4).Text(row.Note).FontSize(8.3f).FontColor(p.SubInk);
                        }
                    });

                    column.Item().PaddingTop(14).Text("この時期の読み解き").FontSize(11).Bold().FontColor(p.Navy);
                    // The narrative is put together from catalog texts for the star and the 従星,
                    // plus the group's tenchusatsu advice when it applies.
                    column.Item().PaddingTop(6).Text(BuildPeriodNarrative(star, jusei, isTenchusatsu, tenchusatsuGroupName))
                        .FontSize(9.8f).LineHeight(1.62f).FontColor(p.Ink);

                    // Deep readings are only looked up when the premium library is enabled, and
                    // each one is printed only when a theme exists for the value.
                    if (PremiumReadingLibrary.Enabled)
                    {
                        var juseiTheme = PremiumReadingLibrary.FindJuseiDecadeTheme(jusei);
                        if (juseiTheme is not null)
                        {
                            column.Item().PaddingTop(10).Text("十二大従星の深読み：" + jusei + "の10年").FontSize(10.5f).Bold().FontColor(p.Navy);
                            column.Item().PaddingTop(6).Text(juseiTheme.Body).FontSize(9.4f).LineHeight(1.6f).FontColor(p.Ink);
                        }

                        var shuseiTheme = PremiumReadingLibrary.FindShuseiDecadeTheme(star);
                        if (shuseiTheme is not null)
                        {
                            column.Item().PaddingTop(10).Text("十大主星の深読み：" + star + "の10年").FontSize(10.5f).Bold().FontColor(p.Navy);
                            column.Item().PaddingTop(6).Text(shuseiTheme.Body).FontSize(9.4f).LineHeight(1.6f).FontColor(p.Ink);
                        }
                    }

                    // 位相 deep readings are matched by the rebuilt range label, so a period can
                    // show several readings or none.
                    foreach (var deep in myIsou)
                    {
                        column.Item().PaddingTop(10).Text("位相法の深読み：" + deep.Value).FontSize(10.5f).Bold().FontColor(p.Navy);
                        column.Item().PaddingTop(6).Text(deep.Note).FontSize(9.4f).LineHeight(1.6f).FontColor(p.Ink);
                    }

                    column.Item().PaddingTop(12).Text("この時期の分野別の傾向").FontSize(11).Bold().FontColor(p.Navy);
                    // One row per theme in LifetimeThemeOrder, with the theme name in a fixed
                    // 46-point column.
                    foreach (var theme in LifetimeThemeOrder)
                    {
                        column.Item().PaddingTop(6).Row(themeRow =>
                        {
                            themeRow.ConstantItem(46).Text(theme).FontSize(9).SemiBold().FontColor(p.Enji);
                            themeRow.RelativeItem().Text(ReadingMaster.StarForTheme(star, theme)).FontSize(9).LineHeight(1.5f).FontColor(p.Ink);
                        });
                    }
                    column.Item().PaddingTop(12).Text("本章は生まれ持った星と時の流れの傾向を整理した参考情報であり、結果を保証するものではありません。").FontSize(8.2f).FontColor(p.SubInk);
                });

                PdfReportComponents.AddFooter(page, ctx);
            });
        }
    }

    /// <summary>
    /// Joins the star essence, the star advice and the 従星 meaning into one paragraph, then appends
    /// the tenchusatsu advice only when the period is marked and a group name is present. The 。
    /// after each advice text is added here.
    /// </summary>
    private static string BuildPeriodNarrative(string star, string jusei, bool isTenchusatsu, string? tenchusatsuGroupName)
    {
        var text = $"{ReadingMaster.StarEssence(star)}を軸とする10年です。{ReadingMaster.StarAdvice(star)}。" +
                   $"また、{JuseiCatalog.Meaning(jusei)}という巡りが重なる時期でもあります。";

        if (isTenchusatsu && !string.IsNullOrWhiteSpace(tenchusatsuGroupName))
            text += ReadingMaster.TenchusatsuAdvice(tenchusatsuGroupName) + "。";

        return text;
    }

    /// <summary>
    /// Returns the Value of the first "生涯情報" row with the given Label, or null so callers can
    /// supply their own default.
    /// </summary>
    private static string? FindLifetimeInfo(IReadOnlyList<ReadingLineDto> lines, string label)
        => lines.FirstOrDefault(l => l.Group == "生涯情報" && l.Label == label)?.Value;

    /// <summary>
    /// Takes the first "digits-digits" match anywhere in the label. A digit run too long for int
    /// makes int.Parse throw OverflowException.
    /// </summary>
    private static (int StartAge, int EndAge) ParseAgeRange(string label)
    {
        var match = System.Text.RegularExpressions.Regex.Match(label, @"(\d+)-(\d+)");
        if (!match.Success)
            return (0, 0);

        return (int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Key links a chapter to its settings entry and catalog entry. Render receives the container
    /// and the formatted chapter number. TitleOverride is set only for the custom message chapter.
    /// </summary>
    private sealed record ChapterDescriptor(string Key, Action<IDocumentContainer, string> Render, string? TitleOverride = null);

    /// <summary>
    /// Forwards to the shared cover layout so every report kind prints the same cover with its own
    /// subtitle.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string subtitle)
        => SanmeiPremiumReportLayout.AddCoverPage(container, request, ctx, subtitle);

    /// <summary>
    /// Prints a basic information page under a plain heading rather than a numbered chapter header.
    /// Birth, gender and old-calendar rows appear only when non-blank, and the creation date uses
    /// the local clock.
    /// </summary>
    private static void AddBasicInfoPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, "基本情報と計算条件");

                column.Item().PaddingTop(14).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });

                    PdfReportComponents.AddKeyValueRow(table, ctx, "お名前", request.CustomerName + " 様");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "鑑定テーマ", request.Theme);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "使用流派", request.RuleSetName);
                    if (!string.IsNullOrWhiteSpace(request.BirthGregorian))
                        PdfReportComponents.AddKeyValueRow(table, ctx, "生年月日", request.BirthGregorian);
                    if (!string.IsNullOrWhiteSpace(request.GenderLabel))
                        PdfReportComponents.AddKeyValueRow(table, ctx, "性別", request.GenderLabel);
                    if (!string.IsNullOrWhiteSpace(request.BirthOldCalendar))
                        PdfReportComponents.AddKeyValueRow(table, ctx, "生年月日（旧暦）", request.BirthOldCalendar);
                    PdfReportComponents.AddKeyValueRow(table, ctx, "暦の基準", "十二節入り（節入りマスター準拠・JST）・出生時刻は使用しません");
                    PdfReportComponents.AddKeyValueRow(table, ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });

                column.Item().PaddingTop(20).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                    .Text(
                        "算命学は、生年月日の干支（陰占）から人体星図（陽占）を立て、十大主星・十二大従星・天中殺・位相法などで性質と運気の流れを読み解く東洋の運命学です。蔵干や人体星図の算法は流派により細部が異なりますが、本書では上記の流派設定（既定＝高尾系標準）で計算しています。")
                    .FontSize(10.5f).LineHeight(1.5f);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Prints nothing when there are no SVGs. Index 0 is the main figure; indexes 1 and 2 sit side
    /// by side, with the second taking twice the width of the first.
    /// </summary>
    private static void AddChartPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var svgs = request.ChartSvgs;
        if (svgs is null || svgs.Count == 0)
            return;

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "図解（人体星図・五行・大運曲線）", "十大主星（5箇所）・十二大従星（3箇所）・五行バランス・大運エネルギー曲線");

                column.Item().PaddingTop(10)
                    .Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                    .AlignCenter().Width(380).Svg(svgs[0]);

                // The five-element figure is drawn only from a second SVG, and the curve only from
                // a third, so the row can hold one or two figures.
                if (svgs.Count > 1)
                {
                    column.Item().PaddingTop(14).Row(row =>
                    {
                        row.RelativeItem().Column(col =>
                        {
                            col.Item().Text("五行バランス").FontSize(11).SemiBold().FontColor(p.Navy);
                            col.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(8)
                                .Svg(svgs[1]);
                        });

                        if (svgs.Count > 2)
                        {
                            row.ConstantItem(12);
                            row.RelativeItem(2).Column(col =>
                            {
                                col.Item().Text("大運エネルギー曲線").FontSize(11).SemiBold().FontColor(p.Navy);
                                col.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(8)
                                    .Svg(svgs[2]);
                            });
                        }
                    });
                }

                column.Item().PaddingTop(10).Text("※ 図は命式から自動生成したものです。人体星図の配置・点数は高尾系標準に基づきます。図中の剋線（色は五行、矢印は剋す方向）は主星間の五行相剋関係を示します。").FontSize(9).FontColor(p.Navy);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// SVG indexes 6 and 7 hold the twelve-branch and sixty-pair wheels. Either one alone is enough
    /// to print the page.
    /// </summary>
    private static void AddCosmicWheelPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var twelveBranchSvg = ChartSvgAt(request, 6);
        var sixtyKanshiSvg = ChartSvgAt(request, 7);
        if (twelveBranchSvg is null && sixtyKanshiSvg is null)
            return;

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "宇宙盤", "十二支盤（成立している位相法の弦つき）と六十干支盤の2つの図で、命式の巡りをひと目で把握する");

                if (twelveBranchSvg is not null)
                {
                    // ShowEntire keeps each wheel together with its legend and footnote on one
                    // page.
                    column.Item().ShowEntire().Column(figure =>
                    {
                        figure.Item().PaddingTop(12).Text("十二支盤").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                        figure.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                            .AlignCenter().Width(340).Svg(twelveBranchSvg);
                        figure.Item().PaddingTop(10).Row(row =>
                        {
                            row.AutoItem().Height(10).Width(16).Background(p.Gold);
                            row.ConstantItem(6);
                            row.AutoItem().Text("合系（支合・半会・三合）").FontSize(8.8f).FontColor(p.SubInk);
                            row.ConstantItem(16);
                            row.AutoItem().Height(10).Width(16).Background(p.Enji);
                            row.ConstantItem(6);
                            row.AutoItem().Text("支冲").FontSize(8.8f).FontColor(p.SubInk);
                            row.ConstantItem(16);
                            // The third legend swatch uses a fixed gray rather than a palette
                            // color.
                            row.AutoItem().Height(10).Width(16).Background("#7A7A7A");
                            row.ConstantItem(6);
                            row.AutoItem().Text("刑・害・破").FontSize(8.8f).FontColor(p.SubInk);
                        });
                        figure.Item().PaddingTop(8).Text("※ 十二支は子を上（北）にして時計回りに配置しています。金色の枠は命式の年支・月支・日支です。中央には年柱・月柱・日柱の干支を表記しています。").FontSize(8.6f).FontColor(p.SubInk);
                    });
                }

                if (sixtyKanshiSvg is not null)
                {
                    column.Item().ShowEntire().Column(figure =>
                    {
                        figure.Item().PaddingTop(20).Text("六十干支盤").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                        figure.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                            .AlignCenter().Width(340).Svg(sixtyKanshiSvg);
                        figure.Item().PaddingTop(10).Row(row =>
                        {
                            row.AutoItem().Height(10).Width(16).Background(p.Gold);
                            row.ConstantItem(6);
                            row.AutoItem().Text("命式の年柱・月柱・日柱").FontSize(8.8f).FontColor(p.SubInk);
                            row.ConstantItem(16);
                            row.AutoItem().Height(10).Width(10).Background(p.Navy);
                            row.ConstantItem(6);
                            row.AutoItem().Text("現在の大運").FontSize(8.8f).FontColor(p.SubInk);
                            row.ConstantItem(16);
                            row.AutoItem().Height(10).Width(10).Background(p.Enji);
                            row.ConstantItem(6);
                            row.AutoItem().Text("現在の年運").FontSize(8.8f).FontColor(p.SubInk);
                        });
                        figure.Item().PaddingTop(8).Text("※ 六十干支盤は干支の巡りを俯瞰する図です。行動領域等の判定は行いません。甲子を子（北）にして時計回りに、六十干支を順番どおり並べています。").FontSize(8.6f).FontColor(p.SubInk);
                    });
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 守護神の季節論（生まれ月の季節と日干から、なぜその調候守護神になるのかを読み解く）
    private static void AddShugojinSeasonPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var lines = request.SummaryLines;
        var p = ctx.Palette;

        var monthPillar = lines.FirstOrDefault(l => l.Group == "陰占" && l.Label == "月柱")?.Value ?? "";
        var dayPillar = lines.FirstOrDefault(l => l.Group == "陰占" && l.Label == "日柱")?.Value ?? "";

        // The branch is everything after the first character of the month pillar and the stem is
        // the first character of the day pillar, so "甲子" gives stem "甲" and branch "子". Missing or
        // too-short pillars leave both empty.
        var monthBranch = monthPillar.Length >= 2 ? monthPillar.Substring(1) : "";
        var dayStem = dayPillar.Length >= 1 ? dayPillar.Substring(0, 1) : "";
        var dayElement = dayStem.Length > 0 ? Sexagenary.StemElement(dayStem) : "";

        // Each step runs only when its input is non-empty, so missing data gives blank text
        // instead of a catalog lookup. Reasoning needs both the day element and the season.
        var season = monthBranch.Length > 0 ? ShugojinSeasonCatalog.SeasonOf(monthBranch) : "";
        var stemImage = dayStem.Length > 0 ? ShugojinSeasonCatalog.StemImage(dayStem) : "";
        var climate = season.Length > 0 ? ShugojinSeasonCatalog.SeasonClimate(season) : "";
        var reasoning = dayElement.Length > 0 && season.Length > 0 ? ShugojinSeasonCatalog.Reasoning(dayElement, season) : "";

        // The 調候守護神 row is optional; without it the personal section is left out.
        var shugojinLine = lines.FirstOrDefault(l => l.Group == "判定" && l.Label == "調候守護神");

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "守護神の季節論", "生まれ月の季節と日干から、なぜその調候守護神になるのかを読み解く");

                column.Item().PaddingTop(10).Row(row =>
                {
                    row.RelativeItem().Column(left =>
                    {
                        left.Item().Text("生まれ月の季節").FontSize(9.5f).FontColor(p.SubInk);
                        left.Item().PaddingTop(2).Text(season + "（" + monthBranch + "月）").FontSize(15).Bold().FontColor(p.Navy);
                        left.Item().PaddingTop(4).Text(climate).FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    });

                    row.ConstantItem(14);

                    row.RelativeItem().Column(right =>
                    {
                        right.Item().Text("日干（本人）").FontSize(9.5f).FontColor(p.SubInk);
                        right.Item().PaddingTop(2).Text($"{dayStem}（{stemImage}・{dayElement}）").FontSize(15).Bold().FontColor(p.Navy);
                        right.Item().PaddingTop(4).Text($"日干は{stemImage}にたとえられ、{dayElement}の気を持ちます。").FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    });
                });

                column.Item().PaddingTop(16).Text("なぜこの守護神になるのか").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                    .Text(reasoning).FontSize(10).LineHeight(1.65f).FontColor(p.Ink);

                if (shugojinLine is not null)
                {
                    column.Item().PaddingTop(16).Text("ご本人の調候守護神").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Row(row =>
                    {
                        row.AutoItem().Width(90).Text("守護神").FontSize(9.5f).FontColor(p.SubInk);
                        row.RelativeItem().Text(shugojinLine.Value).FontSize(14).Bold().FontColor(p.Navy);
                    });
                    column.Item().PaddingTop(6).Text(shugojinLine.Note).FontSize(9.6f).LineHeight(1.6f).FontColor(p.Ink);
                }

                column.Item().PaddingTop(14).Text("※ 調候守護神は、生まれ月の季節の寒暖燥湿を日干にとって整える気を導く方法です（本ソフトは生日干×生月支から導く調候守護神の方式に基づきます）。古典的な理論に基づく傾向の目安であり、結果を保証するものではありません。").FontSize(8.4f).FontColor(p.SubInk);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 日運カレンダー（日ごとの日運。日干支ベースの目安）
    private static void AddDayCalendarPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        if (string.IsNullOrWhiteSpace(request.DayCalendarSvg))
            return;

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                // A null calendar title falls back to a fixed subtitle.
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "日運カレンダー", request.DayCalendarTitle ?? "各日の干支・吉凶の目安");

                column.Item().PaddingTop(12)
                    .Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                    .Svg(request.DayCalendarSvg);

                column.Item().PaddingTop(10).Row(row =>
                {
                    row.AutoItem().Text("◎ 最良").FontSize(9.5f).FontColor("#1F9D57");
                    row.ConstantItem(16);
                    row.AutoItem().Text("○ 良").FontSize(9.5f).FontColor("#2F77C7");
                    row.ConstantItem(16);
                    row.AutoItem().Text("△ 要注意").FontSize(9.5f).FontColor("#D8943B");
                    row.ConstantItem(16);
                    row.AutoItem().Text("・ 平").FontSize(9.5f).FontColor("#6B7280");
                });

                column.Item().PaddingTop(8).Text("※ ご本人の日干支・天中殺・守護神と各日の日干支の関係から算出した個人化の目安です（算命学の枠内。暦注・方位は含みません）。").FontSize(9).FontColor(p.Navy);
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    // 天中殺タイムラインと年運エネルギー推移の見取り図
    private static void AddTenchusatsuOverviewPage(IDocumentContainer container, ReportExportRequest request, PdfReportContext ctx, string chapter)
    {
        var timelineSvg = ChartSvgAt(request, 3);
        var curveSvg = ChartSvgAt(request, 4);
        if (timelineSvg is null && curveSvg is null)
            return;

        var p = ctx.Palette;

        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(column =>
            {
                SanmeiPremiumReportLayout.AddChapterHeader(column, ctx, chapter, "天中殺と運気の見取り図", "今後の年運天中殺と、従星エネルギーの推移をひと目で");

                if (timelineSvg is not null)
                {
                    column.Item().PaddingTop(10).Text("天中殺タイムライン").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                        .AlignCenter().Svg(timelineSvg);
                    column.Item().PaddingTop(6).Row(row =>
                    {
                        // The two legend swatches use fixed fills with an enji border, so they
                        // only match the timeline's colors if the SVG uses the same fills.
                        row.AutoItem().Height(10).Width(16).Background("#F2DEE0").Border(0.8f).BorderColor(p.Enji);
                        row.ConstantItem(6);
                        row.AutoItem().Text("年運天中殺の2年間").FontSize(8.8f).FontColor(p.SubInk);
                        row.ConstantItem(16);
                        row.AutoItem().Height(10).Width(16).Background("#D9A6AC").Border(0.8f).BorderColor(p.Enji);
                        row.ConstantItem(6);
                        row.AutoItem().Text("二重天中殺（大運の天中殺とも重なる年）").FontSize(8.8f).FontColor(p.SubInk);
                    });
                    column.Item().PaddingTop(4).Text("※ 天中殺は現状維持・学びに向く期間とされます。断定的な吉凶ではなく、無理をしすぎないための目安としてご覧ください。二重天中殺は特に整える・準備にあてる期間の目安です。").FontSize(8.8f).FontColor(p.SubInk);
                }

                if (curveSvg is not null)
                {
                    column.Item().PaddingTop(16).Text("年運エネルギー推移").FontSize(11.5f).SemiBold().FontColor(p.Navy);
                    column.Item().PaddingTop(6).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(8)
                        .Svg(curveSvg);
                    column.Item().PaddingTop(4).Text("※ 点の高さは各年の十二大従星の点数（1〜12点）です。天中殺の年は臙脂色の点で示します。").FontSize(8.8f).FontColor(p.SubInk);
                }
            });

            PdfReportComponents.AddFooter(page, ctx);
        });
    }
}
