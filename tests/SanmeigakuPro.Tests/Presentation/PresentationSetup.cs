/*
 * Computes one reading during static initialization and shares it across the view-model tests,
 * together with the solar-term provider and the engine, so the chart is built only once per run.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Tests.Presentation;

/// <summary>One reading composed as App.ConfigureServices does (user rule set at a temp path nothing writes), shared by the view-model tests.</summary>
internal static class PresentationSetup
{
    private static readonly string Masters = Path.Combine(AppContext.BaseDirectory, "resources", "masters");
    public static readonly ISolarTermProvider SolarTerms = CsvSolarTermProvider.LoadOrFallback(
        Path.Combine(Masters, "solar_terms_setsu_jst_1900_2100.csv"), Path.Combine(Masters, "winter_solstice_jst_1900_2100.csv"));
    public static readonly SanmeigakuCalculationEngine Engine = new(SolarTerms);
    /// <summary>
    /// Static initializers run in declaration order, so Engine and SolarTerms already exist when
    /// Execute runs; placing this field above them would hand Execute a null engine.
    /// </summary>
    public static readonly ReadingExecutionResult Reading = Execute();

    private static ReadingExecutionResult Execute()
    {
        // A new GUID folder gives the store a path that no other run or test shares.
        var store = new JsonUserRuleSetStore(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "user-ruleset.json"));
        var reading = new ExecuteReadingUseCase(new DefaultRuleSetCatalog(store), store, Engine, new ProfessionalReadingTextGenerator());
        return reading.Execute(new BirthProfile("山田 太郎", new DateOnly(1985, 6, 15), Gender.Male), "TAKAO_STANDARD", "総合鑑定", 2026);
    }
}
