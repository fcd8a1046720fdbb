/*
 * Immutable records: one fortune reading per year, gathered into a timeline with notes.
 */
namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 年ごとの行運（干支・従星・天中殺・関係）。
/// </summary>
public sealed record KounYear(
    int Year,
    int Age,
    string Kanji,
    string Jusei,
    int JuseiEnergy,
    bool IsTenchusatsu,
    IReadOnlyList<string> Relations,
    string Headline);

/// <summary>
/// Bundles the yearly entries with two free-text notes.
/// </summary>
public sealed record KounTimeline(
    IReadOnlyList<KounYear> Years,
    string LuckChusatsuNote,
    string Summary);
