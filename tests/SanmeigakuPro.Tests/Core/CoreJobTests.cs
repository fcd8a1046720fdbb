/*
 * Exercises the calculation engine end to end for one shared chart: a male born 1985-06-15 under
 * TAKAO_STANDARD. The tests check pillars, void groups, luck cycles, monthly and annual fortunes,
 * compatibility, day scans, calendars and derived content. CoreSetup builds the term provider,
 * engine and rule-set catalog once as static fields, and every test reads them. The provider is
 * loaded from a path under a fresh random temp folder, so no CSV is found and fallback terms are
 * used. Expected values such as the 12:00 term times and the approximate_fallback master version
 * rest on that.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Rulesets;

namespace SanmeigakuPro.Tests.Core;

/// <summary>The engine as App.ConfigureServices builds it, without the bundled term CSV (fallback terms).</summary>
internal static class CoreSetup
{
    /// <summary>
    /// The new GUID folder makes the path point at nothing, so LoadOrFallback takes its fallback
    /// branch. The solstice file argument is null, so solstices are estimated, as the 2000 solstice
    /// check below shows.
    /// </summary>
    public static readonly ISolarTermProvider Terms = CsvSolarTermProvider.LoadOrFallback(
        Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "solar_terms_setsu_jst_1900_2100.csv"), null);
    /// <summary>
    /// Static readonly fields initialise in textual order, so Terms already exists when the engine
    /// is built from it.
    /// </summary>
    public static readonly SanmeigakuCalculationEngine Engine = new(Terms);
    /// <summary>
    /// No user rule-set store is given; RuleSetTests builds the same catalog and finds eleven
    /// entries.
    /// </summary>
    public static readonly DefaultRuleSetCatalog Catalog = new(null);

    /// <summary>
    /// Always passes 2025 as the last Calculate argument, the same year the fortune tests query.
    /// GetRequired throws on an unknown id, so a mistyped rule set fails the test instead of
    /// silently using another one.
    /// </summary>
    public static ChartResult Chart(string birth, string ruleSet = "TAKAO_STANDARD", Gender gender = Gender.Male, string name = "山田太郎") =>
        Engine.Calculate(new BirthProfile(name, DateOnly.Parse(birth), gender), Catalog.GetRequired(ruleSet).Profile, 2025);
}

public class CoreJobTests
{
    /// <summary>
    /// Computed once when the class is first used and shared by most tests. Its month pillar 壬午
    /// lies in its own 午未 void pair, which several assertions below depend on.
    /// </summary>
    private static readonly ChartResult Taro = CoreSetup.Chart("1985-06-15");

    [Fact]
    public void Calculate_TakaoStandard_FillsPillarsVoidStarsLuckAndAdvancedAnalysis()
    {
        var c = Taro;
        // Year, month and day pillars, in that order, three in all.
        Assert.Equal(["乙丑", "壬午", "乙酉"], c.Pillars.Select(p => p.Pillar.Kanji));
        Assert.Equal("午未", c.Tenchusatsu.GroupBranches);
        Assert.Equal(["頭", "胸", "腹", "左手", "右手"], c.JintaiStars.Select(s => s.Position));
        Assert.Equal(3, c.JuseiEntries.Count);
        Assert.Equal(10, c.LuckCycles.Count);
        Assert.NotNull(c.Shugojin);
        Assert.Equal("approximate_fallback", c.MasterVersion);
        // 壬午 is one of the seven 異常干支; the 午 month branch lies in the 午未 void pair.
        var hit = Assert.Single(c.AbnormalKanshi);
        Assert.Equal(("月柱", "壬午"), (hit.Position, hit.Kanji));
        var entry = Assert.Single(c.ShukumeiChusatsu.Entries);
        Assert.Equal(("月柱", "生月中殺"), (entry.Pillar, entry.Label));
        Assert.Equal(["月柱"], c.ShukumeiChusatsu.Pillars);
        Assert.False(c.ShukumeiChusatsu.IsNijuChusatsu || c.ShukumeiChusatsu.HasNichizaChusatsu || c.ShukumeiChusatsu.HasSeijitsuChusatsu);
        // Five groups whose counts add up to 5.
        Assert.Equal(5, c.Honnou.Rows.Count);
        Assert.Equal(5, c.Honnou.Rows.Sum(r => r.Count));
        // Missing must be exactly the zero-count groups, in row order.
        Assert.Equal(c.Honnou.Rows.Where(r => r.Count == 0).Select(r => r.Group), c.Honnou.Missing);
        // Under this rule set the kaiun element comes from Shugojin. RuleSetTests shows
        // LIGHT_KANTEI, which has no Shugojin, using another basis.
        Assert.Equal(c.Shugojin!.PrimaryElement, c.KaiunGuide.Element);
        Assert.All(new[] { c.KaiunGuide.Colors, c.KaiunGuide.Direction, c.KaiunGuide.Season, c.KaiunGuide.GoodKanshi, c.Honnou.Summary, c.ShukumeiChusatsu.Summary }, s => Assert.NotEmpty(s));
        Assert.NotEmpty(c.Koun.Years);
        Assert.Contains(c.SpecialPattern.Hits, h => h.Name == "異常干支");
    }

    [Fact]
    public void Calculate_ToujiSetsu_SwitchesYearAtTheWinterSolstice()
    {
        // Fallback solstice 2000 = midpoint of 大雪 (12/7) and the 小寒 of January 2001 = 12/22.
        Assert.Equal(new DateTime(2000, 12, 22, 12, 0, 0), CoreSetup.Terms.FindWinterSolstice(2000));
        // The 12-25 birth is after the 12-22 fallback solstice. The standard set still changes
        // year at 立春 and keeps 庚辰, while TOUJI_SETSU already gives next year's 辛巳. A 12-21 birth
        // is before the solstice, so it stays 庚辰.
        Assert.Equal("庚辰", CoreSetup.Chart("2000-12-25").YearPillar.Pillar.Kanji);
        Assert.Equal("辛巳", CoreSetup.Chart("2000-12-25", "TOUJI_SETSU").YearPillar.Pillar.Kanji);
        Assert.Equal("庚辰", CoreSetup.Chart("2000-12-21", "TOUJI_SETSU").YearPillar.Pillar.Kanji);
        // The last fallback year still has its 小寒 (January 2101) for the estimate.
        Assert.Equal(2100, CoreSetup.Terms.FindWinterSolstice(2100).Year);
    }

    [Fact]
    public void BundledMasters_GiveTheRealTermAndSolsticeTimes()
    {
        // Reads the master CSVs copied beside the test assembly. A MasterVersion joining both file
        // names with '+' shows both files were loaded instead of the fallback.
        var masters = Path.Combine(AppContext.BaseDirectory, "resources", "masters");
        var terms = CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(masters, "solar_terms_setsu_jst_1900_2100.csv"), Path.Combine(masters, "winter_solstice_jst_1900_2100.csv"));
        Assert.Equal("solar_terms_setsu_jst_1900_2100+winter_solstice_jst_1900_2100", terms.MasterVersion);
        Assert.Equal(new DateTime(2024, 12, 21, 18, 21, 0), terms.FindWinterSolstice(2024));
        // 小寒 2026 starts 1/5 17:23, so a birth that day is in the 丑 month; the fallback's 1/6 12:00 says 子.
        var profile = CoreSetup.Catalog.GetRequired("TAKAO_STANDARD").Profile;
        var birth = new BirthProfile("山田太郎", new DateOnly(2026, 1, 5), Gender.Male);
        // Same birth and profile in both calculations; only the term provider differs, so the
        // month difference comes solely from the term times.
        Assert.Equal("己丑", new SanmeigakuCalculationEngine(terms).Calculate(birth, profile, 2025).MonthPillar.Pillar.Kanji);
        Assert.Equal("戊子", CoreSetup.Engine.Calculate(birth, profile, 2025).MonthPillar.Pillar.Kanji);
    }

    [Fact]
    public void MonthlyFortunes_And_AnnualRange()
    {
        // Twelve rows run from 立春 2025 to 小寒 2026, each labelled with the year its term starts in.
        var months = CoreSetup.Engine.BuildMonthlyFortunes(Taro, 2025);
        Assert.Equal(12, months.Count);
        Assert.Equal(("立春", 2025, "戊寅"), (months[0].TermName, months[0].Year, months[0].Pillar.Kanji));
        Assert.Equal(("小寒", 2026), (months[11].TermName, months[11].Year));
        Assert.True(months.Single(m => m.TermName == "芒種").IsTenchusatsu);
        // Index 4 is 芒種 (立春, 啓蟄, 清明, 立夏, 芒種), the row covering most of June, so calendar month 6
        // maps to months[4].
        Assert.Same(months[4], MonthlyFortuneCalendar.RowForCalendarMonth(months, 2025, 6));

        var years = CoreSetup.Engine.BuildAnnualFortuneRange(Taro, 2025, 3);
        Assert.Equal([2025, 2026, 2027], years.Select(y => y.Year));
        Assert.Equal(["乙巳", "丙午", "丁未"], years.Select(y => y.Pillar.Kanji));
        // 2025 乙巳 is outside the 午未 pair; 2026 丙午 and 2027 丁未 fall inside it.
        Assert.Equal([false, true, true], years.Select(y => y.IsTenchusatsu));
        // A request for 500 years returns 120, so the range is capped at 120 entries.
        Assert.Equal(120, CoreSetup.Engine.BuildAnnualFortuneRange(Taro, 2025, 500).Count);
    }

    [Fact]
    public void Compatibility_OfTwoCharts_AndOfAGroup()
    {
        var hanako = CoreSetup.Chart("1987-11-03", gender: Gender.Female, name: "佐藤花子");
        var r = CompatibilityAnalyzer.Analyze(Taro, hanako);
        // Only the range is checked, so any score from 5 to 98 passes.
        Assert.InRange(r.TotalScore, 5, 98);
        Assert.Equal(5, r.Themes.Count);
        Assert.Equal(("山田太郎", "佐藤花子"), (r.NameA, r.NameB));

        // Three members give three pairs (3 choose 2). The third chart uses the Chart defaults.
        var g = GroupCompatibilityAnalyzer.Analyze([("太郎", Taro), ("花子", hanako), ("次郎", CoreSetup.Chart("2010-02-20"))]);
        Assert.Equal(3, g.Pairs.Count);
        // The first pair is the same two charts, in input order, so its score must equal the
        // two-chart score.
        Assert.Equal(r.TotalScore, g.Pairs[0].Score);
        Assert.NotEmpty(g.Summary);
    }

    [Fact]
    public void AuspiciousDays_DateJudgement_AndTakujitsuScan()
    {
        var june = AuspiciousDayCalculator.ForMonth(Taro, 2025, 6);
        // June has 30 days, one row each.
        Assert.Equal(30, june.Count);
        // Void days are the 午/未 days of the chart's 午未 group.
        Assert.All(june, d => Assert.Equal(d.Kanji[1] is '午' or '未', d.IsTenchusatsuDay));
        Assert.All(june, d => Assert.Contains(d.Mark, new[] { "◎", "○", "△", "・" }));

        var f = DateFortuneAnalyzer.Analyze(Taro, new DateOnly(2025, 6, 15));
        Assert.Equal(SanmeigakuCalculationEngine.DayPillar(new DateOnly(2025, 6, 15)).Kanji, f.Kanji);
        Assert.NotEmpty(f.Headline);

        // Although 200 days are requested, the count equals MaxDays. The first 30 rows must match
        // the June calendar's day pillars in order, so the scan starts on the given date.
        var scan = TakujitsuScanner.Scan(Taro, new DateOnly(2025, 6, 1), 200);
        Assert.Equal(TakujitsuScanner.MaxDays, scan.Count);
        Assert.Equal(june.Select(d => d.Kanji), scan.Take(30).Select(c => c.Kanji));
    }

    [Fact]
    public void PerpetualCalendar_Month_AndDatesBeforeTheFirstTerm()
    {
        // 2024 is a leap year, so February has 29 days. Fallback 立春 is 2/4 at 12:00. That makes
        // 2/3 still 癸卯 year, 乙丑 month, while the whole of 2/4 already gets 甲辰, 丙寅 and the setsu
        // label.
        var feb = PerpetualCalendarBuilder.ForMonth(CoreSetup.Terms, 2024, 2);
        Assert.Equal(29, feb.Days.Count);
        var d3 = feb.Days[2];
        var d4 = feb.Days[3];
        Assert.Equal(("癸卯", "乙丑", false), (d3.YearPillar.Kanji, d3.MonthPillar.Kanji, d3.IsSetsuDay));
        Assert.Equal(("甲辰", "丙寅", "立春 12:00節入り"), (d4.YearPillar.Kanji, d4.MonthPillar.Kanji, d4.SetsuLabel));

        // 1900-01-01…02-03 precede the first term (立春 1900): the 丑 month of 己亥.
        var jan1900 = PerpetualCalendarBuilder.ForMonth(CoreSetup.Terms, 1900, 1);
        Assert.All(jan1900.Days, d => Assert.Equal(("己亥", "丁丑"), (d.YearPillar.Kanji, d.MonthPillar.Kanji)));
        // ResolveAt still returns a term for a date before the first 立春: a 小寒 entry paired with
        // 丁丑.
        var (pillar, term) = SetsuMonthPillarResolver.ResolveAt(CoreSetup.Terms, new DateOnly(1900, 1, 1));
        Assert.Equal(("丁丑", "小寒"), (pillar.Kanji, term.TermName));
        // December 1899 is outside the calendar's range and throws.
        Assert.Throws<ArgumentOutOfRangeException>(() => PerpetualCalendarBuilder.ForMonth(CoreSetup.Terms, 1899, 12));
    }

    [Fact]
    public void OldCalendar_RoundTrip()
    {
        // 2024-02-10 is month 1, day 1, not leap. Format pads the month with a space.
        var old = JapaneseOldCalendar.ToOldCalendar(new DateOnly(2024, 2, 10));
        Assert.Equal(new OldCalendarDate(2024, 1, 1, false), old);
        Assert.Equal("2024年 1月1日", old!.Format());
        Assert.Equal(new DateOnly(2024, 2, 10), JapaneseOldCalendar.ToGregorian(2024, 1, 1, false));
        // 1950 returns null instead of a date, so it lies outside the range the converter covers.
        Assert.Null(JapaneseOldCalendar.ToOldCalendar(new DateOnly(1950, 1, 1)));
    }

    [Fact]
    public void FollowUps_Timeline_AndCockpit()
    {
        var today = new DateOnly(2025, 6, 1);
        // The trailing 1 is passed as is. From 2025-06-01 the events include the 6/6 start of the
        // 芒種 void month and the 40th birthday on 6/15.
        var events = FollowUpDetector.Detect(CoreSetup.Engine, CoreSetup.Terms, "c1", "山田太郎", new DateOnly(1985, 6, 15), Gender.Male, today, 1);
        Assert.Contains(events, e => e.Kind == FollowUpKinds.MonthlyTenchusatsu && e.Date == new DateOnly(2025, 6, 6));
        Assert.Contains(events, e => e.Kind == FollowUpKinds.Birthday && e.Title == "40歳の誕生日");
        // The list must already be sorted by date.
        Assert.Equal(events.OrderBy(e => e.Date), events);

        // Over calendar 2025 the timeline has the 立春 (2/4) year change naming 乙巳 and exactly
        // twelve month changes.
        var timeline = FortuneChangeTimelineBuilder.Build(CoreSetup.Engine, CoreSetup.Terms, Taro, new DateOnly(2025, 1, 1), new DateOnly(2025, 12, 31));
        Assert.Contains(timeline, e => e.Category == "年運" && e.Date == new DateOnly(2025, 2, 4) && e.Title.Contains("乙巳"));
        Assert.Equal(12, timeline.Count(e => e.Category == "月運"));

        // 6/20 lies in the 芒種 month, 壬午, which is a void month for this chart.
        var snap = LiveCockpitSnapshotBuilder.Build(CoreSetup.Engine, CoreSetup.Terms, Taro, new DateOnly(2025, 6, 20));
        Assert.Equal(("壬午", "芒種", true), (snap.ThisMonthPillar.Kanji, snap.ThisMonthTermName, snap.ThisMonthIsTenchusatsu));
        Assert.Equal(2025, snap.ThisYear.Year);
        // The chart owner is 40 on 6/20/2025, so the current luck cycle's age span must contain
        // 40.
        Assert.InRange(40, snap.CurrentLuck!.StartAge, snap.CurrentLuck.EndAge);
    }

    [Fact]
    public void SnsContent_And_SexagenaryLookup()
    {
        var date = new DateOnly(2025, 6, 15);
        var kanji = SanmeigakuCalculationEngine.DayPillar(date).Kanji;
        var card = SnsContentBuilder.BuildTodayKanji(Taro, date);
        // BranchGlyph is the second character of the day pillar.
        Assert.Equal((kanji, kanji[1..]), (card.Kanji, card.BranchGlyph));
        Assert.NotEmpty(card.Hint);
        var born = SnsContentBuilder.BuildTodayBorn(date);
        // DayStem is the first character.
        Assert.Equal(kanji[..1], born.DayStem);
        Assert.NotEmpty(born.JuseiMeaning);
        var week = SnsContentBuilder.BuildWeek(Taro, new DateOnly(2025, 6, 28));
        // The week is the given date plus the six following days, running across the month end
        // (6/28 to 7/4).
        Assert.Equal(Enumerable.Range(0, 7).Select(i => new DateOnly(2025, 6, 28).AddDays(i)), week.Days.Select(d => d.Date));

        var hits = SexagenaryLookup.FindDayPillarDates("乙酉", 1985, 1985);
        Assert.Contains(hits, h => h.Date == new DateOnly(1985, 6, 15));
        // Day pillars repeat every 60 days, so consecutive 乙酉 dates within 1985 are exactly 60
        // days apart. 1985-06-15 is the chart's own day pillar.
        Assert.All(hits.Zip(hits.Skip(1)), p => Assert.Equal(60, p.Second.Date.DayNumber - p.First.Date.DayNumber));
    }
}
