/*
 * Describes the written monthly PDF: its path, byte size, page count and creation time.
 */
namespace SanmeigakuPro.Application.Operations;

public sealed record MonthlyDeepReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
