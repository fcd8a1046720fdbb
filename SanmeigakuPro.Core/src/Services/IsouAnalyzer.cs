/*
 * Compares sexagenary pillars by table lookup and returns IsouHit records, each holding a category
 * name, a text naming the two positions involved, and a note. Analyze checks every unordered pair
 * among the three natal pillars, and also checks three-branch groupings over the set of natal
 * branches. AnalyzeAgainst and AnalyzeAgainstFull instead pair one later branch or pillar against
 * each natal pillar. Every pair table is order-free, so each check tests both orientations. A pair
 * listed in several tables yields one hit per table, in the order the checks run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>命式（年・月・日柱）に現れる合・冲などの動的な関係を求める。</summary>
public static class IsouAnalyzer
{

    /// <summary>
    /// Stem pairs that unite. The third value is used as the hit note, and a pair matches in either
    /// order.
    /// </summary>
    private static readonly (string A, string B, string Element)[] StemUnions =
    {
        ("甲", "己", "中正の合（土化）"),
        ("乙", "庚", "仁義の合（金化）"),
        ("丙", "辛", "威制の合（水化）"),
        ("丁", "壬", "淫泆の合（木化）"),
        ("戊", "癸", "無情の合（火化）"),
    };

    /// <summary>
    /// Six branch union pairs. They are matched in either order by Analyze, AnalyzeAgainst and
    /// AnalyzeAgainstFull.
    /// </summary>
    private static readonly (string P, string Q)[] BranchUnions =
    {
        ("子", "丑"), ("寅", "亥"), ("卯", "戌"), ("辰", "酉"), ("巳", "申"), ("午", "未"),
    };

    /// <summary>三合会局（申子辰・寅午戌・巳酉丑・亥卯未）。中心支を含む半会を正気、含まないものを雑気とする。</summary>
    private static readonly (string[] B, string E)[] Trines =
    {
        (new[] { "申", "子", "辰" }, "水局"),
        (new[] { "寅", "午", "戌" }, "火局"),
        (new[] { "巳", "酉", "丑" }, "金局"),
        (new[] { "亥", "卯", "未" }, "木局"),
    };

    /// <summary>
    /// Directional groups of three. They are only reported when all three members are present,
    /// never as a pair.
    /// </summary>
    private static readonly (string[] B, string E)[] Directional =
    {
        (new[] { "亥", "子", "丑" }, "北方水"),
        (new[] { "寅", "卯", "辰" }, "東方木"),
        (new[] { "巳", "午", "未" }, "南方火"),
        (new[] { "申", "酉", "戌" }, "西方金"),
    };

    /// <summary>
    /// Six opposed branch pairs, shared with IsBranchClash so that the clash test and the 支冲 checks
    /// use the same table.
    /// </summary>
    private static readonly (string A, string B)[] Clashes =
    {
        ("子", "午"), ("丑", "未"), ("寅", "申"), ("卯", "酉"), ("辰", "戌"), ("巳", "亥"),
    };

    /// <summary>
    /// The three-way groups are written as three pairs in a cycle, so each unordered pair appears
    /// exactly once. Entries whose two members are equal are self-punishments, and they need the
    /// same branch on both sides.
    /// </summary>
    private static readonly (string A, string B, string Note)[] Punishments =
    {
        ("寅", "巳", "寅巳申の三刑（生貴刑）。目下との争い・出世や名誉をめぐる摩擦を示す"),
        ("巳", "申", "寅巳申の三刑（生貴刑）。目下との争い・出世や名誉をめぐる摩擦を示す"),
        ("申", "寅", "寅巳申の三刑（生貴刑）。目下との争い・出世や名誉をめぐる摩擦を示す"),
        ("丑", "戌", "丑戌未の三刑（庫気刑）。目上との争い・権力や財産をめぐる摩擦を示す"),
        ("戌", "未", "丑戌未の三刑（庫気刑）。目上との争い・権力や財産をめぐる摩擦を示す"),
        ("未", "丑", "丑戌未の三刑（庫気刑）。目上との争い・権力や財産をめぐる摩擦を示す"),
        ("子", "卯", "子卯の刑（旺気刑）。他人との争い・礼儀を欠いた衝突を示す"),
        ("辰", "辰", "自刑。身内・自分自身との葛藤、自らを追い込みやすい関係を示す"),
        ("午", "午", "自刑。身内・自分自身との葛藤、自らを追い込みやすい関係を示す"),
        ("酉", "酉", "自刑。身内・自分自身との葛藤、自らを追い込みやすい関係を示す"),
        ("亥", "亥", "自刑。身内・自分自身との葛藤、自らを追い込みやすい関係を示す"),
    };

    /// <summary>
    /// Harm pairs, matched in either order. Some pairs also appear in other tables; for example 寅巳
    /// is also a punishment.
    /// </summary>
    private static readonly (string A, string B)[] Harms =
    {
        ("子", "未"), ("丑", "午"), ("寅", "巳"), ("卯", "辰"), ("申", "亥"), ("酉", "戌"),
    };

    /// <summary>
    /// Break pairs, matched in either order. Some overlap other tables; for example 巳申 is also a
    /// union and a punishment.
    /// </summary>
    private static readonly (string A, string B)[] Breaks =
    {
        ("子", "酉"), ("丑", "辰"), ("寅", "亥"), ("卯", "午"), ("巳", "申"), ("未", "戌"),
    };

    /// <summary>三柱（年・月・日）から、干合・三合会局・方三位・天剋地冲・支合・支冲・刑・害・破を抽出する。</summary>
    public static IReadOnlyList<IsouHit> Analyze(Pillar year, Pillar month, Pillar day)
    {
        // Hits are appended in check order: stem unions, trines, directional groups, pillar
        // clashes, then union, clash, punishment, harm and break for each branch pair.
        var hits = new List<IsouHit>();
        (string Tag, string Stem)[] stems = { ("年", year.Stem), ("月", month.Stem), ("日", day.Stem) };
        (string Tag, string Branch)[] branches =
        {
            ("年", year.Branch), ("月", month.Branch), ("日", day.Branch),
        };

        // 干合（年・月・日）
        foreach (var (paTag, pa) in stems)
        {
            foreach (var (pbTag, pb) in stems)
            {
                // Ordinal comparison of the tags does two things. It skips a tag paired with
                // itself, and it keeps one orientation of each pair, so three tags give three
                // comparisons. Which tag becomes pa follows ordinal order, not year-month-day
                // order.
                if (string.CompareOrdinal(paTag, pbTag) >= 0) continue; // 各ペアを一度だけ
                foreach (var (stemA, stemB, el) in StemUnions)
                {
                    if ((pa == stemA && pb == stemB) || (pa == stemB && pb == stemA))
                    {
                        hits.Add(new IsouHit("干合", $"{paTag}干{pa}・{pbTag}干{pb}", el));
                    }
                }
            }
        }

        // 三合会局・半会・方三位 — 地支を集合として扱う（支の重複を除く）。
        var branchSet = branches.Select(b => b.Branch).ToArray();
        // present is built from the table order and deduplicated, so repeated chart branches count
        // once. Example: 子, 子, 辰 gives present {子, 辰}. That set contains the centre 子, so it is a
        // 正気半会, not a full trine.
        foreach (var (br, el) in Trines)
        {
            var present = br.Where(m => branchSet.Contains(m)).Distinct().ToArray();
            if (present.Length == 3)
            {
                // The detail text lists the table members, not the chart positions that hold them.
                hits.Add(new IsouHit("三合会局", string.Join("・", br), el));
            }
            else if (present.Length == 2 && present.Contains(br[1])) // 中心支（br[1]）を含む
            {
                // Example: branches 申, 子, 午 give present {申, 子} for the water group. br[1] is 子,
                // so this case applies.
                hits.Add(new IsouHit("正気半会", string.Join("・", present), $"{el}の正気半会（中心支{br[1]}を含む・結びつきが強い）"));
            }
            else if (present.Length == 2) // 中心支を含まない
            {
                // Example: 申 and 辰 without 子 gives two members with no centre, so the hit is the
                // weaker half union.
                hits.Add(new IsouHit("雑気半会", string.Join("・", present), $"{el}の雑気半会（中心支{br[1]}を含まない・正気半会よりやや弱い結びつき）"));
            }
        }
        // Directional groups only count when complete. Two of three members add nothing.
        foreach (var (br, el) in Directional)
        {
            var present = br.Where(m => branchSet.Contains(m)).Distinct().ToArray();
            if (present.Length == 3)
            {
                hits.Add(new IsouHit("方三位", string.Join("・", br), el));
            }
        }

        // 天剋地冲（二つの柱の間で干が相剋し、支が冲している状態）— 最も強い変動の一つ。
        var pillars = new[] { ("年", year), ("月", month), ("日", day) };
        // The i<k loop visits the year-month, year-day and month-day pairs once each.
        for (int i = 0; i < pillars.Length; i++)
        {
            for (int k = i + 1; k < pillars.Length; k++)
            {
                var (tag1, a) = pillars[i];
                var (tag2, b) = pillars[k];
                // Both tests must pass. A branch clash alone adds nothing here, but it is still
                // reported below as 支冲.
                if (!IsStemSevenKill(a.Stem, b.Stem)) continue;
                if (!IsBranchClash(a.Branch, b.Branch)) continue;
                hits.Add(new IsouHit("天剋地冲", $"{tag1}柱{a.Kanji}・{tag2}柱{b.Kanji}",
                    "干が相剋し支が冲する、最も強い変動・刷新の関係"));
            }
        }

        // There is no early exit between tables. A pair matched by several tables gets several
        // hits; for example 巳 and 申 yield 支合, 刑 and 破.
        for (int i = 0; i < branches.Length; i++)
        {
            for (int k = i + 1; k < branches.Length; k++)
            {
                var (paTag, pa) = branches[i];
                var (pbTag, pb) = branches[k];
                foreach (var (pBranchA, pBranchB) in BranchUnions)
                {
                    if ((pa == pBranchA && pb == pBranchB) || (pa == pBranchB && pb == pBranchA))
                    {
                        hits.Add(new IsouHit("支合", $"{paTag}支{pa}・{pbTag}支{pb}", "結びつき・安定"));
                    }
                }
                foreach (var (cA, cB) in Clashes)
                {
                    if ((pa == cA && pb == cB) || (pa == cB && pb == cA))
                    {
                        hits.Add(new IsouHit("支冲", $"{paTag}支{pa}・{pbTag}支{pb}", "対冲・変動"));
                    }
                }
                foreach (var (pA, pB, note) in Punishments)
                {
                    // For a self-punishment entry, both branches must equal it. Example: 午 and 午
                    // match the 午 entry, while 午 and 子 do not.
                    bool match = pA == pB
                        ? (pa == pA && pb == pA)
                        : ((pa == pA && pb == pB) || (pa == pB && pb == pA));
                    if (match) hits.Add(new IsouHit("刑", $"{paTag}支{pa}・{pbTag}支{pb}", note));
                }
                foreach (var (pA, pB) in Harms)
                {
                    if ((pa == pA && pb == pB) || (pa == pB && pb == pA))
                    {
                        hits.Add(new IsouHit("害", $"{paTag}支{pa}・{pbTag}支{pb}", "支合を妨げる関係"));
                    }
                }
                foreach (var (pA, pB) in Breaks)
                {
                    if ((pa == pA && pb == pB) || (pa == pB && pb == pA))
                    {
                        hits.Add(new IsouHit("破", $"{paTag}支{pa}・{pbTag}支{pb}", "形を崩す関係"));
                    }
                }
            }
        }

        return hits;
    }

    /// <summary>同極（陽陽・陰陰）で五行が相剋する関係であるか。</summary>
    internal static bool IsStemSevenKill(string a, string b)
    {
        // Stems of opposite polarity are rejected first, so only yang-yang or yin-yin pairs can
        // pass.
        if (Sexagenary.IsYangStem(a) != Sexagenary.IsYangStem(b)) return false; // 同極のみ
        // Positions come from the order of Sexagenary.Elements. Two elements count as overcoming
        // when one sits two steps after the other around the five slots. Examples: positions 0 and
        // 2 give true. Positions 3 and 0 give (3+2)%5 = 0, so true. Positions 0 and 1 give false.
        int ea = Array.IndexOf(Sexagenary.Elements, Sexagenary.StemElement(a));
        int eb = Array.IndexOf(Sexagenary.Elements, Sexagenary.StemElement(b));
        // Stems of the same element are never treated as overcoming each other.
        if (ea == eb) return false;
        // Both directions are tested, so the argument order does not change the result.
        return (ea + 2) % 5 == eb || (eb + 2) % 5 == ea;
    }

    /// <summary>六冲（子午・丑未・寅申・卯酉・辰戌・巳亥）であるか。</summary>
    internal static bool IsBranchClash(string a, string b)
    {
        // Scans all six clash pairs, testing both orientations.
        return Clashes.Any(c => (a == c.A && b == c.B) || (a == c.B && b == c.A));
    }

    /// <summary>後天運の地支（年運・今月運）を命式に照らし、支合・支冲を抽出する。</summary>
    public static IReadOnlyList<IsouHit> AnalyzeAgainst(Pillar natalYear, Pillar natalMonth, Pillar natalDay,
        string label, string targetBranch)
    {
        // Takes the later branch only as a string and checks it for union and clash against each
        // natal branch. One target can hit several natal pillars. Equal natal branches give
        // separate hits that differ only by tag.
        var hits = new List<IsouHit>();
        (string Tag, string Branch)[] natal =
        {
            ("年", natalYear.Branch), ("月", natalMonth.Branch), ("日", natalDay.Branch),
        };
        foreach (var (tag, b) in natal)
        {
            foreach (var (qA, qB) in BranchUnions)
            {
                if ((b == qA && targetBranch == qB) || (b == qB && targetBranch == qA))
                {
                    // The caller's label is placed directly before the target branch in the detail
                    // text.
                    hits.Add(new IsouHit("支合", $"{label}{targetBranch}・{tag}支{b}", "後天運との結び"));
                }
            }
            foreach (var (cA, cB) in Clashes)
            {
                if ((b == cA && targetBranch == cB) || (b == cB && targetBranch == cA))
                {
                    hits.Add(new IsouHit("支冲", $"{label}{targetBranch}・{tag}支{b}", "後天運との対冲"));
                }
            }
        }
        return hits;
    }

    /// <summary>後天運の完成柱（年・月・日）を命式に照らし、干合・支合・支冲・刑・害・破・天剋地冲・三合を抽出する。</summary>
    public static IReadOnlyList<IsouHit> AnalyzeAgainstFull(Pillar natalYear, Pillar natalMonth, Pillar natalDay,
        string label, Pillar target)
    {
        // Takes a complete later pillar and checks, in order: stem unions, branch relations,
        // pillar clashes, then trines that involve the target.
        var hits = new List<IsouHit>();
        (string Tag, string Stem)[] natalStems = { ("年", natalYear.Stem), ("月", natalMonth.Stem), ("日", natalDay.Stem) };
        (string Tag, string Branch)[] natalBranches =
        {
            ("年", natalYear.Branch), ("月", natalMonth.Branch), ("日", natalDay.Branch),
        };

        // 後天運の天干と、命式の各天干との干合。
        foreach (var (tag, s) in natalStems)
        {
            // The target stem is compared with each natal stem separately. One target stem can
            // therefore unite with several natal stems.
            foreach (var (sA, sB, el) in StemUnions)
            {
                if ((s == sA && target.Stem == sB) || (s == sB && target.Stem == sA))
                {
                    hits.Add(new IsouHit("干合", $"{label}干{target.Stem}・{tag}干{s}", el));
                }
            }
        }

        // 命式の各地支と、後天運の地支との支合・支冲・刑・害・破。
        foreach (var (tag, b) in natalBranches)
        {
            // Each natal branch is tested against the target branch with the same tables as
            // Analyze. Only the notes differ.
            foreach (var (qA, qB) in BranchUnions)
            {
                if ((b == qA && target.Branch == qB) || (b == qB && target.Branch == qA))
                {
                    hits.Add(new IsouHit("支合", $"{label}支{target.Branch}・{tag}支{b}", "結びつき・縁が深まる"));
                }
            }
            foreach (var (cA, cB) in Clashes)
            {
                if ((b == cA && target.Branch == cB) || (b == cB && target.Branch == cA))
                {
                    hits.Add(new IsouHit("支冲", $"{label}支{target.Branch}・{tag}支{b}", "変動・移動・別れ・刷新"));
                }
            }
            foreach (var (pA, pB, note) in Punishments)
            {
                // Same rule as in Analyze: a self-punishment needs the natal branch and the target
                // branch to both equal the entry.
                bool match = pA == pB
                    ? (b == pA && target.Branch == pA)
                    : ((b == pA && target.Branch == pB) || (b == pB && target.Branch == pA));
                if (match) hits.Add(new IsouHit("刑", $"{label}支{target.Branch}・{tag}支{b}", note));
            }
            foreach (var (hA, hB) in Harms)
            {
                if ((b == hA && target.Branch == hB) || (b == hB && target.Branch == hA))
                {
                    hits.Add(new IsouHit("害", $"{label}支{target.Branch}・{tag}支{b}", "小さな食い違い・足を引かれやすい"));
                }
            }
            foreach (var (bA, bB) in Breaks)
            {
                if ((b == bA && target.Branch == bB) || (b == bB && target.Branch == bA))
                {
                    hits.Add(new IsouHit("破", $"{label}支{target.Branch}・{tag}支{b}", "計画の崩れ・やり直し"));
                }
            }
        }

        // 天剋地冲 — 命式の柱と後天運の柱が干相剋・支冲する形。続いて三合会局・半会も見る。
        foreach (var (tag, p) in new[] { ("年", natalYear), ("月", natalMonth), ("日", natalDay) })
        {
            // Each natal pillar is tested alone against the target. Both the stem condition and
            // the branch condition are required.
            if (IsStemSevenKill(p.Stem, target.Stem) && IsBranchClash(p.Branch, target.Branch))
            {
                hits.Add(new IsouHit("天剋地冲", $"{label}{target.Kanji}・{tag}柱{p.Kanji}",
                    "干が相剋・支が冲。価値観や立場が大きく変わる節目"));
            }
        }
        // The target branch is appended to the natal branches. The membership guard below means a
        // grouping formed only by natal branches is not reported again. Example: natal 子, 午, 卯
        // with target 申 gives present {申, 子} for water, a 正気半会. The fire group is skipped because
        // 申 is not a member.
        var branchSet = natalBranches.Select(x => x.Branch).Append(target.Branch).ToArray();
        foreach (var (br, el) in Trines)
        {
            if (!br.Contains(target.Branch)) continue; // 後天運の地支がこの三合に関与するときのみ。
            var present = br.Where(m => branchSet.Contains(m)).Distinct().ToArray();
            if (present.Length == 3)
            {
                // Here the detail text lists the present members in table order.
                hits.Add(new IsouHit("三合会局", string.Join("・", present), $"{el}が完成（大きな結集・転機）"));
            }
            else if (present.Length == 2 && present.Contains(br[1])) // 中心支（br[1]）を含む
            {
                hits.Add(new IsouHit("正気半会", string.Join("・", present), $"{el}の正気半会（後天運と命式の結びつき・中心支{br[1]}を含む）"));
            }
            else if (present.Length == 2) // 中心支を含まない
            {
                hits.Add(new IsouHit("雑気半会", string.Join("・", present), $"{el}の雑気半会（後天運と命式の結びつき・中心支{br[1]}を含まず正気半会より弱い）"));
            }
        }

        return hits;
    }
}
