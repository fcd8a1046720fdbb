/*
 * Supplies display text and year arithmetic for a chart's void pair, passed as a two-character
 * branch string such as 子丑. GroupName, Summary and DeepGuide are switch lookups that each fall
 * back to something for unknown pairs. IsTenchusatsuYear maps a calendar year to its branch and
 * asks Sexagenary.IsTenchusatsuBranch whether that branch belongs to the pair. UpcomingYears
 * repeats that test over consecutive years.
 */
namespace SanmeigakuPro.Core.Services;

/// <summary>
/// Tenchusatsu (天中殺) catalog: group names, summaries, guidance texts and year checks.
/// </summary>
public static class TenchusatsuCatalog
{
    public const string CopingGuidance =
        "天中殺の期間は、新規の拡大よりも「現状維持・学び・準備」に向くとされます。大きな決断や新しい契約は急がず、これまでの積み重ねを丁寧に見直しながら、勉強や資格取得、人間関係の手入れ、心身のメンテナンスに時間を使うと、次の巡り（大運なら次の10年、年運なら次の1年）への備えになります。焦って動くよりも、巡ってくる流れを冷静に見極める期間ととらえると、無理のない過ごし方ができます。";

    public const string MonthDayGuidance =
        "月運・日運の天中殺も考え方は同じで、その月・その日の干支の支が、生まれ持った天中殺の2支のいずれかと一致する期間を指します。大運（10年）・年運（1年）に比べて影響は小さく短期的ですが、大切な決断日や契約日を選ぶ際の参考にはなります。各日の目安は、本書「日運カレンダー」章（または画面の日運判定）で個別にご確認いただけます。";

    /// <summary>
    /// An unknown pair still gets a name, because the input is used with the suffix appended, so
    /// this method never throws.
    /// </summary>
    public static string GroupName(string branches) => branches switch
    {
        "子丑" => "子丑天中殺",
        "寅卯" => "寅卯天中殺",
        "辰巳" => "辰巳天中殺",
        "午未" => "午未天中殺",
        "申酉" => "申酉天中殺",
        "戌亥" => "戌亥天中殺",
        _ => $"{branches}天中殺",
    };

    /// <summary>
    /// Each summary pairs the relation that tends to be weak with the one that tends to be favored.
    /// The final arm is the generic text, which DeepGuide also reaches for unknown pairs.
    /// </summary>
    public static string Summary(string branches) => branches switch
    {
        "子丑" => "夜半の天中殺。父・上司など目上との縁が課題になりやすく、その分、子供・部下など目下の縁に恵まれやすい。自力で足場を築くほど運が開く",
        "寅卯" => "朝の天中殺。母・兄弟・友人など横のつながりが課題になりやすく、その分、配偶者・家庭の縁に恵まれやすい。独立心を活かすことが開運の鍵",
        "辰巳" => "昼前の天中殺。精神面・心の分かち合いが課題になりやすく、その分、現実面の実行力に恵まれやすい。理想と現実のバランスで運が安定する",
        "午未" => "昼の天中殺。子供・部下など目下との縁が課題になりやすく、その分、父・上司など目上の引き立てに恵まれやすい。後進との距離の取り方が鍵",
        "申酉" => "夕方の天中殺。配偶者・家庭の縁が課題になりやすく、その分、母・兄弟・友人など横のつながりに恵まれやすい。心の通い合いを意識すると運が開く",
        "戌亥" => "夜の入口の天中殺。現実面の実行力が課題になりやすく、その分、精神性・心の世界に恵まれやすい。目に見えない世界を学ぶことで器が大きくなる",
        _ => "宿命的に欠けを持つ時間帯。欠けを埋めようとせず活かすことが開運の鍵",
    };

    /// <summary>The sexagenary branch corresponding to a given year (子=0 ... 亥=11).</summary>
    private static string BranchOfYear(int year) => Sexagenary.Branches[Sexagenary.Mod(year - 4, 12)];

    /// <summary>Whether the given year (by year branch) falls in this chart's Tenchusatsu.</summary>
    public static bool IsTenchusatsuYear(string branches, int year)
        => Sexagenary.IsTenchusatsuBranch(branches, BranchOfYear(year));

