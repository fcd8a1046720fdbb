/*
 * Scores how well two birth charts suit each other. The score starts at 50, and points are added
 * or removed for day-stem unions, the element relation of the day stems, day-branch unions,
 * half-trines, clashes, punishments, harms and breaks, year and month branch relations, matching
 * or opposed day pillars, void groups, element complement and the energy gap. Each match is added
 * to one shared relation list, and that list later drives the fallback entry, the summary and the
 * bonus notes. The score is clamped to 5–98 before the area themes are derived from it. The
 * guardian-element entry is for display only and never changes the score.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 2名の相性分析（干合・支合・三合・冲・刑・害・五行補完・天中殺）。
/// </summary>
public static class CompatibilityAnalyzer
{
    /// <summary>
    /// Stem pairs are matched in either order. Name is appended to the relation note.
    /// </summary>
    private static readonly (string A, string B, string Name)[] StemUnions =
    [
        ("甲", "己", "中正の合"),
        ("乙", "庚", "仁義の合"),
        ("丙", "辛", "威制の合"),
        ("丁", "壬", "淫泆の合"),
        ("戊", "癸", "無情の合"),
    ];
    /// <summary>
    /// These branch pairs are used both for the day branches and by the year/month reference check.
    /// </summary>
    private static readonly (string A, string B)[] BranchUnions =
        [("子","丑"), ("寅","亥"), ("卯","戌"), ("辰","酉"), ("巳","申"), ("午","未")];
    /// <summary>
    /// Two different members of the same group count as a half-trine. Both users exclude identical
    /// branches themselves.
    /// </summary>
    private static readonly (string[] Members, string Name)[] Trines =
        [(["申","子","辰"], "水局"), (["寅","午","戌"], "火局"),
         (["巳","酉","丑"], "金局"), (["亥","卯","未"], "木局")];
    private static readonly (string A, string B)[] Clashes =
        [("子","午"), ("丑","未"), ("寅","申"), ("卯","酉"), ("辰","戌"), ("巳","亥")];
    /// <summary>
    /// Each three-way group is written as three ordered pairs, so any two of its members match once
    /// both orders are tried. The self-punishment rows repeat a branch, so they match only when
    /// both branches are equal.
    /// </summary>
    private static readonly (string A, string B, string Name)[] Punishments =
    [
        ("寅","巳","寅巳申の三刑（生貴刑）"), ("巳","申","寅巳申の三刑（生貴刑）"), ("申","寅","寅巳申の三刑（生貴刑）"),
        ("丑","戌","丑戌未の三刑（庫気刑）"), ("戌","未","丑戌未の三刑（庫気刑）"), ("未","丑","丑戌未の三刑（庫気刑）"),
        ("子","卯","子卯の刑（旺気刑）"),
        ("辰","辰","自刑"), ("午","午","自刑"), ("酉","酉","自刑"), ("亥","亥","自刑"),
    ];
    /// <summary>
    /// These tuples are unnamed, so the checks read them through Item1 and Item2.
    /// </summary>
    private static readonly (string, string)[] Harms =
        [("子","未"), ("丑","午"), ("寅","巳"), ("卯","辰"), ("申","亥"), ("酉","戌")];
    /// <summary>
    /// 寅亥 and 巳申 also appear in BranchUnions. A 寅/亥 day pair therefore gets the union +14 and the
    /// break −5, a net +9.
    /// </summary>
    private static readonly (string, string)[] Breaks =
        [("子","酉"), ("丑","辰"), ("寅","亥"), ("卯","午"), ("巳","申"), ("未","戌")];

    public static CompatibilityResult Analyze(ChartResult a, ChartResult b)
    {
        var relations = new List<CompatibilityRelation>();
        // All adjustments accumulate here. The clamp is applied only after every check, so
        // intermediate values may leave the 5–98 range.
        var score = 50;
        var stemA = a.DayPillar.Pillar.Stem;
        var stemB = b.DayPillar.Pillar.Stem;
        var branchA = a.DayPillar.Pillar.Branch;
        var branchB = b.DayPillar.Pillar.Branch;

        // 日干の合
        var union = StemUnions.FirstOrDefault(u => (u.A == stemA && u.B == stemB) || (u.A == stemB && u.B == stemA));
        // When nothing matches, FirstOrDefault on a tuple array returns a default tuple with null
        // members. A null A therefore means no union, and the same test is used later for
        // trine.Members and punish.A.
        if (union.A is not null)
        {
            score += 18;
            relations.Add(new CompatibilityRelation("干合", "縁が深い", $"日干 {stemA}・{stemB}", union.Name + "。理屈を超えて引き合う深い縁"));
        }

        // 日干五行の相生・相剋
        var elA = Sexagenary.StemElement(stemA);
        var elB = Sexagenary.StemElement(stemB);
        var iA = Array.IndexOf(Sexagenary.Elements, elA);
        // Elements that are adjacent in Sexagenary.Elements, with the last wrapping to the first,
        // count as mutually generating. For example, indexes 4 and 0 give (4+1)%5 == 0. Any other
        // unequal pair falls to the controlling branch.
        var iB = Array.IndexOf(Sexagenary.Elements, elB);
        var isControlling = false;
        if (elA == elB)
        {
            score += 4;
            relations.Add(new CompatibilityRelation("比和", "似た気質", $"日干 {elA}・{elB}", "同じ五行同士。楽だが刺激は少なめ"));
        }
        else if ((iA + 1) % 5 == iB || (iB + 1) % 5 == iA)
        {
            score += 10;
            relations.Add(new CompatibilityRelation("相生", "与え合う", $"日干 {elA}・{elB}", "自然に与え合い、支え合う関係"));
        }
        else
        {
            score -= 5;
            // This flag is set only in the controlling case, and it later removes 2 points from
            // the values theme.
            isControlling = true;
            relations.Add(new CompatibilityRelation("相剋", "磨き合い", $"日干 {elA}・{elB}", "緊張感はあるが、互いを磨き合う関係"));
        }

        // 日支の合（支合）
        var branchUnion = BranchUnions.Any(u => (u.A == branchA && u.B == branchB) || (u.A == branchB && u.B == branchA));
        if (branchUnion)
        {
            score += 14;
            relations.Add(new CompatibilityRelation("支合", "噛み合う", $"日支 {branchA}・{branchB}", "結びつき・安定。生活感覚が噛み合いやすい"));
        }

        // 日支の三合（半会を含む）
        var trine = Trines.FirstOrDefault(t => t.Members.Contains(branchA) && t.Members.Contains(branchB) && branchA != branchB);
        if (trine.Members is not null)
        {
            score += 8;
            relations.Add(new CompatibilityRelation("半会", "目的を共有", $"日支 {branchA}・{branchB}", $"{trine.Name}の半会。目的を共有すると強く協力できる"));
        }

        // 日支の冲
        var clash = Clashes.Any(c => (c.A == branchA && c.B == branchB) || (c.A == branchB && c.B == branchA));
        if (clash)
        {
            score -= 14;
            relations.Add(new CompatibilityRelation("支冲", "変動・刺激", $"日支 {branchA}・{branchB}", "対冲・変動。環境の変化で揺れやすく距離感の工夫が要る"));
        }

        // 刑・害・破
        var punish = Punishments.FirstOrDefault(p => (p.A == branchA && p.B == branchB) || (p.A == branchB && p.B == branchA));
        if (punish.A is not null)
        {
            score -= 8;
            relations.Add(new CompatibilityRelation("刑", "距離の調整", $"日支 {branchA}・{branchB}", $"{punish.Name}。距離感やタイミングの配慮が要る"));
        }
        var harm = Harms.Any(h => (h.Item1 == branchA && h.Item2 == branchB) || (h.Item1 == branchB && h.Item2 == branchA));
        if (harm)
        {
            score -= 6;
            relations.Add(new CompatibilityRelation("害", "すれ違い注意", $"日支 {branchA}・{branchB}", "支合を妨げる関係。小さなすれ違いに注意"));
        }
        var brk = Breaks.Any(br => (br.Item1 == branchA && br.Item2 == branchB) || (br.Item1 == branchB && br.Item2 == branchA));
        if (brk)
        {
            score -= 5;
            relations.Add(new CompatibilityRelation("破", "崩れやすさ", $"日支 {branchA}・{branchB}", "形を崩す関係。約束ごとは明確にすると安定"));
        }

        // 年支・月支の関係（参考程度）
        AddReferenceBranchRelation(relations, ref score, "年支", a.YearPillar.Pillar.Branch, b.YearPillar.Pillar.Branch);
        AddReferenceBranchRelation(relations, ref score, "月支", a.MonthPillar.Pillar.Branch, b.MonthPillar.Pillar.Branch);

        // 日柱の律音・納音（宿命的な縁）
        var dA = a.DayPillar.Pillar;
        var dB = b.DayPillar.Pillar;
        // An equal Index means the same sexagenary pillar. Otherwise the stems must match and the
        // indexes must be exactly 30 apart, for example 0 and 30.
        if (dA.Index == dB.Index)
        {
            score += 6;
            relations.Add(new CompatibilityRelation("律音", "同質の重なり", $"日柱 {dA.Kanji}・{dB.Kanji}", "同一干支。同質の気が重なり、一徹さと縁の濃さが強まる"));
        }
        else if (dA.Stem == dB.Stem && Math.Abs(dA.Index - dB.Index) == 30)
        {
            score += 6;
            relations.Add(new CompatibilityRelation("納音", "宿命的な縁", $"日柱 {dA.Kanji}・{dB.Kanji}", "同干で支が対冲。家系・移動に通じる宿命的な縁"));
        }

        // 天中殺（価値観の共通項／学びの相手）
        string tenchusatsuNote;
        // The groups are compared as strings. Only a shared group adds points; the one-sided cases
        // add a relation and a message but no score. Person a's void is checked against b's branch
        // first, so if both directions hold, only that one is reported.
        if (a.Tenchusatsu.GroupBranches == b.Tenchusatsu.GroupBranches)
        {
            score += 8;
            relations.Add(new CompatibilityRelation("天中殺", "価値観が近い", $"{a.Tenchusatsu.GroupName}（共通）",
                $"同じ天中殺グループ。宿命的な欠けの感覚を共有し価値観の根が近い"));
            tenchusatsuNote = $"二人とも{a.Tenchusatsu.GroupName}（{a.Tenchusatsu.GroupBranches}）。" +
                    "宿命的な欠けの感覚を共有でき、価値観の波長が合いやすい組み合わせです。";
        }
        else if (Sexagenary.IsTenchusatsuBranch(a.Tenchusatsu.GroupBranches, branchB))
        {
            relations.Add(new CompatibilityRelation("天中殺", "学びの相手", $"相手日支 {branchB}",
                $"相手の日支が{a.Input.DisplayName}様の天中殺（{a.Tenchusatsu.GroupBranches}）に当たる"));
            tenchusatsuNote = $"相手の日支{branchB}が、{a.Input.DisplayName}様の天中殺（{a.Tenchusatsu.GroupBranches}）に当たります。" +
                    "学びの多い相手ですが、本人が無理をしやすい関係でもあります。";
        }
        else if (Sexagenary.IsTenchusatsuBranch(b.Tenchusatsu.GroupBranches, branchA))
        {
            relations.Add(new CompatibilityRelation("天中殺", "学びの相手", $"本人日支 {branchA}",
                $"{a.Input.DisplayName}様の日支が相手の天中殺（{b.Tenchusatsu.GroupBranches}）に当たる"));
            tenchusatsuNote = $"{a.Input.DisplayName}様の日支{branchA}が、相手の天中殺（{b.Tenchusatsu.GroupBranches}）に当たります。" +
                    "相手にとって学びの多い関係になりやすい組み合わせです。";
        }
        else
        {
            tenchusatsuNote = $"天中殺グループは異なります（{a.Input.DisplayName}様: {a.Tenchusatsu.GroupBranches} / {b.Input.DisplayName}様: {b.Tenchusatsu.GroupBranches}）。";
        }

        // 互いの弱い五行を補完
        var complementAB = CountComplement(a.ElementScores, b.ElementScores);
        var complementBA = CountComplement(b.ElementScores, a.ElementScores);
        var comp = complementAB + complementBA;
        score += Math.Min(10, comp * 3);
        var complementNote = comp > 0
            ? $"互いに弱い五行を補い合う配置です（補完{comp}項目）。長所が噛み合い、足りない部分を相手が支えやすい組み合わせです。"
            : "五行の傾向が似ており、安定はしますが、新鮮な刺激や役割の住み分けは控えめです。";

        // 十二大従星のエネルギー差
        if (Math.Abs(a.EnergyTotal - b.EnergyTotal) <= 8)
        {
            score += 4;
            relations.Add(new CompatibilityRelation("従星", "対等", $"{a.EnergyTotal}点・{b.EnergyTotal}点", "十二大従星のエネルギーが拮抗。対等な関係を築きやすい"));
        }
        else
        {
            relations.Add(new CompatibilityRelation("従星", "役割分担", $"{a.EnergyTotal}点・{b.EnergyTotal}点", "エネルギー差があり、引っ張る側・支える側の役割が分かれやすい"));
        }

        // 二人の守護神の相性（参考表示のみ。スコアには未反映）
        if (a.Shugojin is not null && b.Shugojin is not null)
        {
            relations.Add(BuildShugojinReference(a.Shugojin, b.Shugojin));
        }

        // A fallback entry is added when every relation is a neutral kind (similar element, energy
        // or guardian). This keeps the relation list from showing no characteristic entry.
        if (relations.Count == 0 || relations.All(r => r.Category is "比和" or "従星" or "守護神"))
        {
            relations.Add(new CompatibilityRelation("総評", "穏やか", "—", "際立った合・冲はなく、穏やかに関係を育てられる組み合わせ"));
        }

        // The final clamp is also the base for every theme, which applies its own clamp again.
        score = Math.Clamp(score, 5, 98);

        var themes = new List<CompatibilityTheme>
        {
            new("総合", score, Grade(score), score >= 70 ? "自然に寄り添える好相性" : score >= 50 ? "工夫次第で安定する相性" : "違いを尊重する努力が要る相性"),
        };
        // For example, a score of 60 with a stem union and a clash gives 60+6−3 = 63.
        var romance = Math.Clamp(score + (union.A is not null ? 6 : 0) + (branchUnion ? 3 : 0) - (clash ? 3 : 0), 5, 98);
        themes.Add(new CompatibilityTheme("恋愛・結婚", romance, Grade(romance),
            union.A is not null ? "日干干合があり強く引き合う" : clash ? "冲があり生活リズムの調整が鍵" : "縁を丁寧に育てると安定"));
        // Without a half-trine the work rating drops by 2, while a clash adds 3 here instead of
        // subtracting.
        var work = Math.Clamp(score + (trine.Members is not null ? 6 : -2) + (clash ? 3 : 0), 5, 98);
        themes.Add(new CompatibilityTheme("仕事・協力", work, Grade(work),
            trine.Members is not null ? "三合で目的を共有すると強い" : clash ? "冲は推進力・刺激にもなる" : "役割分担で力を発揮"));
        // Punishment or harm removes 4, but a break does not affect this rating.
        var life = Math.Clamp(score + (branchUnion ? 6 : -2) - (punish.A is not null || harm ? 4 : 0), 5, 98);
        themes.Add(new CompatibilityTheme("家庭・生活", life, Grade(life),
            branchUnion ? "支合で日々の歩調が合う" : punish.A is not null || harm ? "刑・害があり距離感の調整を" : "互いの領分を尊重しやすい"));
        // comp is not capped here. For example, a score of 60 with comp 2 and a controlling
        // relation gives 60+4−2−4 = 58.
        var values = Math.Clamp(score + comp * 2 + (isControlling ? -2 : 0) - 4, 5, 98);
        themes.Add(new CompatibilityTheme("価値観・金運", values, Grade(values),
            comp > 0 ? "五行を補い合い金銭観も噛み合いやすい" : "五行が似て金銭観の差は出にくい"));

        var summary = BuildSummary(a, b, union.A is not null, branchUnion, trine.Members is not null, clash,
            punish.A is not null || harm || brk, relations);
        var bonusNotes = relations
            .Where(r => r.Category is not ("比和" or "従星" or "守護神") || relations.Count <= 2)
            .Select(r => $"{r.Category}：{r.Note}")
            .ToList();
        if (bonusNotes.Count == 0)
        {
            bonusNotes.Add("際立った合・冲はなく、穏やかに関係を育てられる組み合わせです。");
        }

        return new CompatibilityResult(a.Input.DisplayName, b.Input.DisplayName, score, summary, relations,
            themes, complementNote, tenchusatsuNote, bonusNotes, a.Genmei, b.Genmei);
    }

    /// <summary>年支・月支の支合・支冲・半会を参考として加減点する（支合 +4、支冲 -4、半会 +3）。</summary>
    private static void AddReferenceBranchRelation(List<CompatibilityRelation> relations, ref int score, string position, string ba, string bb)
    {
        // Only the first matching relation is applied because of the early returns, in the order
        // union, clash, half-trine. A pair that matches nothing changes neither the list nor the
        // score.
        if (BranchUnions.Any(u => (u.A == ba && u.B == bb) || (u.A == bb && u.B == ba)))
        {
            score += 4;
            relations.Add(new CompatibilityRelation("支合", "噛み合う（参考）", $"{position} {ba}・{bb}", "年月の支が支合。背景の波長が合いやすい"));
            return;
        }
        if (Clashes.Any(c => (c.A == ba && c.B == bb) || (c.A == bb && c.B == ba)))
        {
            score -= 4;
            relations.Add(new CompatibilityRelation("支冲", "変動（参考）", $"{position} {ba}・{bb}", "年月の支が対冲。背景・育ちの違いが出やすい"));
            return;
        }
        if (Trines.Any(t => t.Members.Contains(ba) && t.Members.Contains(bb) && ba != bb))
        {
            score += 3;
            relations.Add(new CompatibilityRelation("半会", "目的共有（参考）", $"{position} {ba}・{bb}", "年月の支が三合の一部。方向性が合いやすい"));
        }
    }

    /// <summary>二人の守護神五行の関係を表示専用の参考エントリとして作る。スコアには使わない。</summary>
    private static CompatibilityRelation BuildShugojinReference(ShugojinResult sgA, ShugojinResult sgB)
    {
        var a = sgA.PrimaryElement;
        var b = sgB.PrimaryElement;
        var label = a + "・" + b;
        if (a == b)
        {
            return new CompatibilityRelation("守護神", "同じ気（参考）", label,
                "二人の守護神はともに" + a +
                "の気。整え方の方向性が近い組み合わせです。守護神論は流派差の大きい参考技法のため、断定はせず参考情報としてご覧ください。");
        }
        var ia = Array.IndexOf(Sexagenary.Elements, a);
        var ib = Array.IndexOf(Sexagenary.Elements, b);
        // This uses the same adjacency-with-wraparound test as the day-stem element check. Equal
        // elements have already returned before this point.
        if ((ia + 1) % 5 == ib || (ib + 1) % 5 == ia)
        {
            return new CompatibilityRelation("守護神", "支え合う（参考）", label,
                "守護神の五行が" + label +
                "で相生の関係。互いの調整を助け合いやすい組み合わせです。守護神論は流派差の大きい参考技法のため、断定はせず参考情報としてご覧ください。");
        }
        return new CompatibilityRelation("守護神", "刺激し合う（参考）", label,
            "守護神の五行が" + label +
            "で相剋の関係。刺激を与え合いますが、整え方の方向性が異なる場合があります。守護神論は流派差の大きい参考技法のため、断定はせず参考情報としてご覧ください。");
    }

    /// <summary>mine で平均の6割未満の五行のうち、partner が mine の平均以上を持つ数。</summary>
    private static int CountComplement(IReadOnlyDictionary<string, double> mine, IReadOnlyDictionary<string, double> partner)
    {
        // The threshold is 60% of mine's own average, and the partner must reach that same
        // average. For example, with an average of 20 the cut-off is 12, so an element of 10
        // counts only when the partner has at least 20 there. An empty mine makes Average throw. A
        // key missing from partner reads as 0.
        var average = mine.Values.Average();
        return mine.Count(kv => kv.Value < average * 0.6 && partner.GetValueOrDefault(kv.Key) >= average);
    }

    /// <summary>
    /// Bands: 80 and above, 65–79, 50–64, and below 50.
    /// </summary>
    private static string Grade(int score) => score switch
    {
        >= 80 => "良好",
        >= 65 => "おおむね良好",
        >= 50 => "普通",
        _ => "要調整",
    };

    private static string BuildSummary(ChartResult a, ChartResult b, bool stemUnion, bool branchUnion, bool trine, bool clash,
        bool punishHarmBreak, IReadOnlyList<CompatibilityRelation> relations)
    {
        // The sentences follow a fixed order and are joined with newlines. The fallback sentence
        // appears only when no flagged sentence was added.
        var parts = new List<string>();
        if (stemUnion)
        {
            parts.Add("日干が干合し、理屈を超えて惹かれ合う深い縁の配置です。");
        }
        if (branchUnion)
        {
            parts.Add("日支が支合し、生活の歩調を合わせやすい関係です。");
        }
        if (trine)
        {
            parts.Add("日支が三合の一部で、同じ目的を持つと強く協力できます。");
        }
        if (clash)
        {
            parts.Add("日支に冲があり、変化や刺激の多い関係です。距離感の工夫が活かし方の鍵になります。");
        }
        if (punishHarmBreak)
        {
            parts.Add("刑・害・破があり、タイミングや距離感への配慮が安定につながります。");
        }
        // These checks rely on the exact category and relation strings written by Analyze.
        // Changing those labels there silently drops these sentences.
        if (relations.Any(r => r.Category is "納音" or "律音"))
        {
            parts.Add("日柱が納音／律音で、宿命的に縁の濃い組み合わせです。");
        }
        if (relations.Any(r => r.Category == "天中殺" && r.Relation == "価値観が近い"))
        {
            parts.Add("同じ天中殺グループで、価値観の根が近い組み合わせです。");
        }
        if (parts.Count == 0)
        {
            parts.Add("際立った合・冲はなく、穏やかに関係を育てられる組み合わせです。");
        }
        // This sentence is always added last, so the summary is never empty and always names both
        // day pillars and their day-stem elements.
        parts.Add($"{a.Input.DisplayName}様は{a.DayPillar.Pillar.Kanji}（日干{a.DayStem}・{Sexagenary.StemElement(a.DayStem)}）、" +
                  $"{b.Input.DisplayName}様は{b.DayPillar.Pillar.Kanji}（日干{b.DayStem}・{Sexagenary.StemElement(b.DayStem)}）です。");
        return string.Join("\n", parts);
    }
}
