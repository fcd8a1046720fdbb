/*
 * Exercises the application-layer helpers: iCalendar export, plain-text and RTF reports, premium
 * batch planning, prep sheets, theme scores, and the JSON-backed note and settings stores. xUnit
 * builds a new instance of the class for each test, so every test gets its own temporary directory
 * for the store files, and Dispose deletes it recursively. The calculation tests share one static
 * solar-term provider and engine. These are loaded once from the CSV masters under
 * resources/masters in the test output folder.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Domain;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Tests.Application;

public sealed class ApplicationOperationsTests : IDisposable
{
    /// <summary>
    /// Each test instance has its own directory, so the JSON files written by one test never leak
    /// into another.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("sanmei-app-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    // Built as App.ConfigureServices builds them (bundled masters, approximate fallback when absent).
    private static readonly ISolarTermProvider SolarTerms = CsvSolarTermProvider.LoadOrFallback(
        Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv"),
        Path.Combine(AppContext.BaseDirectory, "resources", "masters", "winter_solstice_jst_1900_2100.csv"));

    private static readonly ISanmeigakuCalculationEngine Engine = new SanmeigakuCalculationEngine(SolarTerms);

    /// <summary>
    /// The DateTime values passed in have Kind Unspecified, which the DateTimeOffset constructor
    /// treats as local time. That keeps the expected ICS times, such as 103000 for 10:30,
    /// independent of the machine's time zone.
    /// </summary>
    private static AppointmentDto Appointment(string id, DateTime local, string name, string memo = "") =>
        new(id, name, new DateTimeOffset(local), 10000, "総合鑑定", "予約", memo);

    [Fact]
    public void Ics_WritesAppointmentsInsideWindowSortedAndEscaped()
    {
        var from = new DateOnly(2026, 4, 1);
        // The window starts on 2026-04-01 and runs for 7 days. A (April 1) and B (April 7) fall
        // inside it, and C (April 8) falls outside, so the window ends before from + 7 days. The
        // input order is B, A, C, and the output must put A first.
        var result = IcsCalendarBuilder.Build(
            [
                Appointment("B", new DateTime(2026, 4, 7, 15, 0, 0), "佐藤 花子"),
                Appointment("A", new DateTime(2026, 4, 1, 10, 30, 0), "山田 太郎", "初回, 持参;命式"),
                Appointment("C", new DateTime(2026, 4, 8, 9, 0, 0), "範囲外"),
            ],
            from,
            7);

        Assert.Equal(2, result.EventCount);
        Assert.StartsWith("BEGIN:VCALENDAR\r\n", result.Content);
        Assert.True(result.Content.IndexOf("UID:A@sanmeigaku-pro") < result.Content.IndexOf("UID:B@sanmeigaku-pro"));
        // The times carry no Z suffix, so they are floating local times. The expected DTEND is one
        // hour after the 10:30 start.
        Assert.Contains("DTSTART:20260401T103000\r\nDTEND:20260401T113000\r\n", result.Content);
        // The memo goes into DESCRIPTION, with each comma and semicolon escaped by a backslash, as
        // iCalendar TEXT values require.
        Assert.Contains("DESCRIPTION:初回\\, 持参\\;命式\r\n", result.Content);
        Assert.DoesNotContain("範囲外", result.Content);
        Assert.EndsWith("END:VCALENDAR\r\n", result.Content);
    }

    [Fact]
    public void TextReports_PlainAndRtfCarryReadingAndRelevantSummaryGroups()
    {
        // The group names are out of order on purpose. 年運 is listed before 陰占 but must print after
        // it, and the メモ line must not appear at all. The braces in the reading text test RTF
        // escaping.
        var request = new TextReportExportRequest(
            "山田 太郎", "総合", "高尾標準", "【総合所見】\n芯の強い{人}です。",
            [
                new ReadingLineDto("年運", "2026", "丙午", ""),
                new ReadingLineDto("陰占", "日柱", "甲子", "天中殺なし"),
                new ReadingLineDto("メモ", "非表示", "x", ""),
            ],
            _dir, TextReportFormat.PlainText, null);

        var plain = PlainTextReportBuilder.Build(request);
        Assert.Contains("山田 太郎 様　鑑定書（総合）", plain);
        Assert.True(plain.IndexOf("【陰占】") < plain.IndexOf("【年運】"));
        // A line is written as item：value, followed by the note in full-width parentheses when the
        // note is not empty.
        Assert.Contains("・日柱：甲子（天中殺なし）", plain);
        Assert.DoesNotContain("非表示", plain);
        Assert.Equal("txt", TextReportFormat.PlainText.Label());

        var rtf = RtfReportBuilder.Build(request with { Format = TextReportFormat.Rtf });
        Assert.StartsWith(@"{\rtf1\ansi\ansicpg932", rtf);
        Assert.EndsWith("}", rtf);
        // A line in 【】 brackets becomes its own bold paragraph in font 1.
        Assert.Contains(@"{\f1\b " + RtfReportBuilder.EscapeRtfText("【総合所見】") + @"\b0\par}", rtf);
        // 0x82AF is 33455, which is above 32767. It is written as 33455 − 65536 = −32081, and the
        // literal braces become \{ and \}.
        Assert.Contains(@"\u-32081?\u12398?\u24375?\u12356?\{\u20154?\}", rtf); // 芯の強い{人}: 芯 U+82AF is written signed
        Assert.DoesNotContain(RtfReportBuilder.EscapeRtfText("非表示"), rtf);
        Assert.Equal("rtf", TextReportFormat.Rtf.Label());
    }

    [Fact]
    public void PremiumBatch_SelectsCustomersWithBirthDateAndParsesKinds()
    {
        // A default DateOnly counts as no birth date. Customer 2 is therefore skipped and reported
        // by name, not by id.
        CustomerListItemDto Customer(string id, DateOnly birth) =>
            new(id, "顧客" + id, "", birth, null, Gender.Female, null);
        var customers = new[] { Customer("1", new DateOnly(1980, 1, 2)), Customer("2", default), Customer("3", new DateOnly(1990, 3, 4)) };

        var all = PremiumBatchPlanner.SelectTargets(customers);
        Assert.Equal(["1", "3"], all.Targets.Select(c => c.CustomerId));
        Assert.Equal(["顧客2"], all.SkippedNoBirthDateNames);
        // When an id list is given, only listed customers are kept, and the unknown id 9 is simply
        // ignored.
        Assert.Equal(["3"], PremiumBatchPlanner.SelectTargets(customers, ["3", "9"]).Targets.Select(c => c.CustomerId));

        // Parsing ignores case and unknown tokens, and keeps only the first occurrence of each
        // kind in input order. A string with no known kind, such as x, gives all three kinds in
        // the order Techo, Diff, Monthly.
        Assert.Equal([PremiumBatchKind.Diff, PremiumBatchKind.Techo], PremiumBatchPlanner.ParseKinds("Diff, techo, DIFF, x"));
        Assert.Equal([PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly], PremiumBatchPlanner.ParseKinds("x"));
        Assert.Equal("月運深掘りレポート", PremiumBatchKind.Monthly.Label());
    }

    [Fact]
    public void PrepSheet_BuildsChartSnapshotAndLastSessionForKnownCustomer()
    {
        var target = new DateOnly(2026, 4, 10);
        var appointment = Appointment("A1", new DateTime(2026, 4, 10, 14, 0, 0), "山田 太郎", "転職相談");
        var customer = new PrepSheetContentBuilder.CustomerLookup("C1", "山田 太郎", new DateOnly(1985, 6, 15), Gender.Male);
        var session = new ReadingSessionDto("S1", new DateTimeOffset(2025, 12, 1, 12, 0, 0, TimeSpan.Zero), "仕事", "TAKAO_STANDARD", "", "{}");
        // The note is 230 characters long, and the summary checked below is 221 characters, so
        // long notes are cut down.
        var note = new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 60, new string('あ', 230));

        // The snapshot year follows the target date (2026), not today's date.
        var entry = PrepSheetContentBuilder.Build(Engine, SolarTerms, appointment, customer, target, session, note);

        Assert.Equal("転職相談", entry.Memo);
        Assert.NotNull(entry.Chart);
        Assert.Equal(2026, entry.Snapshot!.ThisYear.Year);
        // The last-session summary is the session's creation time converted to local time as
        // yyyy/MM/dd, then a space, then its theme.
        Assert.Equal($"{session.CreatedAt.ToLocalTime():yyyy/MM/dd} 仕事", entry.LastReadingSummary);
        Assert.Equal(221, entry.LastCockpitNoteSummary!.Length);
        Assert.InRange(entry.RecentChanges.Count, 0, 3);

        // With no customer, session or note, the builder still returns an entry, but it has no
        // chart and no recent changes.
        var unknown = PrepSheetContentBuilder.Build(Engine, SolarTerms, appointment, null, target, null, null);
        Assert.Null(unknown.Chart);
        Assert.Empty(unknown.RecentChanges);
    }

    [Fact]
    public void ThemeScores_OneRowPerThemeAndYearWithTenchusatsuAsAdjust()
    {
        // The chart is computed for 2026, and the annual range covers the 12 years 2020 through
        // 2031.
        var chart = Engine.Calculate(new BirthProfile("山田 太郎", new DateOnly(1985, 6, 15), Gender.Male), FollowUpDetector.DefaultProfile, 2026);
        var annuals = Engine.BuildAnnualFortuneRange(chart, 2020, 12);

        var scores = ThemeScoreCalculator.Compute(chart, annuals);

        // Every theme gets one row per year, so the count is themes × 12. The next assertion makes
        // sure the range contains at least one tenchusatsu year, so that branch of the loop really
        // runs.
        Assert.Equal(ThemeScoreCalculator.AllThemes.Count * 12, scores.Count);
        Assert.Contains(annuals, a => a.IsTenchusatsu);
        foreach (var s in scores)
        {
            var annual = annuals.Single(a => a.Year == s.Year);
            if (annual.IsTenchusatsu)
            {
                Assert.Equal(ThemeScoreCalculator.LevelAdjust, s.Level);
                Assert.Contains("ANNUAL:天中殺", s.ReasonCode);
            }
            else if (s.Theme == ThemeKind.Wealth && s.Level != ThemeScoreCalculator.LevelAdjust)
            {
                // In a plain year, the Wealth level is the number of ;-separated reason codes. For
                // example, A;B gives 2, and NONE gives 0. The ANNUAL:<star> code appears exactly
                // when that year's star is 禄存星 or 司禄星.
                Assert.Equal(s.ReasonCode == "NONE" ? 0 : s.ReasonCode.Split(';').Length, s.Level);
                Assert.Equal(annual.Shusei is "禄存星" or "司禄星", s.ReasonCode.Contains("ANNUAL:" + annual.Shusei));
            }
        }

        // A year void for one partner and without any relationship hit for the other is one to adjust.
        var partner = Engine.Calculate(new BirthProfile("山田 花子", new DateOnly(1988, 3, 3), Gender.Female), FollowUpDetector.DefaultProfile, 2026);
        var partnerAnnuals = Engine.BuildAnnualFortuneRange(partner, 2020, 12);
        var own = ThemeScoreCalculator.Compute(chart, annuals, [ThemeKind.Relationship]);
        var theirs = ThemeScoreCalculator.Compute(partner, partnerAnnuals, [ThemeKind.Relationship]);
        var overlap = ThemeScoreCalculator.ComputeCompatibilityOverlap(chart, annuals, "太郎", partner, partnerAnnuals, "花子");
        // Both ranges start in 2020 and run 12 years, so index i in own, theirs and overlap refers
        // to the same year. The cases picked are those where one partner scores 3 and the other 0.
        var oneSided = overlap.Where((s, i) => (own[i].Level, theirs[i].Level) is (3, 0) or (0, 3)).ToList();
        Assert.NotEmpty(oneSided);
        Assert.All(oneSided, s => Assert.Equal(ThemeScoreCalculator.LevelAdjust, s.Level));
    }

    [Fact]
    public void CockpitNotes_AppendUpdateDeletePerCustomer()
    {
        // All customers share one file. Notes are grouped by customer id, and entries are looked
        // up by EntryId.
        var store = new JsonCockpitNoteStore(Path.Combine(_dir, "cockpit-notes.json"));
        store.Append("C1", new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 30, "最初のメモ", "N1"));
        store.Append("C1", new CockpitNoteEntry(DateTimeOffset.Now, "恋愛", 45, "次のメモ"));
        store.Append("C2", new CockpitNoteEntry(DateTimeOffset.Now, "健康", 10, "別の顧客"));

        var notes = store.Load("C1");
        Assert.Equal(2, notes.Count);
        // The second note was saved without an id and gets one starting with N-legacy-. Loading
        // again returns the same id, so later Update and Delete calls can find it.
        Assert.StartsWith("N-legacy-", notes[1].EntryId);
        Assert.Equal(notes[1].EntryId, store.Load("C1")[1].EntryId);

        store.Update("C1", notes[1] with { Text = "書き直し" });
        store.Delete("C1", "N1");
        Assert.Equal(["書き直し"], store.Load("C1").Select(n => n.Text));
        Assert.Single(store.Load("C2"));
        // notes[0] (N1) was deleted above, so updating it fails instead of adding it back.
        Assert.Throws<InvalidOperationException>(() => store.Update("C1", notes[0]));
    }

    [Fact]
    public void CockpitNotes_UnreadableFileIsNeverOverwritten()
    {
        var path = Path.Combine(_dir, "cockpit-notes.json");
        File.WriteAllText(path, "{ broken");
        var store = new JsonCockpitNoteStore(path);

        // A file that cannot be parsed makes Append throw InvalidDataException before anything is
        // written, so the notes in it are kept.
        Assert.Throws<InvalidDataException>(() => store.Append("C1", new CockpitNoteEntry(DateTimeOffset.Now, "仕事", 1, "x")));
        Assert.Equal("{ broken", File.ReadAllText(path));
    }

    [Fact]
    public void SettingsStores_GiveDefaultsWithoutFileThenKeepWhatWasSaved()
    {
        var mail = new JsonMailTemplateStore(Path.Combine(_dir, "mail-templates.json"));
        // When there is no file, the defaults are returned, and the greeting contains the
        // {customerName} placeholder. Reloading through a new store compares the whole record by
        // value.
        Assert.Contains("{customerName}", mail.Load().Greeting);
        mail.Save(new MailTemplateSet("{customerName} 様", "敬具", "保証しません"));
        Assert.Equal(new MailTemplateSet("{customerName} 様", "敬具", "保証しません"), new JsonMailTemplateStore(Path.Combine(_dir, "mail-templates.json")).Load());

        var profilePath = Path.Combine(_dir, "practitioner-profile.json");
        var profiles = new JsonPractitionerProfileStore(profilePath, SanmeiBranding.DefaultProfile);
        // When there is no file, the store returns the exact default instance it was given, not a
        // copy.
        Assert.Same(SanmeiBranding.DefaultProfile, profiles.Load());
        var mine = SanmeiBranding.DefaultProfile with { PractitionerName = "星野 蒼", SubName = "算命学鑑定室" };
        profiles.Save(mine);
        var loaded = new JsonPractitionerProfileStore(profilePath, SanmeiBranding.DefaultProfile).Load();
        Assert.Equal(mine, loaded);
        // Brand joins PractitionerName and SubName with a full-width space. The disclaimer matches
        // the default BoilerplateText, which mine kept unchanged.
        Assert.Equal("星野 蒼　算命学鑑定室", loaded.Brand);
        Assert.Equal(SanmeiBranding.DefaultProfile.BoilerplateText, loaded.Disclaimer);

        var statePath = Path.Combine(_dir, "app-state.json");
        var state = new JsonAppStateStore(statePath);
        Assert.Null(state.GetLastPdfFolder());
        Assert.False(state.GetAskPdfLocationEachTime());
        // Neither setter is followed by a save call, but a fresh store on the same path reads both
        // values back. So each setter writes to the file on its own.
        state.SetLastPdfFolder(_dir);
        state.SetAskPdfLocationEachTime(true);
        var reread = new JsonAppStateStore(statePath);
        Assert.Equal(_dir, reread.GetLastPdfFolder());
        Assert.True(reread.GetAskPdfLocationEachTime());
    }
}
