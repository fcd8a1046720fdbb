/*
 * One mail reading as a PDF: the customer, the category, the drafted body and the filled greeting,
 * closing and disclaimer; the result describes the written file.
 */
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

public sealed record MailReadingPdfRequest(
    string CustomerName,
    string CategoryLabel,
    int TargetChars,
    string? DraftBody,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false);

public sealed record MailReadingPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int CharCount,
    DateTimeOffset CreatedAt,
    string Message);
