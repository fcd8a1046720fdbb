/*
 * Runs each report exporter on a chart read through PdfTestKit. PdfTestKit.AssertPdf then checks
 * each output's byte count, page count and extracted text against the expected headings and
 * values. Exporters that need the calculation engine or term data get the kit's instances; the
 * rest are built with no arguments. The refusal tests expect ArgumentOutOfRangeException to be
 * thrown before the output folder is created. The text, RTF and iCalendar exporters are checked on
 * their raw bytes instead. Today is fixed, so date ranges and titles come out the same on every
 * run.
 */
using System.Text;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Domain;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Pdf;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Text;
using UglyToad.PdfPig;

namespace SanmeigakuPro.Tests.Pdf;

/// <summary>Each exporter App.ConfigureServices registers, built with the same constructor, on a real chart.</summary>
public sealed class ExporterPdfTests : IDisposable
{
    /// <summary>
    /// Fixing the date makes derived ranges stable; six months back gives 2024-11-01, which matches
    /// the range text asserted in the diff report.
    /// </summary>
    private static readonly DateOnly Today = new(2025, 5, 1);
    private readonly PdfTestKit _kit = new();
    private readonly ChartResult _chart;

    /// <summary>
    /// Most tests share this chart from the kit's reading; Chart builds extra ones when a test
    /// needs other people.
    /// </summary>
    public ExporterPdfTests() => _chart = _kit.Read().Chart;

    public void Dispose() => _kit.Dispose();

    /// <summary>
    /// Builds a chart with the TAKAO_STANDARD profile and null as the last argument.
    /// </summary>
    private ChartResult Chart(string name, int y, int m, int d, Gender g)
        => _kit.Engine.Calculate(new BirthProfile(name, new DateOnly(y, m, d), g), _kit.Catalog.GetRequired("TAKAO_STANDARD").Profile, null);

