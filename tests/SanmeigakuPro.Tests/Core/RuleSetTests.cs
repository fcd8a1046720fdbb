/*
 * Checks the rule-set catalog and the user rule-set store. The eleven built-in schools each
 * compute a chart and differ in luck-start rounding, Shugojin and body-star placement. Unknown ids
 * are refused. A profile saved through JsonUserRuleSetStore comes back as USER_DEFINED and drives
 * the engine.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Rulesets;

namespace SanmeigakuPro.Tests.Core;

public class RuleSetTests
{
    [Fact]
    public void Catalog_ListsElevenSchools_EachComputes_AndRefusesAnUnknownId()
    {
        var catalog = new DefaultRuleSetCatalog(null);
        var all = catalog.GetAll();
        Assert.Equal(11, all.Count);
        Assert.Equal("TAKAO_STANDARD", all[0].RuleSetId);
        Assert.Equal(new CalculationProfile("TAKAO_STANDARD", "高尾系標準"), all[0].Profile);
        Assert.All(all, d => Assert.Equal(d.RuleSetId, d.Profile.RuleSetId));
        // Ids are case-sensitive; the lowercase form throws.
        Assert.Throws<InvalidOperationException>(() => catalog.GetRequired("takao_standard"));

        // 陰年の男性で逆行: 芒種（6/6）から5日 → 5÷3 = 1.67（四捨五入 2、切り捨て 1）。
        var charts = all.ToDictionary(d => d.RuleSetId, d => CoreSetup.Chart("1985-06-11", d.RuleSetId));
        Assert.Equal((2, 1), (charts["TAKAO_STANDARD"].LuckCycles[0].StartAge, charts["SOKE_KEI"].LuckCycles[0].StartAge));
        Assert.Contains("四捨五入", charts["TAKAO_STANDARD"].LuckStartNote);
        Assert.Contains("切り捨て", charts["SOKE_KEI"].LuckStartNote);
        Assert.Contains("切り上げ", charts["NAKAMORI_KEI"].LuckStartNote);
        Assert.Null(charts["LIGHT_KANTEI"].Shugojin);
        Assert.Equal("命式で最も不足する五行", charts["LIGHT_KANTEI"].KaiunGuide.Basis);
        var std = charts["TAKAO_STANDARD"].JintaiStars;
        var alt = charts["SHU_GAKUIN"].JintaiStars;
        // SHU_GAKUIN swaps the stars at indexes 3 and 4 (the 左手 and 右手 positions) relative to the
        // standard set.
        Assert.Equal((std[3].Star, std[4].Star), (alt[4].Star, alt[3].Star));
        Assert.StartsWith("年支蔵干", std[3].SourceLabel);
    }

    [Fact]
    public void UserRuleSet_SavedAndLoaded_ReplacesUserDefined()
    {
        var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        try
        {
            var store = new JsonUserRuleSetStore(Path.Combine(dir, "user-ruleset.json"));
            Assert.Null(store.Load());
            // The id and name given here are not kept. Load returns USER_DEFINED with its fixed
            // display name and only the settings.
            store.Save(new CalculationProfile("X", "x", YearBoundary: YearBoundaryMode.Touji, Shugojin: ShugojinMode.None));
            var loaded = store.Load();
            Assert.Equal(new CalculationProfile("USER_DEFINED", "ユーザー定義", YearBoundary: YearBoundaryMode.Touji, Shugojin: ShugojinMode.None), loaded);
            // The boundary mode is written as a string; case is ignored when checking it.
            Assert.Contains("\"touji\"", File.ReadAllText(Path.Combine(dir, "user-ruleset.json")), StringComparison.OrdinalIgnoreCase);

            var user = new DefaultRuleSetCatalog(store).GetRequired("USER_DEFINED");
            Assert.Equal(loaded, user.Profile);
            Assert.True(user.Editable);
            var chart = CoreSetup.Engine.Calculate(new BirthProfile("a", new DateOnly(2000, 12, 25), Gender.Unknown), user.Profile, 2025);
            // The profile saved with YearBoundaryMode.Touji puts 12-25 in the next year, 辛巳.
            Assert.Equal("辛巳", chart.YearPillar.Pillar.Kanji);
            // Gender.Unknown does not stop the calculation; it adds a warning.
            Assert.Contains(chart.Warnings, w => w.Contains("性別が未指定"));
        }
        finally
        {
            // Deletes the temp folder even when an assertion above fails.
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }
}
