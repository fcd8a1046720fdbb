/*
 * These immutable positional records carry the inputs for PDF generation and return its outcome,
 * and they compare by value. They contain no logic, so nothing here checks Days, Year, paths or
 * list contents.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Rulesets;

namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// The last three parameters are optional, so callers can leave out the profile, the trial flag and
/// the theme, which then default to null, false and null.
/// </summary>
public sealed record TakujitsuReportPdfRequest(
    string CustomerName,
    string Purpose,
    DateOnly FromDate,
    int Days,
    ChartResult PersonChart,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record TakujitsuReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int RecommendedCount,
    DateTimeOffset CreatedAt,
    string Message);

/// <summary>
/// MonthlyFortunes and MonthCalendarSvgs are separate lists, and nothing here keeps their lengths
/// or order in step.
/// </summary>
public sealed record KaiunTechoPdfRequest(
    string CustomerName,
    int Year,
    ChartResult PersonChart,
    IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes,
    AnnualFortune YearFortune,
    IReadOnlyList<string> MonthCalendarSvgs,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// This matches the report result but has no recommended count.
/// </summary>
public sealed record KaiunTechoPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
