/*
 * Checks reading text, the rule set catalog and user rule sets, the premium text libraries, axis
 * labels and batch CSV processing, using real services over solar-term masters read from the test
 * output folder. xUnit constructs the class once per test, so each test gets its own temp folder
 * and user rule set file, and `Dispose` deletes them. Most tests chart the same male 1985-06-15
 * profile through `ExecuteReadingUseCase` and then pass the chart or profile to the generator,
 * analyzer or library being checked.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Application;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Text;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Tests.Text;

/// <summary>Composed as App.ConfigureServices does, with the user rule set in a temp folder.</summary>
public sealed class TextJobTests : IDisposable
{
    /// <summary>
    /// Each instance's temp folder holds `user-ruleset.json` and any CSVs a test writes. It is
    /// deleted recursively in `Dispose`.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("sanmei-text-").FullName;
    private readonly JsonUserRuleSetStore _store;
    private readonly DefaultRuleSetCatalog _catalog;
    private readonly SanmeigakuCalculationEngine _engine;
    private readonly ExecuteReadingUseCase _reading;
    /// <summary>
    /// A shared fixed input. Its 1985 birth year is why the tests expect the year pillar 乙丑.
    /// </summary>
    private static readonly BirthProfile Taro = new("山田 太郎", new DateOnly(1985, 6, 15), Gender.Male);

    public TextJobTests()
    {
        // This flag is static, so setting it affects the whole test process, not just this
        // instance.
        PremiumReadingLibrary.Enabled = true; // App: AppEdition.IsPremium
        _store = new JsonUserRuleSetStore(Path.Combine(_dir, "user-ruleset.json"));
        // The catalog is built over the store, so its USER_DEFINED entry comes from the temp file.
        _catalog = new DefaultRuleSetCatalog(_store);
        var masters = Path.Combine(AppContext.BaseDirectory, "resources", "masters");
        _engine = new SanmeigakuCalculationEngine(CsvSolarTermProvider.LoadOrFallback(
            Path.Combine(masters, "solar_terms_setsu_jst_1900_2100.csv"), Path.Combine(masters, "winter_solstice_jst_1900_2100.csv")));
        // The use case takes the catalog, the store, the engine and the professional text
        // generator, the same four parts the other tests rely on.
        _reading = new ExecuteReadingUseCase(_catalog, _store, _engine, new ProfessionalReadingTextGenerator());
    }

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ProfessionalReading_HasThemeAndPremiumSections_AndNoBannedWords()
    {
        var chart = _reading.Execute(Taro, "TAKAO_STANDARD", "仕事", 2024).Chart;
        var text = new ProfessionalReadingTextGenerator().Generate(chart, "仕事");
        // Some entries are only the start or end of a heading, because the middle of those
        // headings varies with the chart.
        foreach (var heading in new[] { "【総合所見（仕事）】", "【人体星図の深読み", "【十二大従星の深読み", "【天中殺×人間関係の深読み】",
                     "【仕事の深掘り①", "の仕事・適職】", "【守護神の活かし方の深読み", "【年運の深読み", "【本書の位置づけ・免責】" })
            Assert.Contains(heading, text.DraftText);
        Assert.Empty(text.QualityWarnings);
    }

    [Fact]
    public void CompatibilityReading_CoversBothChartsAndCenterStarPair()
    {
        var a = _reading.Execute(Taro, "TAKAO_STANDARD", "相性鑑定").Chart;
        var b = _reading.Execute(new BirthProfile("サンプル 花子", new DateOnly(1990, 9, 20), Gender.Female), "TAKAO_STANDARD", "相性鑑定").Chart;
        var result = CompatibilityAnalyzer.Analyze(a, b);
        var text = new CompatibilityReadingTextGenerator().Generate(a, b, result);
        Assert.Contains("山田 太郎", text);
        Assert.Contains("【総括ポイント】", text);
        // Pair lookup must be order-independent: swapping the two genmei returns the very same
        // entry object.
        Assert.StartsWith("【中心星の相性】\n", PremiumReadingLibrary.BuildCompatibilitySectionText(result.CenterStarA, result.CenterStarB));
        Assert.Same(PremiumReadingLibrary.FindCompatibilityPair(a.Genmei, b.Genmei), PremiumReadingLibrary.FindCompatibilityPair(b.Genmei, a.Genmei));
    }

    [Fact]
    public void PremiumLibrary_ListsEveryCategory_AndFindsEntriesForAChart()
    {
        var all = PremiumReadingLibrary.AllEntries().ToList();
        // Exactly 17 categories are expected. Category plus key must be unique across entries, and
        // no body may contain any of the listed absolute phrases.
        Assert.Equal(17, all.Select(e => e.Category).Distinct().Count());
        Assert.Equal(all.Count, all.Select(e => e.Category + e.Key).Distinct().Count());
        Assert.All(all, e => Assert.DoesNotMatch("必ず成功|絶対に|100%|不幸になる|死ぬ|破滅", e.Body));

        var chart = _reading.Execute(Taro, "TAKAO_STANDARD", "総合鑑定", 2024).Chart;
        Assert.All(chart.JintaiStars, j => Assert.NotNull(PremiumReadingLibrary.FindShuseiPosition(j.Star, j.Position)));
        Assert.All(ShuseiDomainLibrary.Domains, d => Assert.NotNull(PremiumReadingLibrary.FindShuseiDomain(chart.Genmei, d)));
        Assert.All(chart.JuseiEntries, j => Assert.NotNull(PremiumReadingLibrary.FindJuseiPhase(j.Star, j.Period)));
        Assert.All(chart.LuckCycles, l => Assert.NotNull(PremiumReadingLibrary.FindJuseiDecadeTheme(l.Jusei)));
        Assert.All(chart.LuckCycles, l => Assert.NotNull(PremiumReadingLibrary.FindShuseiDecadeTheme(l.Shusei)));
        Assert.All(TenchusatsuDomainLibrary.Domains, d => Assert.NotNull(PremiumReadingLibrary.FindTenchusatsuDomain(chart.Tenchusatsu.GroupBranches, d)));
        // `[..1]` passes a one-element slice holding only the first primary stem.
        Assert.NotNull(PremiumReadingLibrary.FindShugojinStem(chart.Shugojin!.PrimaryStems[..1]));
        Assert.NotNull(PremiumReadingLibrary.AnnualShuseiLeadSentence(chart.AnnualFortunes[0].Shusei));
        Assert.NotNull(FortuneFlowLibrary.FindAnnualJusei(chart.AnnualFortunes[0].Jusei));
        // The library must return null for this star and position pair, so lookups are not
        // expected to always succeed.
        Assert.Null(PremiumReadingLibrary.FindShuseiPosition("貫索星", "足"));
    }

    [Fact]
    public void EveryIsouAndNayinHitKind_ResolvesToATechniqueWithEntriesInBothScopes()
    {
        var chart = _reading.Execute(Taro, "TAKAO_STANDARD", "総合鑑定", 2024).Chart;
        var (y, m, d) = (chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar);
        // Indices 1 to 60 give the 60 pillars. The hit list combines annual hits against the
        // chart, nayin hits, and every ordered pillar pair (60 × 60 = 3600) checked against the
        // year pillar.
        var pillars = Enumerable.Range(1, 60).Select(Sexagenary.PillarFromIndex).ToList();
        var hits = pillars.SelectMany(p => IsouAnalyzer.AnalyzeAgainstFull(y, m, d, "年運", p).Select(h => (h.Kind, h.Note)))
            .Concat(pillars.SelectMany(p => NayinRichinAnalyzer.AnalyzeAgainst(y, m, d, "年運", p).Select(h => (h.Kind, h.Note))))
            .Concat(pillars.SelectMany(p => pillars.SelectMany(q => IsouAnalyzer.Analyze(p, q, y))).Select(h => (h.Kind, h.Note)))
            .ToList();
        // At least one 子卯の刑 hit must occur, so the loop is sure to cover that case.
        Assert.Contains(hits, h => h.Note.StartsWith("子卯の刑"));
        foreach (var (kind, note) in hits)
        {
            var technique = IsouComboLibrary.ResolveTechnique(kind, note);
            Assert.NotNull(technique);
            Assert.NotNull(IsouComboLibrary.Find(technique, "命式内"));
            Assert.NotNull(IsouComboLibrary.Find(technique, "後天運"));
        }
    }

    [Fact]
    public void ExecuteReading_GivesChartTextMonthlyRows_AndComparesEveryRuleSet()
    {
        var result = _reading.Execute(Taro, "TAKAO_STANDARD", "総合鑑定", 2024);
        Assert.Equal("乙丑", result.Chart.YearPillar.Pillar.Kanji);
        Assert.Contains("【総合所見（総合鑑定）】", result.Text.DeliveryText);
        // The 2024 reading is expected to carry 24 monthly rows.
        Assert.Equal(24, result.MonthlyFortunes.Count);
        Assert.Throws<InvalidOperationException>(() => _reading.Execute(Taro, "SAN2SEIRYU_JIS2004", "総合鑑定"));

        var rows = _reading.CompareAllRuleSets(Taro, 2024);
        // Comparison rows follow catalog order, and the first row is marked as the baseline.
        // SOKE_KEI differs only in luck start, and LIGHT_KANTEI shows a dash for energy.
        Assert.Equal(_catalog.GetAll().Select(r => r.RuleSetId), rows.Select(r => r.RuleSetId));
        Assert.Equal("基準", rows[0].DifferenceMemo);
        Assert.Equal("立運が基準と異なる", rows.Single(r => r.RuleSetId == "SOKE_KEI").DifferenceMemo);
        Assert.Equal("—", rows.Single(r => r.RuleSetId == "LIGHT_KANTEI").EnergyTotal);
        Assert.Equal(rows.Count, _reading.BuildRuleSetComparisonEntries(Taro).Count);
    }

    [Fact]
    public void UserRuleSet_SavedThroughLabels_IsReadBack_AndUsedByTheNextReading()
    {
        // Before anything is saved, the user profile reads back as the catalog's USER_DEFINED
        // profile, and that rule set is listed as editable.
        Assert.Equal(_catalog.GetRequired("USER_DEFINED").Profile, new GetUserRuleSetUseCase(_store, _catalog).Execute());
        Assert.True(new GetRuleSetsUseCase(_catalog).Execute().Single(r => r.RuleSetId == "USER_DEFINED").Editable);

        var profile = new CalculationProfile("USER_DEFINED", "ユーザー定義",
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.YearBoundary, "冬至切替（冬至説）"),
            LuckStart: RuleSetAxisLabels.Parse(RuleSetAxisLabels.LuckStart, "日数÷3 切り捨て（満年齢）"),
            VoidDisplay: RuleSetAxisLabels.Parse(RuleSetAxisLabels.VoidDisplay, "空亡"));
        // Saving writes to the temp file. Reading it back must equal the built profile, and the
        // next reading uses its void label.
        new SaveUserRuleSetUseCase(_store).Execute(profile);

        var read = new GetUserRuleSetUseCase(_store, _catalog).Execute();
        Assert.Equal(profile, read);
        Assert.Equal("冬至切替（冬至説）", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.YearBoundary, read.YearBoundary));
        Assert.Equal("空亡", _reading.Execute(Taro, "USER_DEFINED", "総合鑑定").Chart.Profile.VoidLabel);
    }

    [Fact]
    public void AxisLabels_CoverEveryEnumValue_AndRoundTrip()
    {
        // Each axis must give every enum value a distinct label, and parsing that label must
        // return the same value.
        static void RoundTrip<T>(RuleSetAxis<T> axis) where T : struct, Enum
        {
            Assert.Equal(Enum.GetValues<T>().Length, axis.Labels.Distinct().Count());
            Assert.All(Enum.GetValues<T>(), v => Assert.Equal(v, RuleSetAxisLabels.Parse(axis, RuleSetAxisLabels.LabelOf(axis, v))));
        }
        RoundTrip(RuleSetAxisLabels.YearBoundary); RoundTrip(RuleSetAxisLabels.MonthBoundary); RoundTrip(RuleSetAxisLabels.HiddenStem);
        RoundTrip(RuleSetAxisLabels.JintaiLayout); RoundTrip(RuleSetAxisLabels.LuckDirection); RoundTrip(RuleSetAxisLabels.LuckStart);
        RoundTrip(RuleSetAxisLabels.Shugojin); RoundTrip(RuleSetAxisLabels.IsouScope); RoundTrip(RuleSetAxisLabels.EnergyDisplay);
        RoundTrip(RuleSetAxisLabels.VoidDisplay);
    }

    [Fact]
    public void BatchReading_ChartsGoodRows_ReportsBadRows_AndWritesResultCsv()
    {
        var csv = Path.Combine(_dir, "customers.csv");
        File.WriteAllText(csv, "氏名,生年月日,性別\n山田 太郎,1985/06/15,男\n\n壊れた行,1985-13-40,女\n");
        var result = new BatchReadingUseCase(_reading).Execute(csv, "TAKAO_STANDARD", null);
        Assert.Equal((2, 1, 1), (result.Total, result.Success, result.Failed));
        Assert.Equal("乙丑", result.Rows[0].YearPillar);
        Assert.False(result.Rows[1].Succeeded);
        Assert.Equal(4, result.Rows[1].LineNumber);
        // Three output lines are expected, one more than the two counted rows.
        Assert.Equal(3, File.ReadAllLines(result.OutputCsvPath).Length);
    }

    [Fact]
    public void ReadingMaster_JuseiPhrasesReadAsPhrases_AndLifeShapeMatchesDestinyScale()
    {
        // None of the twelve middle-period phrases may contain げ, む, 立 or け directly before した.
        foreach (var star in new[] { "天報星", "天印星", "天貴星", "天恍星", "天南星", "天禄星", "天将星", "天堂星", "天胡星", "天極星", "天庫星", "天馳星" })
            Assert.DoesNotMatch("(げ|む|立|け)した", ReadingMaster.JuseiInPeriod("中年期", star));
        // High outer values with a low middle are expected to start with the early-and-late
        // wording, and three equal values with the balanced wording.
        Assert.StartsWith("初年期と晩年期", ReadingMaster.EnergyShape(9, 3, 9));
        Assert.StartsWith("三期のエネルギーが比較的均等", ReadingMaster.EnergyShape(7, 7, 7));
        Assert.StartsWith("働き盛り", ReadingMaster.EnergyShape(3, 5, 5));
    }
}
