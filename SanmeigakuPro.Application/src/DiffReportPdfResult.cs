/*
 * Describes the written diff report PDF: its path, byte size, page count and creation time.
 */
namespace SanmeigakuPro.Application.Operations;

public sealed record DiffReportPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
