/*
 * Detects years when an annual void period falls inside a luck cycle that is itself void, by
 * matching each annual entry's age to the cycle that covers it.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 二重天中殺の判定：年運の空亡と大運の空亡が重なる年を検出する。
/// </summary>
public static class DoubleTenchusatsuAnalyzer
{
    /// <summary>「年運も大運も空亡」かどうか。年運が空亡でなければ false。</summary>
    public static bool IsDoubleYear(
        IReadOnlyList<LuckCycle> luckCycles, int age, bool annualIsTenchusatsu)
    {
        if (!annualIsTenchusatsu) return false;
        // Both age bounds are inclusive, and the first matching cycle wins if ranges overlap. An
        // age that no cycle covers returns false.
        var cycle = luckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
        return cycle is not null && cycle.IsTenchusatsu;
    }

    /// <summary>二重天中殺の年の一覧（年運 × 大運 が空亡の年）。</summary>
    public static IReadOnlyList<int> FindDoubleYears(
        IReadOnlyList<LuckCycle> luckCycles, IReadOnlyList<AnnualFortune> annualFortunes) =>
        annualFortunes.Where(a => IsDoubleYear(luckCycles, a.Age, a.IsTenchusatsu))
                      .Select(a => a.Year).ToList();
}
