/*
 * Finds pillar pairs with the same Index (律音), and pairs with the same Stem whose Index values
 * differ by exactly 30 (納音). Analyze compares the three natal pairs with each other.
 * CompareAgainst compares one later pillar with each natal pillar and feeds both public methods,
 * which differ only in how they format the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 命式（年・月・日柱）に現れる納音・律音を求める。
/// 律音は同一干支の重なり、納音は60干支環の対冲（同干で支が逆位置）。
/// </summary>
public static class NayinRichinAnalyzer
{
    /// <summary>三柱（年・月・日）から、同一干支の重なりと対冲を抽出する。</summary>
    public static IReadOnlyList<NayinRichinHit> Analyze(Pillar year, Pillar month, Pillar day)
    {
        var hits = new List<NayinRichinHit>();
        var pillars = new[] { ("年", year), ("月", month), ("日", day) };
        for (int i = 0; i < pillars.Length; i++)
        {
            for (int k = i + 1; k < pillars.Length; k++)
            {
                var (tag1, a) = pillars[i];
                var (tag2, b) = pillars[k];
                // An equal Index gives 律音. The continue skips the 納音 test for that pair, so a pair
                // never gets both.
                if (a.Index == b.Index)
                {
                    hits.Add(new NayinRichinHit("律音", $"{tag1}柱{a.Kanji}・{tag2}柱{b.Kanji}",
                        "同一干支。同質の気が重なり一徹さが強まる"));
                    continue;
                }
                // 60 干支環の対冲（同干で支が 6 ずれる＝干支番号が30差）。
                if (a.Stem == b.Stem && Math.Abs(a.Index - b.Index) == 30)
                {
                    // Math.Abs makes the order of the pair irrelevant: Index 5 and 35 match either
                    // way, provided the stems are equal.
                    hits.Add(new NayinRichinHit("納音", $"{tag1}柱{a.Kanji}・{tag2}柱{b.Kanji}",
                        "同干で支が対冲。家系・移動に関する宿命的な変動"));
                }
            }
        }
        return hits;
    }

    /// <summary>
    /// A lazy iterator that yields at most one tuple per natal pillar, in year, month, day order,
    /// with the note already built. Both callers materialize it with ToList.
    /// </summary>
    private static IEnumerable<(string Tag, Pillar Natal, string Tone, string Note)> CompareAgainst(
        Pillar natalYear, Pillar natalMonth, Pillar natalDay, Pillar target)
    {
        foreach (var (tag, p) in new[] { ("年柱", natalYear), ("月柱", natalMonth), ("日柱", natalDay) })
        {
            // Because of the else-if, 律音 takes precedence, and a natal pillar never yields both
            // tones.
            if (target.Index == p.Index)
            {
                yield return (tag, p, "律音", $"{tag}（{p.Kanji}）と同一干支。同質の気が重なり、一つのことに徹しやすくなる年とされます");
            }
            else if (target.Stem == p.Stem && Math.Abs(target.Index - p.Index) == 30)
            {
                yield return (tag, p, "納音", $"{tag}（{p.Kanji}）と同干で支が対冲。家系・移動など変化を意識しやすい年とされます");
            }
        }
    }

    /// <summary>
    /// 後天運の年（エネルギーが流れる年）を命式に照らし、律音・納音を抽出する。
    /// </summary>
    public static IReadOnlyList<NayinRichinHit> AnalyzeAgainst(Pillar natalYear, Pillar natalMonth, Pillar natalDay,
        string label, Pillar target)
        => CompareAgainst(natalYear, natalMonth, natalDay, target)
            .Select(h => new NayinRichinHit(h.Tone, $"{label}{target.Kanji}・{h.Tag}{h.Natal.Kanji}", h.Note))
            .ToList();

    /// <summary>
    /// 後天運の年を命式に照らした結果をラベル（律音/納音・柱名）だけにして返す。
    /// </summary>
    public static IReadOnlyList<string> AnalyzeAgainstLabels(Pillar natalYear, Pillar natalMonth, Pillar natalDay,
        Pillar target)
        => CompareAgainst(natalYear, natalMonth, natalDay, target)
            .Select(h => $"{h.Tone}（{h.Tag}）")
            .ToList();
}
