/*
 * Positional records that compare by value; each list field holds whatever reference was passed
 * in, so its contents are only as fixed as that list.
 */
namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// Keeps the primary star and stem next to the resolved ones, recorded under Method.
/// </summary>
public sealed record ShinkanEntry(
    string Relative, string PrimaryStar, string PrimaryStem, string Method,
    string ResolvedStem, string ResolvedStar, string Location, string Reading);

public sealed record ShinkanResult(
    IReadOnlyList<ShinkanEntry> Entries, string Summary, string Disclaimer);

public sealed record AptitudeResult(
    string CenterStar, string SocialStar, string TopJusei,
    IReadOnlyList<string> Fields, string WorkStyle, string Summary);

public sealed record HealthResult(
    string WeakElement, string WeakOrgan, string StrongElement, string StrongOrgan, string Care, string Summary);

/// <summary>
/// Energy has no range check here.
/// </summary>
public sealed record JuseiStrengthRow(string Period, string Star, int Energy, string Class);
