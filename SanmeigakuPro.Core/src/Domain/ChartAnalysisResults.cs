/*
 * Immutable result records for chart analysis; as records they compare by value, though their list
 * fields compare by reference.
 */

namespace SanmeigakuPro.Core.Domain;

public sealed record ShenStrength(string Verdict, int StrongCount, int MiddleCount, int WeakCount,
    int EnergyTotal, IReadOnlyList<JuseiStrengthRow> Rows, string Summary);

public sealed record DestinyScale(int TenshoCount, string ScaleLabel, string ScaleNote,
    string CurveType, string CurveNote, IReadOnlyList<int> PeriodEnergies);

public sealed record KokusenLine(string FromPosition, string ToPosition, string FromStar, string ToStar,
    string FromElement, string ToElement);

public sealed record SpecialPatternHit(string Name, string Detail);
/// <summary>
/// IsSpecial is stored apart from Hits, so it is not derived from whether Hits is empty.
/// </summary>
public sealed record SpecialPattern(IReadOnlyList<SpecialPatternHit> Hits, bool IsSpecial, string Summary);
