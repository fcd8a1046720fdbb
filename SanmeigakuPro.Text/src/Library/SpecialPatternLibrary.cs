/*
 * Holds fourteen fixed Japanese report texts, seven keyed by a two-character stem-branch pair and
 * seven keyed by a void-period kind name, each built once into a static dictionary when the class
 * is first used. The two Build methods wrap every body in a PremiumLibraryEntry through
 * AbnormalEntry or ChusatsuEntry, which stamp the shared category, a prefixed key and a title onto
 * it. FindAbnormalKanshi and FindSpecialChusatsu each search only their own table by exact name
 * and return null on a miss, while Entries returns both tables together. The private tables are
 * never changed after they are built, so every lookup reads the same entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SanmeigakuPro.Text.Library;

/// <summary>
/// 特殊命式（異常干支 7つと 特殊中殺 7種）専用の文章ライブラリ。
/// <see cref="PremiumLibraryEntry"/> として、
/// ブロックタイプ="特殊命式の深読み"、キーの接頭辞="異常干支|" / "特殊中殺|" で引く。</summary>
public static class SpecialPatternLibrary
{
    /// <summary>
    /// Lists the same seven keys that BuildAbnormalTable uses, in the same order; the two are
    /// separate literals, so a pattern added to one must be added to the other by hand.
    /// </summary>
    public static readonly string[] AbnormalKanshiList = { "甲午", "丁亥", "戊子", "己亥", "辛巳", "壬午", "癸巳" };
    /// <summary>
    /// Mirrors the keys of BuildChusatsuTable in the same order; per the FindSpecialChusatsu
    /// summary, callers take kind names from this array, so a name listed here without a matching
    /// table entry would make that lookup return null.
    /// </summary>
    public static readonly string[] SpecialChusatsuKinds = { "日座天中殺", "生年中殺", "生月中殺", "二中殺", "二重天中殺", "生日中殺", "日居中殺" };

    /// <summary>
    /// Static field initializers run once, in textual order, before the class is first used; the
    /// builders depend only on static methods, not on each other or on the arrays, so the order of
    /// these two fields does not matter.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> AbnormalTable = BuildAbnormalTable();
    private static readonly Dictionary<string, PremiumLibraryEntry> ChusatsuTable = BuildChusatsuTable();

    /// <summary>
    /// Builds a fresh list of all fourteen entries on every read, with the abnormal-pattern entries
    /// ahead of the void-period ones; changing the returned list does not touch the tables, though
    /// the entry objects themselves are shared.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> Entries =>
        AbnormalTable.Values.Concat(ChusatsuTable.Values).ToList();

    /// <summary>異常干支の深読み（命中しなければ null）。</summary>
    public static PremiumLibraryEntry? FindAbnormalKanshi(string kanji) =>
        AbnormalTable.TryGetValue(kanji, out var entry) ? entry : null;

    /// <summary>特殊中殺の深読み（命中しなければ null）。kind は SpecialChusatsuKinds の値。</summary>
    public static PremiumLibraryEntry? FindSpecialChusatsu(string kind) =>
        ChusatsuTable.TryGetValue(kind, out var entry) ? entry : null;

    /// <summary>
    /// Produces the stored form for one abnormal pattern: for 甲午 the key becomes "異常干支|甲午" and the
    /// title "異常干支の深読み：甲午". Both kinds of entry share the same category string, so only this prefix
    /// keeps their keys apart in Entries.
    /// </summary>
    private static PremiumLibraryEntry AbnormalEntry(string kanji, string body) => new(
        "特殊命式の深読み",
        "異常干支|" + kanji,
        "異常干支の深読み：" + kanji,
        body);

    /// <summary>
    /// Same shape as AbnormalEntry but with the void-period prefix and the name at the front of the
    /// title: for 二中殺 the key is "特殊中殺|二中殺" and the title "二中殺の深読み".
    /// </summary>
    private static PremiumLibraryEntry ChusatsuEntry(string kind, string body) => new(
        "特殊命式の深読み",
        "特殊中殺|" + kind,
        kind + "の深読み",
        body);

    /// <summary>
    /// Ordinal comparison means a lookup matches only exactly the same characters, with no culture
    /// or width folding. Each dictionary key is written again as the builder argument, and the two
    /// must agree or the entry's embedded key will differ from the name it is found by. The indexer
    /// initializer overwrites on a repeated key instead of throwing, so a duplicate would silently
    /// keep only the later text.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildAbnormalTable() => new(StringComparer.Ordinal)
    {
        ["甲午"] = AbnormalEntry("甲午", "甲午は『大樹に宿る火』にたとえられる異常干支で、高くまっすぐ伸びる木の気に、燃え上がる火の気が宿る組み合わせです。理想を高く掲げる構想力と、それを人前で表現する情熱をあわせ持ち、現実の枠に収まりきらない独自の感性として表れやすいとされます。日常では、周囲が思いつかないような発想を口にして驚かれたり、地に足のついた計画より夢のある構想に心を奪われやすかったりする場面で体感されることがあります。現実離れした構想力は、そのままでは実現が難しく見えても、着実な現実対応力を持つ人と組むことで形になりやすくなります。木は上へ伸び、火は外へ広がる性質を持つため、内にこもらず発信することで初めて評価される点も、この組み合わせらしい特徴です。理想を語る力を大切にしながら、実現までの道筋を具体的に描く相棒を持つことが、この異常干支の力を活かす鍵になります。"),
        ["丁亥"] = AbnormalEntry("丁亥", "丁亥は『海上の灯』にたとえられる異常干支で、暗い海を照らすともしびのような、静かで確かな灯の気を持つ組み合わせです。先の見えない状況でも道筋を示す直感と、目に見えない世界への感受性の高さが特徴で、人とは違う精神世界を生きる資質として表れやすいとされます。日常では、理屈では説明しにくい勘の鋭さで物事の行く先を言い当てたり、多くの人が気づかない微細な変化を敏感に察知したりする場面で体感されることがあります。この感性は、周囲から理解されにくく孤独を感じる原因になることもありますが、信頼できる相手には惜しみなく分かち合う価値があります。丙が昼の火であるのに対し丁は夜の火にたとえられ、丁亥はその夜の火が海の上で静かに揺れる灯台のような、控えめだが消えない強さを内に秘めています。自分の直感を否定せず、言葉にして伝える練習を重ねることで、丁亥の灯りがより多くの人を照らす力になります。"),
        ["戊子"] = AbnormalEntry("戊子", "戊子は『山中の泉』にたとえられる異常干支で、どっしりとした山の気の中に、静かに湧き続ける泉の水が宿る組み合わせです。動と静という相反する性質を併せ持ち、外に見せる落ち着きの奥に、深い思索と神秘性を秘めた二面性として表れやすいとされます。日常では、普段は物静かに見えても、一人になると哲学的な問いや目に見えない世界について深く考え込んでいる、といった形で体感されることがあります。この二面性は矛盾ではなく、山のようにどっしり構えながら、泉のように内なる思索を絶やさない、この干支ならではのバランスです。戊という山の気の下に子という水の気が眠る配置は、地表からは見えない水脈を内に抱えている姿にたとえられ、表に出さない思索の豊かさを物語っています。外向きの落ち着きと内向きの探究心の両方を大切にしながら、思索の成果を時には言葉や形にして周囲と分かち合うと、戊子の泉が枯れずに湧き続けます。"),
        ["己亥"] = AbnormalEntry("己亥", "己亥は『水底の畑』にたとえられる異常干支で、水の底に静かに広がる畑のように、見えないところで着実に実りを育てる気の組み合わせです。包容力と霊感をあわせ持ち、目に見えないものを地味に、しかし確かに育てる力として表れやすいとされます。日常では、人知れず誰かを支えている、表舞台に立たなくても周囲から頼りにされる、といった形で体感されることが多く、派手さはなくとも信頼の厚さが際立つ資質です。自分の貢献が目立たないことにもどかしさを感じる場面もありますが、水底の畑は静かに、しかし着実に実りをもたらします。己という柔らかな土の気が亥という水の気を静かに抱く配置は、目に見える畑ではなく水底の畑という珍しいたとえが示すとおり、他人には気づかれにくい形で恵みを育てる資質です。焦って表に出ようとせず、地道な育みを続ける姿勢を大切にすると、己亥の力が周囲にとってかけがえのない支えとして根づいていきます。"),
        ["辛巳"] = AbnormalEntry("辛巳", "辛巳は『炉の中の宝石』にたとえられる異常干支で、燃え盛る炉の熱にさらされながら磨かれていく宝石のような、激しさの中で才を研ぎ澄ませる気の組み合わせです。厳しい環境や勝負どころに置かれるほど本来の輝きを増すとされ、平穏な状況より緊張感のある局面で真価を発揮しやすい資質です。日常では、追い込まれた場面でこそ集中力が高まる、穏やかな環境では逆に力を持て余す、といった形で体感されることがあります。この気質は、無理に穏やかさを装うより、あえて挑戦的な環境に身を置くことで才能が磨かれていきます。辛という金の気が巳という火の気に炙られる配置は、原石が炉の中で磨かれ宝石へと変わっていく過程そのものにたとえられ、試練を通じてこそ輝きを増す性質を映しています。ただし炉の熱にさらされ続けると心身の消耗も大きいため、勝負どころと休息の時期を意識的に分けることが、辛巳の輝きを長く保つ助けになります。"),
        ["壬午"] = AbnormalEntry("壬午", "壬午は『真夏の大河』にたとえられる異常干支で、大量の水が豪快に流れる大河に、燃え盛る夏の火の気が同居する、スケールの大きな組み合わせです。明るく豪快な魅力で人を惹きつけ、器の大きさと、他の干支にはない特異なスケール感を持つとされます。日常では、細かいことにこだわらない太っ腹な振る舞いや、周囲を巻き込む豪快な行動力として表れやすく、多くの人がその存在感に自然と引き寄せられていく傾向があります。スケールの大きさゆえに、繊細な配慮が求められる場面ではやや不器用に見えることもあります。壬という大河の水の気が、午という真夏の火の勢いを抱え込む配置は、水と火という本来対立しやすい気が一つの器の中で共存する、他に類を見ないスケール感を生み出しています。大河のような大きな流れを保ちながらも、身近な相手には細やかな気配りを添えることで、壬午の豪快な魅力がより多くの人に長く愛される力になります。"),
        ["癸巳"] = AbnormalEntry("癸巳", "癸巳は『夏の雨』にたとえられる異常干支で、乾いた夏の大地に静かに降り注ぐ雨のような、繊細な感受性と潤いをもたらす気の組み合わせです。表には出さない深い情を内に抱え、目に見えない世界への感度の高さと、人知れず誰かを潤す優しさとして表れやすいとされます。日常では、周囲の些細な変化や感情の機微に人一倍敏感に気づく一方、自分自身の思いを表に出すことは控えめになりやすい傾向があります。雨が静かに大地を潤すように、この繊細な感受性は、言葉にせずとも周囲に安らぎを与える力を持っています。癸という静かな雨の気が、巳という激しい火の気に降り注ぐ配置は、乾いた大地に染み込む雨のように、表には出さない情の深さを持ちながら周囲を潤す働きを示しています。時には抱えている思いを信頼できる相手に打ち明けることで、癸巳の内なる情がより豊かに周囲へ届くようになります。"),
    };

    /// <summary>
    /// Built the same way as the abnormal table, with the same ordinal matching, the same silent
    /// overwrite on a duplicate key, and the same need for each key to equal the name passed to
    /// ChusatsuEntry.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildChusatsuTable() => new(StringComparer.Ordinal)
    {
        ["日座天中殺"] = ChusatsuEntry("日座天中殺", "日座天中殺は、日柱の干支そのものが甲戌または乙亥にあたる場合にのみ成立する特殊な宿命中殺です。六十干支表のうえで甲子旬（甲子〜癸酉）の次に来る甲戌旬の最初の2干支にあたることから、『天中殺の中の天中殺』とも呼ばれる、位置づけの特殊な中殺とされます。年柱・月柱が本人の天中殺の支に当たるかどうかとは独立に判定される点も特徴です。日常では、既存の枠組みや慣習にとらわれない発想力、生まれ育った環境をあえて離れることで本来の力を発揮しやすい傾向として表れるとされます。日柱は配偶者と晩年を表す柱でもあるため、この特殊な中殺は結婚観や晩年の過ごし方にも独自の色合いを与えるとされます。型にはまらない生き方を、落ち着きのなさとしてではなく、独自の道を切り拓く資質として受け止め、慣れ親しんだ場所を離れる選択を恐れずにいると、日座天中殺の力を前向きに活かせます。"),
        ["生年中殺"] = ChusatsuEntry("生年中殺", "生年中殺は、命式の年柱の支が、本人の天中殺2支のいずれかと一致する場合に成立する宿命中殺です。年柱は家系・目上・幼少期の環境を表す柱であるため、生年中殺を持つ方は、親や祖父母から受け継ぐ『当たり前』が、世間一般の常識とは少しずれた形で自分の中に根づきやすいとされます。日常では、実家の考え方や慣習に、幼い頃から漠然とした違和感を抱いていた、進学や就職の場面で家族の期待と自分の望みがすれ違いやすかった、といった形で体感されることがあります。これは家系との縁が薄いということではなく、受け継いだものを自分なりに解釈し直し、独自の生き方を確立していく力の源です。世間の型に無理に合わせようとせず、自分なりのやり方を丁寧に育てていくことが、この宿命を活かす道になります。年柱だけが該当する場合は、月柱の表す社会人としての活動には中殺がかからず、仕事の面は世間並みに安定しやすい構造でもあります。"),
        ["生月中殺"] = ChusatsuEntry("生月中殺", "生月中殺は、命式の月柱の支が、本人の天中殺2支のいずれかと一致する場合に成立する宿命中殺です。月柱は社会・仕事・中年期を表す柱であるため、生月中殺を持つ方は、社会の当たり前とされるキャリアの歩み方や働き方が、自分にはしっくりこないと感じやすい傾向があるとされます。日常では、周囲と同じような昇進や転職のペースに合わせようとすると窮屈さを覚える、標準的な働き方より独自のスタイルを模索したくなる、といった形で体感されることがあります。これは社会性が欠けているということではなく、世間一般の物差しではなく、自分なりの物差しで仕事人生を組み立てていく力の現れです。他人と比べて焦るのではなく、自分に合ったペースとやり方を確立していく姿勢が、生月中殺を活かす鍵になります。月柱だけが該当する場合は、年柱の表す家系との縁には中殺がかからず、実家との関係は世間並みに落ち着きやすい構造でもあります。"),
        ["二中殺"] = ChusatsuEntry("二中殺", "二中殺は、年柱・月柱の両方が本人の天中殺の支に当たる、特に強い宿命的パターンとされる中殺です。生年中殺（家系・目上とのテーマ）と生月中殺（社会・仕事とのテーマ）の両方が同時に重なるため、家系から受け継ぐ価値観と、社会で求められる価値観の両方に対して、世間の常識どおりに進めようとするほど噛み合わなさを感じやすい傾向があるとされます。日常では、実家の期待と社会的な標準の両方から少しずつずれる生き方を歩みやすく、二重の意味で『普通』を求められる場面での息苦しさを覚えることもあります。これは不利な巡り合わせではなく、家庭でも社会でも、自分なりのやり方を確立する力がより強く求められている証です。既製の型にこだわらず、自分だけの人生の組み立て方を丁寧に育てていくことが、二中殺を力に変える道になります。配偶者や自分自身の場所を表す日柱については、生日中殺・日座天中殺・日居中殺の有無を別に確認して読み合わせます。"),
        ["二重天中殺"] = ChusatsuEntry("二重天中殺", "二重天中殺は、大運（10年ごとの運気）の天中殺の期間と、年運（1年ごとの運気）の天中殺の年が重なる年を指す、後天運どうしが重なり合う巡りです。大運という長い天中殺の流れの中に、年運という短い天中殺の波がさらに重なるため、通常の天中殺の年よりも一段と、現状維持・学び・準備に向く度合いが強まる期間とされます。日常では、複数の物事が同時に足踏みしているように感じられたり、新しいことを始めても思うように進みにくかったりする場面で体感されることがあります。これは運気が特に悪いということではなく、大きな波と小さな波がそろって『整える時期』を告げているサインです。新規の拡大を急がず、心身の休養、身の回りの整理、これまでの振り返りに時間を使うことが、二重天中殺の期間を穏やかに越えていく助けになります。大運10年のうち、この重なりが生じるのはごく限られた年だけのため、巡ってきた年こそ特に意識して丁寧に過ごしたい節目といえます。"),
        ["生日中殺"] = ChusatsuEntry("生日中殺", "生日中殺は、年柱の干支から割り出した天中殺の支が、日柱の支に入っている場合に成立する宿命中殺です。生年中殺・生月中殺が日柱から出した天中殺で年支・月支を見るのに対し、生日中殺だけは年柱を起点に日支を見る点が異なります。年柱は親や家系、日柱は自分自身と配偶者の場所を表すため、親の世代が大切にしてきた価値観と、自分が築いていく暮らし方とのあいだに距離が生まれやすいとされます。日常では、親の勧める進路や結婚観にしっくりこない、実家にいると自分らしさを出しにくい、といった形で体感されることがあります。これは親子の仲が悪いという意味ではなく、育った家の延長ではない場所で、自分の家庭や居場所を一から作る力を持っている表れです。親元から適度に離れ、結婚や住まいについては自分とパートナーの納得を軸に決めていくと、この宿命を無理なく活かせます。なお、流派によっては生日中殺を採用しない立場もあるため、参考の一つとしてお読みください。"),
        ["日居中殺"] = ChusatsuEntry("日居中殺", "日居中殺は、日柱の干支そのものが甲辰または乙巳にあたる場合にのみ成立する特殊な宿命中殺です。甲戌・乙亥の日に成立する日座天中殺とは、名称も成立する干支も異なる別の中殺で、年柱・月柱の該当とは独立に判定されます。日座天中殺が現実面の枠にとらわれにくい資質として語られるのに対し、日居中殺は心のあり方、つまり精神面に表れやすい中殺として説明されます。日常では、周囲と同じ考え方に収まりきらない、常識的な正解より自分の感覚に従いたくなる、一人で考えを深める時間がないと落ち着かない、といった形で体感されることがあります。これは協調性が欠けているということではなく、既成の考え方に頼らず、物事を自分の頭で捉え直す力の表れです。発想の独自性を抑え込むより、企画・研究・創作など、ものの見方そのものが価値になる場で使うと、日居中殺の持ち味が素直に活きてきます。身近な人には、考えの過程を言葉にして伝える習慣を持つと、理解を得やすくなります。"),
    };
}
