/*
 * Turns a computed chart into reading text and result records, all looked up from fixed tables.
 * The yearly outlook walks a limited span of calendar years and derives each year's pillar. It
 * runs both relation analyzers against the year, month and day pillars, then scans the collected
 * relation labels to pick the years named in a closing note. The family readings map body-position
 * stars and located stems to relatives; the stem method falls back to a yin-yang partner star when
 * a stem is absent. Aptitude and health pick single entries from the chart and look up phrasing in
 * switch tables.
 */
using FortuneKit.Domain;

using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 年運の波・六親法・干に基づく六親・適性・体質の読み取り（すべて静的テーブル）。
/// </summary>
public static class LifeReadingAnalysis
{
    /// <summary>後天運セレクター：指定年から指定年数ぶん（既定12年）の年運の波（＋大運に天中殺があれば全体メッセージ）。</summary>
    public static KounTimeline BuildKounTimeline(ChartResult chart, int fromYear, int years = 12)
    {
        // Limits the span to 1..30 years, so a count of 0 or less still yields one year and 50
        // yields 30.
        var n = Math.Clamp(years, 1, 30);
        var list = new List<KounYear>(n);
        for (var i = 0; i < n; i++)
        {
            var y = fromYear + i;
            // The cycle index is y − 4 reduced modulo 60, plus one, so it stays in 1..60; for
            // 2024, 2020 mod 60 = 40 gives index 41.
            var p = Sexagenary.PillarFromIndex(Sexagenary.Mod(y - 4, 60) + 1);
            var ten = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, p.Branch);
            // Only the star and energy for the day stem against the year's branch are kept; the
            // third value is discarded.
            var (star, energy, _) = JuseiCatalog.Star(chart.DayStem, p.Branch);
            var isou = IsouAnalyzer.AnalyzeAgainstFull(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "年運", p);
            var nr = NayinRichinAnalyzer.AnalyzeAgainst(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "年運", p);
            // Labels from both analyzers are formatted as kind plus members in full-width
            // brackets, and Distinct drops a label that both report identically. The year
            // selection below prefix-matches these strings, so this format must stay as it is.
            var rel = isou.Select(h => h.Kind + "（" + h.Members + "）").Concat(nr.Select(h => h.Kind + "（" + h.Members + "）")).Distinct().ToList();
            // Age is the plain difference of calendar years, floored at 0 for years before birth.
            // The headline looks only at the first analyzer's hits, not the nayin ones.
            list.Add(new KounYear(y, Math.Max(0, y - chart.Input.BirthDate.Year), p.Kanji, star, energy, ten, rel, Headline(ten, isou, chart.Profile.VoidLabel)));
        }
        // Collects every luck cycle flagged as void as an age range with its pillar; an empty list
        // switches the summary to the no-void wording.
        var tenDai = chart.LuckCycles.Where(l => l.IsTenchusatsu).Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}）").ToList();
        var summary = tenDai.Count > 0
            ? $"大運{chart.Profile.VoidLabel}は {string.Join("・", tenDai)}。この10年は土台づくり・充電の期間で、新規拡大より整理・学び・人間関係の手入れが実ります。"
            : $"今後の大運に{chart.Profile.VoidLabel}の巡りはありません（年運での{chart.Profile.VoidLabel}のみ）。";
        var tenYears = list.Where(r => r.IsTenchusatsu).Select(r => r.Year).ToList();
        // Clash years are found by the kind prefix of the formatted label. A year can also appear
        // in the union and void lists.
        var clashYears = list.Where(r => r.Relations.Any(x => x.StartsWith("支冲", StringComparison.Ordinal))).Select(r => r.Year).ToList();
        // Union-like years match by prefix for 支合, 干合 and 三合 (the last also catches 三合会局). They
        // match by substring for 半会, because kinds such as 正気半会 do not begin with it.
        var unionYears = list.Where(r => r.Relations.Any(x => x.StartsWith("支合", StringComparison.Ordinal) || x.StartsWith("干合", StringComparison.Ordinal) || x.StartsWith("三合", StringComparison.Ordinal) || x.Contains("半会", StringComparison.Ordinal))).Select(r => r.Year).ToList();
        // Each list adds a sentence only when it is non-empty, and it names at most its first four
        // years in timeline order.
        var note = "後天運（巡ってくる年）と命式の干支が合・冲・刑・害・破を結ぶと、その年に縁・変化・摩擦が表面化します。"
                   + (unionYears.Count > 0 ? "縁が動きやすい合の年は " + string.Join("・", unionYears.Take(4)) + "年。" : "")
                   + (clashYears.Count > 0 ? "変化・転機の冲の年は " + string.Join("・", clashYears.Take(4)) + "年。" : "")
                   + (tenYears.Count > 0 ? chart.Profile.VoidLabel + "の年は " + string.Join("・", tenYears.Take(4)) + "年で、攻めより充電が吉です。" : "");
        return new KounTimeline(list, summary, note);
    }

    /// <summary>
    /// Chooses one headline by fixed priority: a void year first, then three-harmony, clash, unions
    /// and half-unions, then punishment, harm or break, and calm otherwise. A year with both a
    /// clash and a branch union therefore reads as change.
    /// </summary>
    private static string Headline(bool isTen, IReadOnlyList<IsouHit> hits, string voidLabel)
    {
        if (isTen) return voidLabel + "の年（整理・学び・充電）";
        if (hits.Any(h => h.Kind == "三合会局")) return "結集・大きな転機の年";
        if (hits.Any(h => h.Kind == "支冲")) return "変動・刷新の年（環境が動きやすい）";
        if (hits.Any(h => h.Kind is "干合" or "支合" or "正気半会" or "雑気半会")) return "縁・結びつきが深まる年";
        if (hits.Any(h => h.Kind is "刑" or "害" or "破")) return "摩擦・調整の年（足元を固める）";
        return "平穏・着実に進められる年";
    }

    /// <summary>六親法（人体星図）。頭=父母・目上／胸=自分／腹=子・部下／左手=兄弟姉妹・友人／右手=配偶者。</summary>
    public static RokushinResult BuildRokushin(ChartResult chart)
    {
        var byPosition = new List<RokushinEntry>();
        // Entries come out in RelativeMap order: head, chest, belly, left hand, right hand. A
        // position missing from the body stars is skipped, and if a position repeats, only its
        // first star is used.
        foreach (var (position, relative) in RelativeMap)
        {
            var jintai = chart.JintaiStars.FirstOrDefault(j => j.Position == position);
            if (jintai is null) continue;
            byPosition.Add(new RokushinEntry(relative, position, jintai.Star, RelativeReading(relative, jintai.Star)));
        }

        // The spouse sentence is added only when a right-hand entry exists.
        var spouse = byPosition.FirstOrDefault(e => e.Position == "右手");
        var summary = spouse is not null
            ? $"配偶者の縁を司る右手は{spouse.Star}。{ShuseiCatalog.Meaning(spouse.Star)}が、パートナーとの関わり方に表れます。"
              + "六親法は人体星図の各位置を親族に見立てる読み方で、相手の良し悪しではなく『その縁にどんな顔で向き合うか』を示します。"
            : "六親法は人体星図の各位置を親族に見立て、縁の質を読む方法です。";
        return new RokushinResult(byPosition, summary);
    }

    private static string RelativeReading(string relative, string star)
    {
        var read = ShuseiCatalog.Meaning(star);
        // Relative labels must match RelativeMap text exactly; any other label gets the bare star
        // meaning.
        return relative switch
        {
            "父母・目上・上司" => $"目上・親・上司には「{read}」が出ます。引き立てを受けやすい関係か、距離を保つ関係かがここに表れます。",
            "自分自身（本心）" => $"あなたの本心の軸は「{read}」。素のままで最も安定する生き方の中心です。",
            "子供・部下・目下" => $"子供・部下・後輩には「{read}」で接します。育て方・任せ方の癖がここに出ます。",
            "兄弟姉妹・友人・仲間" => $"横のつながり（兄弟・友人・仲間）には「{read}」が出ます。対等な関係での距離感を示します。",
            "配偶者・パートナー" => $"配偶者・伴侶には「{read}」で向き合います。求めるもの・与えるものの傾向です。",
            _ => read,
        };
    }

    /// <summary>日干から見て指定の十大主星になる干を返す。</summary>
    private static string StemForStar(string dayStem, string targetStar)
    {
        // Returns the first stem, in Sexagenary.Stems order, whose star from the day stem matches.
        // If none matches, for example for a star name the catalog never produces, it throws.
        foreach (var stem in Sexagenary.Stems)
        {
            if (ShuseiCatalog.Star(dayStem, stem) == targetStar) return stem;
        }
        throw new InvalidOperationException($"No stem yields {targetStar} for day stem {dayStem}.");
    }

    /// <summary>十二親干法。父＝禄存星／母＝玉堂星／配偶者＝男性は司禄星・女性は牽牛星／子供＝男性は車騎星・女性は鳳閣星。</summary>
    public static ShinkanResult BuildShinkan(ChartResult chart)
    {
        var dayStem = chart.DayStem;
        // Maps each stem to readable locations: the heavenly stem and every hidden stem of the
        // year, month and day pillars, compared ordinally.
        var located = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        foreach (var (pillar, detail) in new[] { ("年", chart.YearPillar), ("月", chart.MonthPillar), ("日", chart.DayPillar) })
        {
            Add(detail.Pillar.Stem, $"{pillar}干");
            foreach (var h in detail.HiddenStems) Add(h.Stem, $"{pillar}支蔵干（{h.Kind}）");
        }
        // Any gender other than Male gets the female star assignments for spouse and child.
        var isMale = chart.Input.Gender == Gender.Male;

        var specs = new[]
        {
            ("父", "禄存星"),
            ("母", "玉堂星"),
            ("配偶者", isMale ? "司禄星" : "牽牛星"),
            ("子供", isMale ? "車騎星" : "鳳閣星"),
        };

        var entries = new List<ShinkanEntry>(specs.Length);
        // Counts relatives whose stem is not found directly (0 to 4); zero selects the all-present
        // summary.
        var variations = 0;
        foreach (var (relative, starName) in specs)
        {
            var targetStem = StemForStar(dayStem, starName);
            if (located.TryGetValue(targetStem, out var locations))
            {
                entries.Add(new ShinkanEntry(
                    relative, starName, targetStem,
                    "六親法（命式にあり）", targetStem, starName, string.Join("・", locations),
                    $"{relative}を表す{starName}（{targetStem}）が命式にあります。{ShuseiCatalog.Meaning(starName)}——{relative}との縁は宿命にはっきり現れています。"));
            }
            else
            {
                variations++;
                // The indexer would throw for a star missing from the table; every star in specs
                // has a partner there.
                var pairStar = StarYinYangPair[starName];
                var pairStem = StemForStar(dayStem, pairStar);
                // pairLocs is read only when hasPair is true, which is why the null-forgiving
                // operator below holds.
                var hasPair = located.TryGetValue(pairStem, out var pairLocs);
                var reading = hasPair
                    ? $"{relative}を表す{starName}（{targetStem}）は命式になく、陰陽違いの{pairStar}（{pairStem}）で辿ります。{relative}との縁は間接的・変則的な形で現れやすいと読みます。"
                    : $"{relative}を表す{starName}（{targetStem}）も陰陽違いの{pairStar}（{pairStem}）も命式になく、{relative}との縁は薄め・自分の外に求めやすいと読みます。";
                entries.Add(new ShinkanEntry(
                    relative, starName, targetStem,
                    "十二親干法（陰陽違い）", pairStem, pairStar,
                    hasPair ? string.Join("・", pairLocs!) : "命式になし", reading));
            }
        }

        var summary = variations == 0
            ? "父・母・配偶者・子供を表す干は、いずれも命式（天干＋蔵干）の中に直接あります。これらの親族の縁は宿命に明確に現れています。"
            : $"父・母・配偶者・子供のうち{variations}つは、命式に直接その干が無いため、十二親干法（陰陽違いの干を辿る方法）で見ています。命式に無い親族の縁は、間接的・変則的な形で表れやすいと読みます。";
        return new ShinkanResult(
            entries,
            summary,
            "※ 親族と干（十大主星）の配当は流派により異なります。本表は標準的な配当（父＝禄存星／母＝玉堂星／配偶者＝男性は司禄星・女性は牽牛星／子供＝男性は車騎星・女性は鳳閣星）に基づく参考です。命式は天干＋蔵干（二十八元）で判定しています。");

        // This local function closes over located and records each location once, so repeated
        // labels for one stem are not duplicated.
        void Add(string stem, string location)
        {
            if (!located.TryGetValue(stem, out var list))
            {
                list = new List<string>();
                located[stem] = list;
            }
            if (!list.Contains(location)) list.Add(location);
        }
    }

    /// <summary>
    /// The pairs are symmetric: each star maps to its partner and back, so entries must be changed
    /// in pairs.
    /// </summary>
    private static readonly Dictionary<string, string> StarYinYangPair = new(StringComparer.Ordinal)
    {
        ["貫索星"] = "石門星",
        ["石門星"] = "貫索星",
        ["鳳閣星"] = "調舒星",
        ["調舒星"] = "鳳閣星",
        ["禄存星"] = "司禄星",
        ["司禄星"] = "禄存星",
        ["車騎星"] = "牽牛星",
        ["牽牛星"] = "車騎星",
        ["龍高星"] = "玉堂星",
        ["玉堂星"] = "龍高星",
    };

    /// <summary>
    /// The relative text here also serves as the key of the RelativeReading switch.
    /// </summary>
    private static readonly (string Position, string Relative)[] RelativeMap =
    {
        ("頭", "父母・目上・上司"), ("胸", "自分自身（本心）"), ("腹", "子供・部下・目下"),
        ("左手", "兄弟姉妹・友人・仲間"), ("右手", "配偶者・パートナー"),
    };

    /// <summary>適性：命式の十大主星と社会で表に出る従星（寿命法）から。</summary>
    public static AptitudeResult BuildAptitude(ChartResult chart)
    {
        var core = chart.Genmei;
        // First throws if the chart has no head star.
        var social = chart.JintaiStars.First(j => j.Position == "頭").Star;
        // OrderByDescending is stable, so on an energy tie the earliest entry in JuseiEntries is
        // chosen.
        var outer = chart.JuseiEntries.OrderByDescending(j => j.Energy).First();

        // The core star's fields come first, then the head star's; when both are the same star,
        // Distinct leaves only its three fields.
        var fields = CareerFields(core).Concat(CareerFields(social)).Distinct().Take(6).ToList();
        var workStyle = $"{JuseiWorkStyle(outer.Star)}（最も強い従星＝{outer.Star}・{outer.Energy}点）";

        var reading = $"中心星{core}と社会で表に出る頭の星{social}から、{StarVocation(core)}が才能の核です。"
                      + $"働き方は{JuseiWorkStyle(outer.Star)}が向きます。"
                      + "肩書きより『どの本能を使う場か』で職場を選ぶと、力を発揮しやすくなります。";
        return new AptitudeResult(core, social, outer.Star, fields, workStyle, reading);
    }

    /// <summary>
    /// An unknown star yields a single generic field.
    /// </summary>
    private static IReadOnlyList<string> CareerFields(string star) => star switch
    {
        "貫索星" => new[] { "独立・自営", "職人・専門職", "一人で完結する仕事" },
        "石門星" => new[] { "組織運営・管理職", "営業・渉外", "チームづくり" },
        "鳳閣星" => new[] { "飲食・観光", "企画・エンタメ", "発信・接客" },
        "調舒星" => new[] { "芸術・デザイン", "文筆・音楽", "感性を磨く専門技" },
        "禄存星" => new[] { "接客・サービス", "金融・営業", "福祉・人に尽くす仕事" },
        "司禄星" => new[] { "経理・事務", "不動産・管理", "コツコツ積む仕事" },
        "車騎星" => new[] { "現場・第一線", "スポーツ・体力職", "営業開拓" },
        "牽牛星" => new[] { "公務・大組織", "管理職・士業", "肩書を担う仕事" },
        "龍高星" => new[] { "企画開発・研究", "海外・IT", "改革・新規開拓" },
        "玉堂星" => new[] { "教育・研究", "出版・伝統文化", "知を伝える仕事" },
        _ => new[] { "持ち味が活きる仕事" },
    };

    private static string StarVocation(string star) => star switch
    {
        "貫索星" => "自分の裁量で粘り強く進める分野",
        "石門星" => "人を束ね・つなぐ分野",
        "鳳閣星" => "楽しさ・豊かさを伝える分野",
        "調舒星" => "感性と完成度で勝負する分野",
        "禄存星" => "人に尽くしてお金が動く分野",
        "司禄星" => "信用を積み上げる管理・蓄積の分野",
        "車騎星" => "体を張って動く現場の分野",
        "牽牛星" => "責任と名誉を担う組織の分野",
        "龍高星" => "未知を切り開く創造・改革の分野",
        "玉堂星" => "知を深め伝える学びの分野",
        _ => "持ち味が活きる分野",
    };

    /// <summary>
    /// Keyed by subordinate star names; an unknown name gets the generic work style.
    /// </summary>
    private static string JuseiWorkStyle(string star) => star switch
    {
        "天将星" => "重責を背負って中心に立つトップ・リーダー型",
        "天禄星" => "腰を据えて着実に積み上げる安定継続型",
        "天南星" => "勢いよく前へ出て開拓する突破型",
        "天貴星" => "品よく役割を担う優等生・実務型",
        "天恍星" => "華やかに人を惹きつける表舞台型",
        "天堂星" => "落ち着いて全体を見渡す調整・参謀型",
        "天庫星" => "一筋に掘り下げる職人・研究型",
        "天印星" => "周囲に助けられて伸びる愛され型",
        "天胡星" => "感性と直感を活かす芸術・企画型",
        "天報星" => "変化に強く多方面を試す多才型",
        "天極星" => "受け身で支えに回るサポート型",
        "天馳星" => "瞬発力とスピードで多忙をこなす機動型",
        _ => "持ち味を活かす働き方",
    };

    /// <summary>体質：五行バランスから最も弱い・最も強い気の臓腑と、やさしい養生の目安。</summary>
    public static HealthResult BuildHealth(ChartResult chart)
    {
        // Sorted ascending by score, so the weakest element is first and the strongest is last.
        // With ties, the earliest listed element is weakest and the last listed is strongest, so
        // even all-equal scores give two different elements. An empty score set throws.
        var ordered = chart.ElementScores.OrderBy(kv => kv.Value).ToList();
        var weak = ordered[0].Key;
        var strong = ordered[^1].Key;

        var summary = $"五行で最も不足するのは{weak}の気（{Organ(weak)}）で、疲れやすさが出やすい部位です。"
                      + $"逆に最も強いのは{strong}の気（{Organ(strong)}）で、過剰になると負担がかかりやすい部位です。"
                      + $"{Care(weak)}——これを日々の養生の軸にすると、心身のバランスが取りやすくなります。";
        // Care advice depends only on the weak element, and the disclaimer is appended only to the
        // returned text.
        return new HealthResult(weak, Organ(weak), strong, Organ(strong), Care(weak),
            summary + "（体質の目安であり医療診断ではありません。不調は早めに医療機関へご相談ください。）");
    }

    /// <summary>
    /// An unknown element is returned unchanged in place of an organ description.
    /// </summary>
    private static string Organ(string element) => element switch
    {
        "木" => "肝・胆（目・筋・自律神経）",
        "火" => "心・小腸（血流・睡眠・循環）",
        "土" => "脾・胃（消化器・思い悩み）",
        "金" => "肺・大腸（呼吸器・皮膚・乾燥）",
        "水" => "腎・膀胱（泌尿器・冷え・生殖）",
        _ => element,
    };

    /// <summary>
    /// Any element outside the five gets general sleep and seasonal advice.
    /// </summary>
    private static string Care(string weakElement) => weakElement switch
    {
        "木" => "目と筋を休め、深呼吸とストレッチでこわばりをほぐす。怒りをため込まない",
        "火" => "睡眠リズムを一定にし、のぼせ・興奮を冷ます。心臓・血圧の数値を定期確認",
        "土" => "冷たい物・食べ過ぎを控え、よく噛む。考えすぎを手放す習慣を持つ",
        "金" => "乾燥・冷気を避け、潤いと十分な呼吸を。皮膚と喉のケアを意識",
        "水" => "体を冷やさず、塩分・水分を適度に。腰と足元を温め、十分に休む",
        _ => "睡眠と季節の養生を整える",
    };
}