    /// <summary>
    /// The calendar years that are Tenchusatsu years, starting with <paramref name="fromYear"/>.
    /// Scans up to 24 years ahead and returns at most <paramref name="count"/> years.
    /// </summary>
    public static IReadOnlyList<int> UpcomingYears(string branches, int fromYear, int count = 4)
    {
        // The loop tests fromYear and the years after it, and stops at whichever comes first: the
        // count-th hit, or the end of the 24-year window.
        var found = new List<int>();
        // Year branches repeat every 12 years, so the 24-year window visits each branch exactly
        // twice. A count of zero or less returns an empty list without testing any year, and an
        // unrecognized pair may leave the list short or empty.
        for (int y = fromYear; found.Count < count && y < fromYear + 24; y++)
            if (IsTenchusatsuYear(branches, y)) found.Add(y);
        // Years come back in ascending order, and none is earlier than fromYear.
        return found;
    }

    /// <summary>
    /// Unlisted pairs fall back to the one-line Summary text, which has its own generic fallback,
    /// so every input gets some text.
    /// </summary>
    public static string DeepGuide(string branches) => branches switch
    {
        "子丑" =>
            "子丑天中殺は、一日でいえば夜半（子丑の刻）にあたる天中殺です。堅実さと責任感の強さが持ち味で、地道な積み重ねがのちに評価へつながる力を持っています。欠けやすいのは父・先輩・上司など『目上との縁』で、その分、子供・後輩・部下といった『目下との縁』には恵まれやすいとされます。目上の庇護を得にくい分、若いうちから自力で足場を築く姿勢が自然と身につくタイプです。この天中殺が巡る時期は、新しい挑戦を急ぐより、これまでの積み重ねを静かに固め、次の飛躍に備える『土台づくり』の期間として過ごすとよいでしょう。",
        "寅卯" =>
            "寅卯天中殺は、理想や信念を大切にし、新しい風を求めて変化を恐れないタイプに現れやすい天中殺です。欠けやすいのは母・友人・兄弟など『横のつながり』で、その分、配偶者・家庭という『内なる縁』に恵まれやすいとされます。独立心が強く、群れるよりも自分の道を切り拓く生き方に向きます。この天中殺が巡る時期は、これまでのやり方が通用しにくく感じる場面が増えても、価値観を再構築する調整期ととらえ、他者の意見にも耳を傾けながら柔軟に対応すると、運が開けやすくなります。",
        "辰巳" =>
            "辰巳天中殺は、現実的な行動力と高い理想をあわせ持つ、リーダーシップ気質に現れやすい天中殺です。欠けやすいのは精神性や心の世界（配偶者・パートナーとの深い分かち合い）で、その分、現実世界での実行力に恵まれやすいとされます。完璧を求めすぎる傾向があるため、力の配分に注意が必要です。この天中殺が巡る時期は、眠っていた情熱や才能が呼び覚まされやすい半面、無理をしすぎると息切れしやすいため、理想と現実のバランスを保ちながらペース配分を大切にすると、努力が実りやすくなります。",
        "午未" =>
            "午未天中殺は、独自の感性と美的センス、鋭い直感を持つタイプに現れやすい天中殺です。欠けやすいのは子供・後輩・部下など『目下との縁』で、その分、父・先輩・上司といった『目上との縁』に恵まれやすいとされます。社交性と芯の強さを兼ね備え、周囲から引き立てを受けやすい一方、後進を育てる場面では距離の取り方に工夫が要ります。この天中殺が巡る時期は、新しい挑戦を広げるよりも、人間関係や仕事の基盤を見直す『調整と育成』の期間ととらえ、心身のリズムを整えることを優先すると安定します。",
        "申酉" =>
            "申酉天中殺は、頭の回転が速く、観察力と分析力に優れた冷静なタイプに現れやすい天中殺です。欠けやすいのは配偶者・家庭という『内なる縁』で、その分、母・友人・兄弟といった『横のつながり』に恵まれやすいとされます。合理的で強い信念を持ち、任される範囲が徐々に広がっていく生き方に向きます。この天中殺が巡る時期は、信頼関係の再構築や責任の拡大が起こりやすいため、理屈だけでなく心の通い合いを意識し、誤解やプレッシャーの中でも冷静さを保つことが開運につながります。",
        "戌亥" =>
            "戌亥天中殺は、思慮深く直感力に優れ、人の気持ちを察する感性が鋭いタイプに現れやすい天中殺です。欠けやすいのは現実世界での実行力で、その分、精神性や心の世界（配偶者・パートナーとの深い分かち合い）に恵まれやすいとされます。静かに信じる道を貫く芯の強さを持つタイプです。この天中殺が巡る時期は、これまでの経験が一つの節目を迎え、古い価値観を手放して新しい自分へ生まれ変わる『再生と再構築』の期間ととらえ、信頼できる人とのつながりを大切にすると運が開けやすくなります。",
        _ => Summary(branches),
    };
}
