using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>顧客用『人生の地図』A4 PDF 書き出し要求。</summary>
public sealed record LifeMapPdfRequest(
    string CustomerName,
    ChartResult PersonChart,
    IReadOnlyList<int> Years,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null,
    ChartResult? CompatibilityChartA = null,
    ChartResult? CompatibilityChartB = null,
    string? CompatibilityNameA = null,
    string? CompatibilityNameB = null);

/// <summary>顧客用『人生の地図』A4 PDF 書き出し結果。</summary>
public sealed record LifeMapPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
