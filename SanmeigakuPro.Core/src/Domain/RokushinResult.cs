/*
 * Immutable records for readings given relative by relative.
 */
namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 六親（家族・身近な人）ごとの位置・星と読み。
/// </summary>
public sealed record RokushinEntry(
    string Relative,
    string Position,
    string Star,
    string Reading);

/// <summary>
/// Groups every relative's entry with one overall summary.
/// </summary>
public sealed record RokushinResult(
    IReadOnlyList<RokushinEntry> Entries,
    string Summary);
