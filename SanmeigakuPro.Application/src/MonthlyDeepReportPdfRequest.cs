/*
 * Bundles one client's chart and monthly fortune rows for a single year with the output directory
 * for the PDF.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

public sealed record MonthlyDeepReportPdfRequest(
    string CustomerName,
    int Year,
    ChartResult PersonChart,
    IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
