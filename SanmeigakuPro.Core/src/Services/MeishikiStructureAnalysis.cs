/*
 * Reads three separate structural verdicts from an existing ChartResult; none of them recomputes
 * the chart. Personal strength classifies each sub-star entry with JuseiStrengthClass, counts the
 * classes, sums the energy and picks a verdict text. Life scale counts one star and compares the
 * energies of the three life periods. Special structure collects hits from several existing
 * analyses into one list. The three methods share no state and can be called in any order.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 命式の「構造」分析（問いを3つに分け、それぞれ既存の計算結果から読めることだけを扱う = 分析の誠実さ原則）。
/// (1) 身強・身弱: 三つの従星 → 身強の星が1つ以上で身強 / 身弱の星が2つ以上で身弱 / それ以外は身中。身強の星＝天将・天禄・天南、身弱の星＝天極・天馳・天報・天胡。
/// (2) 人生の器: 天将星の数（0:標準 / 1:大 / 2:非常に大 / 3以上:極大）と、初年・中年・晩年のエネルギーの推移。
/// (3) 特殊構成: 律音・納音・三合会局・方三位・天剋地冲・異常干支・宿命中殺・干合連鎖を既存解析から列挙（無ければ「標準的」）。
/// </summary>
public static class MeishikiStructureAnalysis
{
    public const string StrongClass = "身強の星";
    public const string MiddleClass = "身中の星";
    public const string WeakClass = "身弱の星";

    /// <summary>
    /// Any star outside these twelve throws, so BuildShenStrength fails on a chart that holds an
    /// unrecognised star.
    /// </summary>
    public static string JuseiStrengthClass(string star) => star switch
    {
        "天将星" or "天禄星" or "天南星" => StrongClass,
        "天貴星" or "天堂星" or "天恍星" or "天印星" or "天庫星" => MiddleClass,
        "天胡星" or "天報星" or "天極星" or "天馳星" => WeakClass,
        _ => throw new ArgumentOutOfRangeException(nameof(star), star, "Unknown jusei star."),
    };

    public static ShenStrength BuildShenStrength(ChartResult chart)
    {
        var rows = chart.JuseiEntries
            .Select(j => new JuseiStrengthRow(j.Period, j.Star, j.Energy, JuseiStrengthClass(j.Star)))
            .ToList();
        var strongCount = rows.Count(r => r.Class == StrongClass);
        var middleCount = rows.Count(r => r.Class == MiddleClass);
        var weakCount = rows.Count(r => r.Class == WeakClass);
        // The total is shown in the note only; the verdict does not depend on it.
        var total = rows.Sum(r => r.Energy);

        // A single strong star wins over any weak count: one strong and two weak give 身強. The
        // middle count is reported but never decides the verdict.
        var verdict = strongCount >= 1 ? "身強" : weakCount >= 2 ? "身弱" : "身中";
        // Each row is rendered as period, star and points, and the rows are joined with ・ in entry
        // order.
        var rowsText = string.Join("・", rows.Select(r => $"{r.Period}{r.Star}（{r.Energy}点）"));
        var note = verdict switch
        {
            "身強" => $"三つの従星は{rowsText}。身強の星（天将星・天禄星・天南星）を{strongCount}つ持つ身強の宿命です（合計{total}点）。"
            + "現実を動かすエネルギーが大きく、責任や役割を引き受けて力を外へ出すほど安定します。力を持て余すと空回りしやすいので、大きめの目標と発散の場を持つことが大切です。",
            "身弱" => $"三つの従星は{rowsText}。身強の星を持たず、身弱の星（天胡星・天報星・天極星・天馳星）を{weakCount}つ持つ身弱の宿命です（合計{total}点）。"
            + "現実面の馬力よりも、感性・精神性・瞬発力に恵まれます。力仕事の長期戦より、得意分野を絞り、信頼できる人や組織と組むことで持ち味が活きます。",
            _ => $"三つの従星は{rowsText}。身強の星を持たず、身中の星（天貴星・天堂星・天恍星・天印星・天庫星）が中心の身中の宿命です（合計{total}点）。"
            + "現実と精神のバランスが取りやすく、環境に合わせて力を出せます。無理に大きな荷を背負うより、自分の持ち場を丁寧に守ることで安定します。",
        };

        return new ShenStrength(verdict, strongCount, middleCount, weakCount, total, rows, note);
    }

    public static DestinyScale BuildDestinyScale(ChartResult chart)
    {
        var stars = chart.JuseiEntries.Count(j => j.Star == "天将星");
        var (label, catchphrase) = stars switch
        {
            0 => ("標準スケール", "天将星は持たず、等身大の現実を着実に積み上げるタイプ。背伸びより自分の持ち場で力を発揮します。"),
            1 => ("大きい器", "天将星を1つ持ち、責任ある立場・人の上に立つ役回りで力を発揮します。重荷を引き受けるほど安定します。"),
            2 => ("非常に大きい器", "天将星を2つ持つ大物の器。スケールが大きい反面、平凡な枠に収まると苦しくなります。大きな目標を持つことが開運です。"),
            _ => ("極大の器（特殊）", "天将星を3つ持つ極めて特殊な宿命。器が大きすぎるため波乱も伴いますが、使命を持って生きるほど真価が出ます。"),
        };
        // First throws if a period label is missing, so the chart must hold an entry for each of
        // the three periods.
        var first = chart.JuseiEntries.First(j => j.Period == "初年期").Energy;
        var middle = chart.JuseiEntries.First(j => j.Period == "中年期").Energy;
        var last = chart.JuseiEntries.First(j => j.Period == "晩年期").Energy;
        // The tests run in order and the first match wins. With energies 5/9/9, neither the late
        // nor the early test holds, and middle ≥ both and > min(5,9) picks 中年充実型. With 9/3/9 the
        // two-peak type is picked. With 7/7/7 every strict test fails, which gives 平坦.
        var shift = last > first && last > middle
            ? ("晩年上昇型（大器晩成）", "年齢を重ねるほどエネルギーが高まります。若い頃の苦労や遠回りが後半生の土台になります。焦らず積み上げてください。")
            : first > middle && first > last
            ? ("若年充実型（早咲き）", "初年期にエネルギーが高い早咲きの型。若いうちに種をまき、中年以降は質と継続で守りに入ると安定します。")
            : middle >= first && middle >= last && middle > Math.Min(first, last)
            ? ("中年充実型（働き盛りに山）", "30〜50代の働き盛りにエネルギーが集まる充実型。中年期に勝負所を置くと力を出し切れます。")
            : middle <= first && middle <= last && middle < Math.Max(first, last)
            ? ("両翼型（初年と晩年に山・中年は充電）", "初年期と晩年期にエネルギーが高く、中年期は内に力をためる時期。中年の停滞は次への準備と捉えると活きます。")
            : ("平坦・安定型", "三期のエネルギーが均等で、生涯を通じて安定して力を出せる型。波が穏やかな分、長距離走に強みがあります。");
        // The energies are passed in early, middle, late order.
        return new DestinyScale(stars, label, catchphrase, shift.Item1, shift.Item2,
            new[] { first, middle, last });
    }

    public static SpecialPattern BuildSpecialPattern(ChartResult chart)
    {
        var hits = new List<SpecialPatternHit>();
        foreach (var m in chart.NayinRichin)
            hits.Add(new SpecialPatternHit(m.Kind, (m.Members) + "：" + (m.Note)));
        // One hit is added per 三合会局 or 方三位 entry, so a chart with several such entries produces
        // several hits.
        foreach (var m in chart.IsouHits.Where(h => h.Kind is "三合会局" or "方三位"))
            hits.Add(new SpecialPatternHit(m.Kind, (m.Members) + "（" + (m.Note) + "）。一つの五行に大きく傾いた、専門性・一点突破の宿命"));
        foreach (var m in chart.IsouHits.Where(h => h.Kind == "天剋地冲"))
            hits.Add(new SpecialPatternHit("天剋地冲", (m.Members) + "。" + (m.Note) + "。人生の方向が大きく切り替わる激しさを内に持つ"));
        foreach (var m in chart.AbnormalKanshi)
            hits.Add(new SpecialPatternHit("異常干支", (m.Position) + "＝" + (m.Kanji) + "。人と違うスケール・感性・霊性を宿す"));
        if (chart.ShukumeiChusatsu.HasShukumeiChusatsu)
        {
            var labels = string.Join("・", chart.ShukumeiChusatsu.Labels);
            // The 二中殺 suffix is added only when the chart already has shukumei chusatsu.
            if (chart.ShukumeiChusatsu.IsNijuChusatsu) labels += "（二中殺）";
            hits.Add(new SpecialPatternHit("宿命中殺", labels + "が成立。常識の枠を超えた独自の生き方になりやすい"));
        }
        var kanGoCount = chart.IsouHits.Count(h => h.Kind == "干合");
        // A single 干合 pair adds nothing; at least two pairs are needed to report the chain.
        if (kanGoCount >= 2)
            hits.Add(new SpecialPatternHit("干合連鎖", $"干合を{kanGoCount}組持ち、気が強く結びつく。情が深く、特定の人・物事へ一途に向かう宿命"));

        // Any single hit switches the note to the count-based text.
        var hasSpecial = hits.Count > 0;
        var note = hasSpecial
            ? $"宿命図に{hits.Count}件の特殊な構造があります。これらは平均から外れた個性・才能・転機の源で、欠点ではなく『人と違う強み』として活かす対象です。"
            : "宿命図は律音・納音・三合・天剋地冲などの特殊構造を持たない、バランスの取れた標準的な構成です。クセが少ない分、環境に合わせて伸びやすいタイプです。";
        return new SpecialPattern(hits, hasSpecial, note);
    }
}
