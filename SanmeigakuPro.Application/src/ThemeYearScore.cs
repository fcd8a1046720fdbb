/*
 * Positional record: scores with identical field values compare equal, and fields are init-only.
 */
namespace SanmeigakuPro.Application.Operations;

public sealed record ThemeYearScore(
    ThemeKind Theme,
    int Year,
    int Level,
    string ReasonCode,
    string ReasonText);
