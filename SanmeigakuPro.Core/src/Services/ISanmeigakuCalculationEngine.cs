/*
 * Contract for computing a chart from birth and rule profiles, then deriving monthly and annual
 * fortunes from that finished chart.
 */
using SanmeigakuPro.Core.Domain;
namespace SanmeigakuPro.Core.Services;
public interface ISanmeigakuCalculationEngine
{
    ChartResult Calculate(BirthProfile profile, CalculationProfile calc, int? baseYear = null);
    IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(ChartResult chart, int year);
    IReadOnlyList<AnnualFortune> BuildAnnualFortuneRange(ChartResult chart, int fromYear, int years);
}