    [Fact]
    public void PerpetualCalendar_HasEveryMonthAndTheSetsuTable()
    {
        var r = new PerpetualCalendarPdfExporter(_kit.Terms).Export(new PerpetualCalendarPdfRequest(2025, _kit.Out, _chart));
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "干支万年暦", "2025年1月", "2025年12月", "十二節入り一覧");
    }

    [Fact]
    public void Takujitsu_ListsCandidateDaysForThePurpose()
    {
        var r = new TakujitsuReportPdfExporter().Export(new TakujitsuReportPdfRequest(PdfTestKit.Customer, "開業", Today, 30, _chart, _kit.Out));
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, PdfTestKit.Customer, "目的別　択日レポート", "開業にむけた", "候補日一覧");
        // The purpose passed in the request becomes the file name suffix.
        Assert.EndsWith("_択日レポート_開業.pdf", r.OutputPath);
    }

    [Fact]
    public void MonthlyDeep_HasAPagePerMonth()
    {
        // Monthly rows for both 2024 and 2025 are passed, although the report year is 2025.
        var rows = _kit.Engine.BuildMonthlyFortunes(_chart, 2024).Concat(_kit.Engine.BuildMonthlyFortunes(_chart, 2025)).ToList();
        var r = new MonthlyDeepReportPdfExporter().Export(new MonthlyDeepReportPdfRequest(PdfTestKit.Customer, 2025, _chart, rows, _kit.Out));
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "月運深掘りレポート", "年間概観", "2025年1月の深掘り", "2025年12月の深掘り");
    }

    [Fact]
    public void KaiunTecho_HasTwelveMonthPagesWithTheirDayCalendars()
    {
        var rows = _kit.Engine.BuildMonthlyFortunes(_chart, 2024).Concat(_kit.Engine.BuildMonthlyFortunes(_chart, 2025)).ToList();
        // One day-calendar SVG is built for each month of 2025; the image count below checks that
        // every one of them lands on its own page.
        var svgs = Enumerable.Range(1, 12).Select(m => ChartSvgBuilder.DayCalendarSvg(AuspiciousDayCalculator.ForMonth(_chart, 2025, m), 2025, m, _chart.Profile.VoidLabel)).ToList();
        var r = new KaiunTechoPdfExporter().Export(new KaiunTechoPdfRequest(PdfTestKit.Customer, 2025, _chart, rows,
            _kit.Engine.BuildAnnualFortuneRange(_chart, 2025, 1)[0], svgs, _kit.Out));

        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "年間開運手帳", PdfTestKit.Customer, "2025年の年間サマリー", "この月の過ごし方のヒント", "巻末メモ");
        using var doc = PdfDocument.Open(r.OutputPath);
        // Exactly 12 pages must contain an image, one for each month's calendar.
        Assert.Equal(12, doc.GetPages().Count(p => p.GetImages().Any()));
    }

    [Fact]
    public void DiffReport_ListsChangesSinceThePriorReading_OrSaysThereIsNone()
    {
        // From 2024-11-01 to Today; the upcoming list below covers Today to six months ahead.
        var from = Today.AddMonths(-6);
        var since = FortuneChangeTimelineBuilder.Build(_kit.Engine, _kit.Terms, _chart, from, Today);
        var upcoming = FortuneChangeTimelineBuilder.Build(_kit.Engine, _kit.Terms, _chart, Today, Today.AddMonths(6));
        var exporter = new DiffReportPdfExporter();

        // The true flag goes with a non-empty history list; the second export passes false, an
        // empty list and its own folder.
        var r = exporter.Export(new DiffReportPdfRequest(PdfTestKit.Customer, from, Today, true, since, upcoming, _kit.Out));
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, PdfTestKit.Customer, "前回鑑定から今日までの変わり目", "2024年11月1日〜2025年5月1日",
            since[0].Title, since[^1].Title, "今後6か月の予定", upcoming[0].Title, upcoming[^1].Title);

        var none = exporter.Export(new DiffReportPdfRequest(PdfTestKit.Customer, Today, Today, false, [], upcoming, Path.Combine(_kit.Out, "none")));
        var text = PdfTestKit.AssertPdf(none.OutputPath, none.BytesWritten, none.PageCount, "鑑定履歴が見つからない", upcoming[0].Title);
        // Concatenating the first entry's title and detail checks that no history entry text is
        // printed, even though upcoming titles may repeat.
        Assert.DoesNotContain(since[0].Title + since[0].Detail, text);
    }

    [Fact]
    public void FamilyMatrix_ForThreeMembers_AndRefusesTwo()
    {
        // Three members make 3 × 2 / 2 = 3 pairs, which is the asserted PairCount.
        var members = new[] { ("サンプル 一郎", 1958, 4, 12, Gender.Male), ("サンプル 花枝", 1960, 9, 3, Gender.Female), ("サンプル 太郎", 1985, 6, 15, Gender.Male) }
            .Select(m => new FamilyMatrixMember(m.Item1, Chart(m.Item1, m.Item2, m.Item3, m.Item4, m.Item5))).ToList();
        var exporter = new FamilyMatrixPdfExporter(_kit.Engine);

        var r = exporter.Export(new FamilyMatrixPdfRequest("サンプル家", members, _kit.Out));
        Assert.Equal(3, r.PairCount);
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "家族相性マトリクス鑑定書", "相性マトリクス", "サンプル 一郎", "サンプル 花枝", "サンプル 太郎");

        var refused = Path.Combine(_kit.Dir, "refused");
        // Two members are refused, and the missing folder shows the refusal comes before any
        // output is written.
        Assert.Throws<ArgumentOutOfRangeException>(() => exporter.Export(new FamilyMatrixPdfRequest("サンプル家", members.Take(2).ToList(), refused)));
        Assert.False(Directory.Exists(refused));
    }

    [Fact]
    public void PerpetualCalendar_RefusesAYearOutside1900To2100()
    {
        var refused = Path.Combine(_kit.Dir, "refused");
        // 1899 lies just below the accepted range, and again no folder may be created.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PerpetualCalendarPdfExporter(_kit.Terms).Export(new PerpetualCalendarPdfRequest(1899, refused, _chart)));
        Assert.False(Directory.Exists(refused));
    }

    [Fact]
    public void RuleSetComparison_NamesEverySchool()
    {
        var birth = _chart.Input;
        // The same birth input is calculated under every rule set in the catalog, so each school's
        // display name must appear in the report.
        var entries = _kit.Catalog.GetAll().Select(rs => new RuleSetComparisonEntry(rs.RuleSetId, rs.DisplayName, rs.Category, rs.Description, _kit.Engine.Calculate(birth, rs.Profile, null))).ToList();
        var r = new RuleSetComparisonPdfExporter().Export(new RuleSetComparisonPdfRequest(PdfTestKit.Customer, entries, _kit.Out));
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, [PdfTestKit.Customer, "流派比較レポート", "差の解説", .. entries.Select(e => e.DisplayName)]);
    }

    [Fact]
    public void LifeMap_ForTenYears_AndWithACompatibilityPair()
    {
        // Ten years, 2025 to 2034, which gives the "2025〜2034年" range text.
        var years = Enumerable.Range(2025, 10).ToList();
        var exporter = new LifeMapPdfExporter(_kit.Engine);

        var r = exporter.Export(new LifeMapPdfRequest(PdfTestKit.Customer, _chart, years, _kit.Out));
        var text = PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "テーマ別ライフマップ", "2025〜2034年", PdfTestKit.Customer);
        // Without a partner, no compatibility section may appear.
        Assert.DoesNotContain("相性（", text);

        var partner = Chart("佐藤 花子", 1990, 9, 20, Gender.Female);
        // The trailing arguments pass a chart pair and two display names; the partner's name then
        // shows up in the compatibility heading.
        var pair = exporter.Export(new LifeMapPdfRequest(PdfTestKit.Customer, _chart, years, Path.Combine(_kit.Out, "pair"), null, false, null, _chart, partner, PdfTestKit.Customer, "佐藤 花子"));
        PdfTestKit.AssertPdf(pair.OutputPath, pair.BytesWritten, pair.PageCount, "相性（佐藤 花子様）");
    }

    [Fact]
    public void ThemeDetail_ForOneTheme()
    {
        var r = new ThemeDetailPdfExporter(_kit.Engine).Export(new ThemeDetailPdfRequest(PdfTestKit.Customer, _chart, ThemeKind.Health, Enumerable.Range(2025, 10).ToList(), _kit.Out));
        var label = ThemeScoreCalculator.DisplayName(ThemeKind.Health);
        // Only the first 20 characters of the health disclaimer are searched for.
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, label, "2025〜2034年", "年別の一覧と、この方の型", ThemeScoreCalculator.HealthDisclaimerText[..20]);
        Assert.EndsWith($"_{label}.pdf", r.OutputPath);
    }

    [Fact]
    public void MailReading_PrintsTheDraftSections()
    {
        // Resolves the category from a loose label; its ReadingTheme drives the generated text and
        // its Id and Label feed the draft and the request.
        var category = MailDraftBuilder.ResolveCategoryFromLoose("仕事");
        var draft = MailDraftBuilder.Build(new ProfessionalReadingTextGenerator().Generate(_chart, category.ReadingTheme).DeliveryText, category.Id, 1200);
        var templates = new JsonMailTemplateStore(Path.Combine(_kit.Dir, "mail-templates.json")).Load();
        // Fills the two placeholders the templates may contain.
        string Fill(string t) => t.Replace("{customerName}", PdfTestKit.Customer).Replace("{category}", category.Label);

        var r = new MailReadingPdfExporter().Export(new MailReadingPdfRequest(PdfTestKit.Customer, category.Label, 1200, draft.Text,
            Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), _kit.Out));
        // CharCount must equal the length of the draft text passed in.
        Assert.Equal(draft.Text.Length, r.CharCount);
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, [$"{PdfTestKit.Customer} 様　テーマ：{category.Label}", .. draft.UsedHeadings]);
    }

    [Fact]
    public void LecturerKit_StudentHalfBlanksTheMaskedCells_TeacherHalfFillsThem()
    {
        var worksheet = LecturerKitContentBuilder.Build(_chart, LecturerKitScope.Full, LecturerKitLevel.Intermediate);
        var r = new LecturerKitPdfExporter().Export(worksheet.ToPdfRequest("教材用命式", _chart.Input.BirthDate, Gender.Male, LecturerKitScope.Full, LecturerKitLevel.Intermediate, _kit.Out));

        // The exporter must report the same masked-cell count that the worksheet builder produced.
        Assert.Equal(worksheet.MaskedCellCount, r.MaskedCellCount);
        Assert.Contains("_全部_中級_", r.OutputPath);
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, "ワークシート（受講生用）", "解答編（講師用）");
        var pages = PdfTestKit.Pages(r.OutputPath);
        // The first page that carries the teacher heading; every page before it belongs to the
        // student half.
        var teacher = pages.FindIndex(p => p.Contains("解答編（講師用）"));
        Assert.Contains("日柱______", string.Concat(pages.Take(teacher))); // ＿ has no glyph in the font: drawn as _
        // In the teacher half, the day-pillar cell shows the chart's actual day-pillar kanji.
        Assert.Contains("日柱" + _chart.DayPillar.Pillar.Kanji, string.Concat(pages.Skip(teacher)));
    }

    [Fact]
    public void FollowUpLetter_HasThisMonthAndTheCustomersTurningPoints()
    {
        var birth = _chart.Input;
        // One customer is checked 3 ahead from Today; the tuple carries an id, name, birth date
        // and gender.
        var events = FollowUpDetector.DetectAll(_kit.Engine, _kit.Terms, [("c1", birth.DisplayName, birth.BirthDate, birth.Gender)], Today, 3);
        // The letter uses a chart calculated with the detector's default profile for Today's year,
        // not the shared chart.
        var chart = _kit.Engine.Calculate(birth, FollowUpDetector.DefaultProfile, Today.Year);
        var snapshot = LiveCockpitSnapshotBuilder.Build(_kit.Engine, _kit.Terms, chart, Today);
        var templates = new JsonMailTemplateStore(Path.Combine(_kit.Dir, "mail-templates.json")).Load();
        string Fill(string t) => t.Replace("{customerName}", birth.DisplayName).Replace("{category}", "今月のお便り");

        var r = new FollowUpLetterPdfExporter().Export(new FollowUpLetterPdfRequest("c1", birth.DisplayName, snapshot.ThisMonthPillar.Kanji, snapshot.ThisMonthShusei, snapshot.ThisMonthJusei,
            snapshot.ThisMonthIsTenchusatsu, chart.Profile.VoidLabel, events, Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), _kit.Out));
        // Non-empty events ensure that spreading their titles into the assertion actually checks
        // something.
        Assert.NotEmpty(events);
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, [PdfTestKit.Customer, "今月のお便り", snapshot.ThisMonthPillar.Kanji, snapshot.ThisMonthShusei, .. events.Select(e => e.Title)]);
    }

    [Fact]
    public void PrepSheet_APagePerAppointment_OrANoticeForAnEmptyDay()
    {
        // 10:00 on Today; a DateTime of unspecified kind takes the local offset.
        var at = new DateTimeOffset(Today.ToDateTime(new TimeOnly(10, 0)));
        var known = new PrepSheetContentBuilder.CustomerLookup("c1", PdfTestKit.Customer, _chart.Input.BirthDate, Gender.Male);
        // The first appointment has a known customer and a prior session, and the second has
        // neither, so both sheet variants are rendered.
        var inputs = new[]
        {
            PrepSheetContentBuilder.Build(_kit.Engine, _kit.Terms, new AppointmentDto("a1", PdfTestKit.Customer, at, 8000, "仕事", "予約", "転職の相談"), known, Today,
                new ReadingSessionDto("s1", at.AddMonths(-3), "総合", "TAKAO_STANDARD", "前回は総合鑑定。", "{}"), null),
            PrepSheetContentBuilder.Build(_kit.Engine, _kit.Terms, new AppointmentDto("a2", "新規 様子見", at.AddHours(3), 5000, "恋愛", "予約", ""), null, Today, null, null),
        };
        var exporter = new PrepSheetPdfExporter();

        var r = exporter.Export(new PrepSheetPdfRequest(Today, inputs, _kit.Out));
        // Two appointments give exactly two pages.
        Assert.Equal(2, r.PageCount);
        PdfTestKit.AssertPdf(r.OutputPath, r.BytesWritten, r.PageCount, PdfTestKit.Customer, "転職の相談", "命式サマリー", _chart.DayPillar.Pillar.Kanji, "前回鑑定の要点", "新規 様子見");

        var empty = exporter.Export(new PrepSheetPdfRequest(Today, [], Path.Combine(_kit.Out, "empty")));
        // An empty appointment list still produces one page carrying the no-appointments notice.
        PdfTestKit.AssertPdf(empty.OutputPath, empty.BytesWritten, 1, "本日の鑑定予定はありません。");
    }

    [Fact]
    public void TextReport_WritesTxtWithBom_AndRtfWithout()
    {
        var reading = _kit.Read();
        var exporter = new TextReportExporter();
        // Both formats share every argument except the format and a subfolder named by its label.
        TextReportExportResult Export(TextReportFormat format) => exporter.Export(new TextReportExportRequest(PdfTestKit.Customer, "総合鑑定", "高尾標準",
            reading.Text.DeliveryText, [new ReadingLineDto("陰占", "日柱", _chart.DayPillar.Pillar.Kanji, "")], Path.Combine(_kit.Out, format.Label()), format, null));

        var txt = Export(TextReportFormat.PlainText);
        var bytes = File.ReadAllBytes(txt.OutputPath);
        Assert.Equal(bytes.Length, txt.BytesWritten);
        // The text file must start with the UTF-8 byte order mark EF BB BF.
        Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes[..3]);
        Assert.Contains(PdfTestKit.Customer, Encoding.UTF8.GetString(bytes));
        Assert.EndsWith("_鑑定文.txt", txt.OutputPath);

        var rtf = Export(TextReportFormat.Rtf);
        // The RTF file must start with the RTF header and, unlike the text file, have no BOM.
        Assert.StartsWith(@"{\rtf", File.ReadAllText(rtf.OutputPath));
        Assert.EndsWith("_鑑定文.rtf", rtf.OutputPath);
    }

    [Fact]
    public void Ics_WritesTheAppointmentsInsideTheRange()
    {
        var at = new DateTimeOffset(Today.ToDateTime(new TimeOnly(10, 0)));
        var appointments = new[]
        {
            new AppointmentDto("a1", PdfTestKit.Customer, at.AddDays(1), 8000, "仕事", "予約", ""),
            new AppointmentDto("a2", "佐藤 花子", at.AddDays(40), 8000, "恋愛", "予約", ""),
        };
        // The window is 30 days from Today: the appointment at +1 day falls inside it and the one
        // at +40 days falls outside, so EventCount is 1.
        var r = new IcsExporter().Export(new IcsExportRequest(appointments, Today, 30, _kit.Out));

        var bytes = File.ReadAllBytes(r.OutputPath);
        Assert.Equal(1, r.EventCount);
        Assert.Equal(bytes.Length, r.BytesWritten);
        Assert.StartsWith("BEGIN:VCALENDAR", Encoding.UTF8.GetString(bytes));
        Assert.Contains(PdfTestKit.Customer, Encoding.UTF8.GetString(bytes));
    }
}
