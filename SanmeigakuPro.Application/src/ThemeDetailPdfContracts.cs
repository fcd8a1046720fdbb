using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// 顧客用テーマ掘り下げ1トピック PDF 書き出し要求。
/// </summary>
public sealed record ThemeDetailPdfRequest(
    string CustomerName,
    ChartResult PersonChart,
    ThemeKind Theme,
    IReadOnlyList<int> Years,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>
/// 顧客用テーマ掘り下げ1トピック PDF 書き出し結果。
/// </summary>
public sealed record ThemeDetailPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
