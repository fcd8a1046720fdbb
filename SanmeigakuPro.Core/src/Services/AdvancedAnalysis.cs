/*
 * First analysis pass of the engine: reads only the base chart (pillars, void branches, body
 * stars, guardian and element scores) and derives the abnormal pillars, the natal void findings,
 * the balance of the five instinct groups and the guardian-based luck guide.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

public static class AdvancedAnalysis
{
    /// <summary>異常干支（朱学院系の7干支）と短い意味。</summary>
    private static readonly Dictionary<string, string> AbnormalKanshiMeanings = new(StringComparer.Ordinal)
    {
        ["甲午"] = "大樹に宿る火。理想を高く掲げる構想力と、それを表現する情熱",
        ["丁亥"] = "海上の灯。先の見えない場面で道を照らす直感と、精神世界への感受性",
        ["戊子"] = "山中の泉。落ち着いた外見の奥に深い思索と神秘性を秘めた二面性",
        ["己亥"] = "水底の畑。見えないところで実りを育てる包容力と霊感",
        ["辛巳"] = "炉の中の宝石。厳しい局面に置かれるほど才が磨かれる気質",
        ["壬午"] = "真夏の大河。豪快な魅力と器の大きさ、特異なスケール感",
        ["癸巳"] = "夏の雨。繊細な感受性と、人知れず周囲を潤す深い情",
    };

    public static IReadOnlyList<AbnormalKanshiHit> FindAbnormalKanshi(ChartResult chart) =>
        chart.Pillars
            .Where(p => AbnormalKanshiMeanings.ContainsKey(p.Pillar.Kanji))
            .Select(p => new AbnormalKanshiHit(p.Position, p.Pillar.Kanji, AbnormalKanshiMeanings[p.Pillar.Kanji]))
            .ToArray();

    /// <summary>
    /// 生年中殺・生月中殺は日柱から出した天中殺の支で年支・月支を見る。日柱は旬空の構造上対象外。
    /// 生日中殺だけは年柱から出した天中殺の支で日支を見る。
    /// </summary>
    public static ShukumeiChusatsuInfo BuildShukumeiChusatsu(ChartResult chart)
    {
        var voidPair = chart.Tenchusatsu.GroupBranches;
        var entries = new List<ShukumeiChusatsuEntry>();
        if (Sexagenary.IsTenchusatsuBranch(voidPair, chart.YearPillar.Pillar.Branch))
            entries.Add(new ShukumeiChusatsuEntry("年柱", "生年中殺", "家系・目上・幼少期の縁が世間の型とずれやすく、受け継いだものを自分流に作り直す宿命"));
        if (Sexagenary.IsTenchusatsuBranch(voidPair, chart.MonthPillar.Pillar.Branch))
            entries.Add(new ShukumeiChusatsuEntry("月柱", "生月中殺", "社会・仕事・中年期に標準の歩み方が合いにくく、自分の物差しで仕事人生を組み立てる宿命"));

        var dayKanji = chart.DayPillar.Pillar.Kanji;
        var nichiza = dayKanji is "甲戌" or "乙亥";
        var nikkyo = dayKanji is "甲辰" or "乙巳";
        var yearVoid = Sexagenary.TenchusatsuBranches(chart.YearPillar.Pillar.Index);
        var seijitsu = Sexagenary.IsTenchusatsuBranch(yearVoid, chart.DayPillar.Pillar.Branch);

        var labels = entries.Select(e => e.Label).ToList();
        if (seijitsu) labels.Add("生日中殺");
        if (nichiza) labels.Add("日座天中殺");
        if (nikkyo) labels.Add("日居中殺");
        var summary = labels.Count == 0
            ? $"年柱・月柱の支はご本人の{chart.Profile.VoidLabel}（{voidPair}）に当たらず、宿命中殺はありません。世間の型と自分の歩みが噛み合いやすい命式です。"
            : $"{string.Join("・", labels)}を持つ命式です。該当する柱が表す領域では世間の常識どおりに進めるほど噛み合わなさが出やすく、自分なりのやり方を育てることで力に変わります。"
              + (entries.Count == 2 ? "年柱・月柱の両方が該当する二中殺で、宿命的なテーマが重なって出やすい構造です。" : "");

        return new ShukumeiChusatsuInfo(
            entries.Select(e => e.Pillar).ToArray(),
            summary,
            entries,
            entries.Count == 2,
            $"日柱（{dayKanji}）は旬空の構造上、自分の{chart.Profile.VoidLabel}の支を持たないため、生年・生月の宿命中殺の対象になりません。",
            nichiza,
            nichiza ? $"日柱が{dayKanji}の日座天中殺。既存の枠にとらわれない発想と、生まれ育った環境を離れて本来の力を発揮する資質" : "",
            seijitsu,
            seijitsu ? $"年柱{chart.YearPillar.Pillar.Kanji}から出した{chart.Profile.VoidLabel}（{yearVoid}）が日支{chart.DayPillar.Pillar.Branch}に入る生日中殺。親の価値観と離れた場所で自分の家庭・居場所を築く資質" : "",
            nikkyo,
            nikkyo ? $"日柱が{dayKanji}の日居中殺。精神面に表れやすく、物事を自分の頭で捉え直す独自の発想力" : "");
    }

    /// <summary>人体星図の5星を五本能（自我・伝達・蓄財・行動・習得）に分けて数える。</summary>
    public static HonnouBalance AnalyzeHonnou(ChartResult chart)
    {
        var groups = ShuseiCatalog.AllStars.Select(ShuseiCatalog.StarGroup).Distinct().ToArray();
        var rows = groups
            .Select(g => new HonnouRow(g, chart.JintaiStars.Count(s => ShuseiCatalog.StarGroup(s.Star) == g)))
            .ToArray();
        var max = rows.Max(r => r.Count);
        var strongest = rows.Where(r => r.Count == max).Select(r => r.Group).ToArray();
        var missing = rows.Where(r => r.Count == 0).Select(r => r.Group).ToArray();
        var summary = $"最も強い本能は{string.Join("・", strongest)}で、星が{max}個あります。"
            + (missing.Length == 0
                ? "五本能がすべて揃い、場面に応じて手段を使い分けられるバランス型です。"
                : $"{string.Join("・", missing)}の星を持たないため、その本能は意識して補うか、得意な人の力を借りると運が回りやすくなります。");
        return new HonnouBalance(rows, strongest, missing, summary);
    }

    /// <summary>
    /// 守護神の五行から開運の指針を導く。守護神が無い流派では五行スコアで最も不足する五行で代用する。
    /// </summary>
    public static KaiunGuide BuildKaiunGuide(ChartResult chart)
    {
        string element;
        string basis;
        if (chart.Shugojin is { } shugojin)
        {
            element = shugojin.PrimaryElement;
            basis = $"調候守護神（{string.Join("・", shugojin.PrimaryStems.Select(c => c.ToString()))}）";
        }
        else
        {
            // Ties keep the Sexagenary.Elements order because OrderBy is stable.
            element = Sexagenary.Elements.OrderBy(e => chart.ElementScores.TryGetValue(e, out var v) ? v : 0).First();
            basis = "命式で最も不足する五行";
        }

        var goodStems = string.Join("・", Sexagenary.Stems.Where(s => Sexagenary.StemElement(s) == element));
        var (colors, direction, season, action) = element switch
        {
            "木" => ("緑・青", "東", "春", "朝の光の中で体を伸ばし、植物や自然に触れて新しい一歩を小さく始める"),
            "火" => ("赤・朱", "南", "夏", "日の光をよく浴び、明るい場所へ出かけて思いを言葉にする"),
            "土" => ("黄・茶・ベージュ", "中央", "土用（季節の変わり目）", "規則正しい食事と身の回りの整理で、足元と暮らしの土台を固める"),
            "金" => ("白・金・銀", "西", "秋", "持ち物を選び抜いて手入れし、けじめと約束を大切にする"),
            _ => ("黒・紺", "北", "冬", "静かに学ぶ時間と十分な休息をとり、水辺で心身を潤す"),
        };
        return new KaiunGuide(element, basis, colors, direction, season, goodStems, action);
    }
}
