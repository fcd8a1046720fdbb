/*
 * Two positional records work as a pair: the request carries the letter's content and the
 * directory to write into, and the result reports the written file's path, size, page count and
 * creation time.
 */
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// Profile, IsTrial and DesignThemeId have defaults, so callers may leave them out.
/// </summary>
public sealed record FollowUpLetterPdfRequest(
    string CustomerId,
    string CustomerName,
    string ThisMonthPillarKanji,
    string ThisMonthShusei,
    string ThisMonthJusei,
    bool ThisMonthIsTenchusatsu,
    string VoidLabel,
    IReadOnlyList<SanmeigakuPro.Core.Services.FollowUpEvent> UpcomingEvents,
    string Greeting,
    string Closing,
    string Disclaimer,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record FollowUpLetterPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
