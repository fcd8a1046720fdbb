/*
 * Serves fixed Japanese reading texts for a report from five in-memory tables, each keyed by one
 * kind of chart result: a strength verdict, a count clamped to 0–3, a life-curve label, or an
 * element name for the strongest or weakest element. Each table is built once, on first use of the
 * class, by a private builder whose dictionary initializer calls a small factory that adds the
 * shared labels and a pipe-suffixed key to each body text. Callers fetch one entry through a Find
 * method, which yields null on an unknown key, or read a whole table through the matching Entries
 * property. No shown code changes a table after it is built.
 */

namespace SanmeigakuPro.Text.Library;

/// <summary>
/// Holds no instance state; all data lives in the private static readonly dictionaries declared at
/// the bottom.
/// </summary>
public static class DestinyProfileLibrary
{
    /// <summary>
    /// Returns the dictionary's own value collection typed as read-only, so callers can enumerate
    /// the three strength entries but cannot add or remove any; the four properties below work the
    /// same way.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> ShenEntries => ShenTable.Values;

    /// <summary>
    /// Holds exactly four entries, one for each count from 0 through 3.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> ScaleEntries => ScaleTable.Values;

    /// <summary>
    /// Holds five entries, one for each curve label defined in BuildCurveTable.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> CurveEntries => CurveTable.Values;

    /// <summary>
    /// Holds five entries, one for each single-character element key.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> ElementStrongEntries => ElementStrongTable.Values;

    /// <summary>
    /// Uses the same five element keys as ElementStrongEntries, but its entries carry different
    /// labels and texts.
    /// </summary>
    public static IReadOnlyCollection<PremiumLibraryEntry> ElementWeakEntries => ElementWeakTable.Values;

    /// <summary>
    /// Matches the verdict by exact ordinal comparison against 身強, 身中 or 身弱; any other string, even
    /// one differing only in spacing or character width, returns null, while a null argument makes
    /// TryGetValue throw ArgumentNullException.
    /// </summary>
    public static PremiumLibraryEntry? FindShenStrength(string verdict) =>
        ShenTable.TryGetValue(verdict, out PremiumLibraryEntry? entry) ? entry : null;

    /// <summary>
    /// Clamps before the lookup so every integer lands on a key that BuildScaleTable defines: 5 is
    /// read as 3, -1 as 0, and 2 stays 2. Because keys 0 through 3 all exist, this method never
    /// returns null despite its nullable return type.
    /// </summary>
    public static PremiumLibraryEntry? FindDestinyScale(int tenshoCount) =>
        ScaleTable.TryGetValue(Math.Clamp(tenshoCount, 0, 3), out PremiumLibraryEntry? entry) ? entry : null;

    /// <summary>
    /// Matching is ordinal, so the label must reproduce the full-width parentheses and middle dots
    /// of the keys exactly, such as 平坦・安定型; the same label written with half-width characters
    /// misses and returns null.
    /// </summary>
    public static PremiumLibraryEntry? FindLifeCurve(string curveType) =>
        CurveTable.TryGetValue(curveType, out PremiumLibraryEntry? entry) ? entry : null;

    /// <summary>
    /// Expects one element character such as 木; the strong and weak tables share the same five
    /// keys, so one argument is valid for both finders.
    /// </summary>
    public static PremiumLibraryEntry? FindElementStrong(string element) =>
        ElementStrongTable.TryGetValue(element, out PremiumLibraryEntry? entry) ? entry : null;

    /// <summary>
    /// Returns null for anything outside the five element keys, the same miss behaviour as the
    /// other string finders.
    /// </summary>
    public static PremiumLibraryEntry? FindElementWeak(string element) =>
        ElementWeakTable.TryGetValue(element, out PremiumLibraryEntry? entry) ? entry : null;

    /// <summary>
    /// Passes four strings: the first is the same for every strength entry, the second joins the
    /// verdict to a fixed suffix with a pipe, and the third builds a heading from the verdict. For
    /// example, 身強 yields 身強|宿命 as the second argument. The factory only formats and never reads
    /// the tables, which keeps it usable while they are being built.
    /// </summary>
    private static PremiumLibraryEntry Shen(string verdict, string body) => new(
        "宿命プロファイル×身強身弱", verdict + "|宿命",
        verdict + "の宿命プロファイル", body);

    /// <summary>
    /// Interpolates the count into both the pipe-keyed string and the heading, so a count of 2
    /// gives 天将星2個|スケール; the dictionary key in BuildScaleTable must equal the count passed here, or
    /// the entry's strings disagree with its lookup key.
    /// </summary>
    private static PremiumLibraryEntry Scale(int count, string body) => new(
        "宿命プロファイル×宿命スケール", $"天将星{count}個|スケール",
        $"宿命スケール：天将星{count}個", body);

    /// <summary>
    /// Uses the curve label verbatim in the second and third arguments, so 平坦・安定型 becomes
    /// 平坦・安定型|曲線.
    /// </summary>
    private static PremiumLibraryEntry Curve(string curveType, string body) => new(
        "宿命プロファイル×人生曲線", curveType + "|曲線",
        "人生曲線：" + curveType, body);

    /// <summary>
    /// Differs from ElementWeak only in its labels and suffix, so one element gives distinct
    /// strings in the two tables, such as 木|最強 here and 木|最弱 there.
    /// </summary>
    private static PremiumLibraryEntry ElementStrong(string element, string body) => new(
        "五行バランス×最強", element + "|最強",
        "最も強い五行：" + element, body);

    private static PremiumLibraryEntry ElementWeak(string element, string body) => new(
        "五行バランス×最弱", element + "|最弱",
        "補いたい五行：" + element, body);

    /// <summary>
    /// Ordinal comparison matches UTF-16 code units exactly, with no culture or case rules. Entries
    /// are added through the indexer, so a repeated key silently replaces the earlier entry instead
    /// of throwing. Each key is passed again to Shen, and the two must stay identical for the
    /// entry's strings to match its lookup key.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildShenTable() => new(StringComparer.Ordinal)
    {
        ["身強"] = Shen("身強",
            "身強の命式を持つ方は、天将星・天禄星・天南星のいずれかを従星に持つ、生命力の器が大きい構造です。" +
            "多少の逆風ではへこたれない頑丈さがあり、現実社会を生き抜くたくましさが持ち味になります。" +
            "その力は、ため込むだけでは行き場を失い、いらだちや空回りとして表れやすくなります。" +
            "仕事でも家庭でも、責任や役割を引き受けて力を外へ出すほど、心身が安定していく仕組みを持っています。" +
            "人に任せるより自分で動くほうが早いと感じやすく、自然と物事の主導権を握る立場に収まっていきます。" +
            "周囲に同じ歩調を求めすぎると圧が強いと受け取られることもあるため、力加減の調整だけは意識してください。" +
            "遠慮して小さくまとまることが、この構造では一番のもったいない使い方です。" +
            "大きめの目標と発散の場を常に持ち続けることが、身強の運を最も素直に伸ばす生き方になります。" +
            "疲れを感じにくい分だけ無理に気づきにくいので、定期的な休養日をあらかじめ決めておくことも、器の大きさを長持ちさせる知恵です。"),
        ["身中"] = Shen("身中",
            "身中の命式を持つ方は、身強の星を持たず身中の星が中心となる、偏りの少ない構造です。" +
            "強すぎず弱すぎずの絶妙なバランスは、どんな環境にも合わせられる適応力として表れます。" +
            "押すべき場面では前に出て、引くべき場面では支えに回るという使い分けが自然にできるため、" +
            "周囲からは安定感のある人として信頼されやすくなります。" +
            "組織でも家庭でも、極端な人たちの間に立つ橋渡し役が自然と回ってくる傾向があります。" +
            "反面、どちらにも合わせられるがゆえに、自分は何がしたいのかが見えにくくなる時期もあります。" +
            "器用さに頼りすぎず、これだけは譲れないという柱を一本立てておくと、" +
            "バランスの良さが軸のある魅力に変わります。" +
            "命式でやや不足する気を暮らしの中で補うと、持ち前の安定感にさらに厚みが増していきます。" +
            "二つの世界を行き来できる翻訳者のような立ち位置こそ、身中の宿命が最も輝く場所です。" +
            "強みが目立ちにくい構造だからこそ、自分の安定感の価値を自覚しておくことが大切です。"),
        ["身弱"] = Shen("身弱",
            "身弱の命式を持つ方は、身強の星を持たず身弱の星を二つ以上持つ、感度の高い繊細な構造です。" +
            "エネルギーの器は控えめな分、場の空気や人の気持ちの機微を人一倍鋭く感じ取る受信力に恵まれています。" +
            "単独で長い消耗戦を挑むより、信頼できる人や組織と組み、力を借りながら進む戦い方が向いています。" +
            "頼ることは弱さではなく、この構造にとっては立派な戦略です。" +
            "無理に身強の人と同じ量をこなそうとすると、心身が先に音を上げてしまいます。" +
            "休息を予定の最初に組み込み、消耗を翌日に持ち越さない暮らしが何よりの土台になります。" +
            "繊細さは疲れの元にもなりますが、細やかな気配りや感性の仕事では大きな武器になります。" +
            "自分に合った省エネの走り方を身につけたとき、" +
            "身弱の宿命は長距離をしなやかに走り抜く強さへと変わります。" +
            "感じ取ったことを言葉にして伝える役回りや、細部の品質を守る仕事では、" +
            "身強の人には出せない精度を発揮できます。" +
            "器の小ささではなく、感度の高さこそがこの構造の本質です。"),
    };

    /// <summary>
    /// Needs no comparer because its keys are integers. The keys 0 to 3 are exactly the range
    /// FindDestinyScale clamps to, so a key outside that range could never be reached unless the
    /// clamp bounds changed as well.
    /// </summary>
    private static Dictionary<int, PremiumLibraryEntry> BuildScaleTable() => new()
    {
        [0] = Scale(0,
            "天将星を持たない標準スケールの宿命は、等身大の現実を一歩ずつ積み上げていく型です。" +
            "過大な重荷を背負う星回りではない分、身の丈に合った目標を定めたときの充実度と達成率の高さが持ち味になります。" +
            "大きな権力や派手な立場を無理に目指すより、自分の持ち場で確かな仕事をすることに幸福の中心があります。" +
            "周囲と比べて器の大小を気にする必要はありません。" +
            "器のスケールと人生の豊かさは別物で、標準スケールには暴走しにくい安定という何よりの強みがあります。" +
            "組織の要となる実務や、暮らしを丁寧に営む力は、むしろこの型が最も発揮しやすい領域です。" +
            "背伸びを求められたときこそ、自分のペースと持ち場を思い出してください。" +
            "地に足のついた歩みの積み重ねが、この宿命を最も美しく完成させます。" +
            "天将星の有無は優劣ではなく、荷物の適量の違いに過ぎません。" +
            "等身大の幸せを深く味わえることは、この型に与えられた確かな才能です。"),
        [1] = Scale(1,
            "天将星を一つ持つ宿命は、人の上に立つ器を一つ授かった、リーダーの素質を持つ型です。" +
            "責任ある立場や重い役割を引き受けたときにこそ心身が安定するという、" +
            "独特の仕組みを持っています。" +
            "逆に、軽い荷物だけで楽に過ごそうとすると、余った力が行き場を失い、かえって調子を崩しやすくなります。" +
            "仕事でも家庭でも、要となる役回りから逃げないことが、この宿命の開運の第一条件です。" +
            "天将星が初年期・中年期・晩年期のどこにあるかで、力が最も高まる時期も変わってきます。" +
            "重責は負担ではなく燃料と心得て、遠慮なく引き受けてください。" +
            "ただし独りで抱え続けると消耗も大きいため、信頼できる補佐役を育てることも忘れずに。" +
            "器に見合った荷物を背負ったとき、この宿命は最も頼もしい輝きを放ちます。" +
            "役割の重さに疲れたときは、休むことも責任の一部だと考えてください。" +
            "回復したあなたの采配を、周囲はいつでも待っています。"),
        [2] = Scale(2,
            "天将星を二つ持つ宿命は、十二大従星の最強エネルギーを重ねて授かった、" +
            "非常に大きな器の型です。" +
            "平凡な枠に収まろうとすると、あり余る力が内側で持て余され、退屈や苛立ちとなって表れやすくなります。" +
            "並の目標では器が満たされないため、周囲が驚くくらい大きな志を掲げることが、" +
            "むしろ心の安定につながります。" +
            "組織の長、事業の立ち上げ、大家族の要など、多くの人を背負うような役回りがこの器にはちょうどよい負荷になります。" +
            "若いうちは力の持て余しから波乱を経験することもありますが、それは器の大きさゆえの通過点です。" +
            "力を注ぎ込める対象と出会えるかどうかが、この宿命の最大のテーマになります。" +
            "スケールの大きさを恐れず、生涯をかけて取り組む何かを見つけてください。" +
            "その瞬間から、二つの天将星は最強の追い風に変わります。" +
            "同じ器を持つ人は多くありませんから、理解者を焦らず探すことも、この宿命の大切な課題です。"),
        [3] = Scale(3,
            "天将星を三つ持つ宿命は、命式のすべての時期に最強の星が座る、" +
            "極めてまれな特別の型です。" +
            "あふれるほどのエネルギーを生涯にわたって帯び続けるため、普通の暮らしの枠には収まりにくく、" +
            "良くも悪くも規格外の人生を歩みやすくなります。" +
            "この器は、私利私欲のためだけに使うと空回りしやすく、" +
            "人のため、世のためという使命と結びついたときに初めて真価を発揮します。" +
            "歴史に名を残すような人物にも見られる構造で、波乱もまた宿命の一部として織り込まれています。" +
            "日常では、力の出しどころを複数持つこと、心身を鎮める習慣を確立することが暴走を防ぐ鍵になります。" +
            "器の大きさに戸惑う時期もあるかもしれませんが、それだけの荷を担げる魂として生まれてきたと捉えてください。" +
            "使命に出会ったとき、この宿命は他の追随を許さない推進力になります。" +
            "日々の小さな達成を積み重ねることが、大きすぎる器に現実の手応えを与えてくれます。"),
    };

    /// <summary>
    /// Keys are whole labels, including the text in full-width parentheses, and each literal is
    /// repeated as the Curve argument; FindLifeCurve succeeds only when a caller passes one of
    /// these five strings exactly.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildCurveTable() => new(StringComparer.Ordinal)
    {
        ["晩年上昇型（大器晩成）"] = Curve("晩年上昇型（大器晩成）",
            "人生曲線が晩年上昇型の方は、年齢を重ねるほどエネルギーが高まっていく、大器晩成の宿命です。" +
            "若い頃は力の出しにくさや遠回りを感じやすいものの、その間に積んだ経験と人脈が、" +
            "後半生でまとめて花開く仕組みを持っています。" +
            "同世代の早い成功と比べて焦るのは、この型には合わない時間の使い方です。" +
            "人生の本番は後半にあり、若年期の苦労は仕込みの時間として意味を持ちます。" +
            "中年以降の学び直しや新しい挑戦も、この曲線の持ち主にはむしろ実りやすい選択になります。" +
            "大切なのは、上り坂が来る前に土台を手放さないことです。" +
            "細く長く続けてきたものほど、晩年の上昇気流に乗ったとき大きく育ちます。" +
            "年齢を言い訳にせず、むしろ年齢を武器にする心構えで、じっくり構えて歩んでください。" +
            "最も輝く季節を最後に取ってある、楽しみの多い曲線です。" +
            "同じ型の先人の伝記に触れると、歩み方の手本が見つかりやすくなります。"),
        ["若年充実型（早咲き）"] = Curve("若年充実型（早咲き）",
            "人生曲線が若年充実型の方は、初年期に最も高いエネルギーを授かった、" +
            "早咲きの宿命です。" +
            "若いうちから物事の飲み込みが早く、同世代より一歩先を行く経験を重ねやすい型です。" +
            "この曲線を活かす鍵は、勢いのある時期に種を多くまいておくことにあります。" +
            "若年期に築いた実績、技術、人との縁が、その後の人生を長く支える貯金になります。" +
            "中年以降はエネルギーの出し方が変わり、量で押す戦い方から、質と経験で勝負する戦い方への" +
            "切り替えが課題になります。" +
            "若い頃と同じ全力疾走を続けようとすると息切れしやすいため、頑張りどころを絞る工夫を意識してください。" +
            "早咲きは衰えではなく、先行者の利を得た配置です。" +
            "若くして得たものを深め、人に伝える側へ回ったとき、この曲線は生涯にわたって効き続ける財産になります。" +
            "早くに咲いた花の種を次の畑にまき直す意識を持てば、二度目三度目の開花も十分に望めます。"),
        ["中年充実型（働き盛りに山）"] = Curve("中年充実型（働き盛りに山）",
            "人生曲線が中年充実型の方は、働き盛りの時期にエネルギーの山が来る、" +
            "実務の黄金期を持つ宿命です。" +
            "若い頃に思うような結果が出なくても、それはまだ助走の段階に過ぎません。" +
            "三十代から五十代にかけて、経験と気力が最もよくかみ合い、人生の勝負どころが" +
            "この期間に集中してきます。" +
            "この型の戦略は明快で、山が来る時期に向けて技術と信用を仕込み、中年期に思い切って勝負をかけることです。" +
            "大きな決断や責任ある立場への挑戦は、この山の中で行うほど追い風を受けます。" +
            "一方で、充実期は多忙も極まりやすく、家庭や健康が後回しになりがちです。" +
            "山の高さに任せて無理を重ねると、下り坂で反動が来ることも覚えておいてください。" +
            "晩年は蓄えた実りをゆっくり味わう時間になります。" +
            "山をどう登り、何を持ち帰るかを描きながら歩んでください。" +
            "助走の時期に覚える焦りは、来るべき山への燃料として蓄えておいてください。"),
        ["両翼型（初年と晩年に山・中年は充電）"] = Curve("両翼型（初年と晩年に山・中年は充電）",
            "人生曲線が両翼型の方は、初年期と晩年期に" +
            "エネルギーの山を持ち、中年期を充電にあてる、独特のリズムを持つ宿命です。" +
            "若い頃の勢いがいったん静まる中年期に、停滞や物足りなさを覚えやすいのがこの型の特徴です。" +
            "しかしこの静けさは失速ではなく、二度目の山へ向けた大切な仕込みの期間にあたります。" +
            "中年期には量をこなすより、学び直しや人間関係の手入れなど、内側を育てることに" +
            "時間を使ってください。" +
            "ここで焦って無理な勝負をかけると、せっかくの充電が浪費に変わってしまいます。" +
            "晩年に再び訪れる上昇気流は、中年期に何を蓄えたかで高さが変わります。" +
            "若い頃の輝きをもう一度、それも成熟した形で取り戻せる、二幕構成の恵まれた曲線です。" +
            "休む時期と攻める時期の見極めさえできれば、人生を二度楽しめる型といえます。" +
            "中年期の静けさを味方につけた人ほど、二度目の山は高く豊かなものになっていきます。"),
        ["平坦・安定型"] = Curve("平坦・安定型",
            "人生曲線が平坦・安定型の方は、三つの時期のエネルギーが均等にそろった、" +
            "生涯安定の宿命です。" +
            "目立った山がない代わりに深い谷もなく、どの年代でも一定の力を出し続けられるのがこの型の強みです。" +
            "短距離の派手さでは山型の人に譲っても、長距離走になれば話は別です。" +
            "継続がものを言う分野、信用を積み上げる仕事、長い時間をかけて完成する取り組みで、" +
            "この曲線は真価を発揮します。" +
            "波がない分、人生の節目を自分で設計する意識が大切になります。" +
            "外から転機が来るのを待つより、何年ごとに新しい挑戦を入れると自分で決めてしまうほうが、" +
            "単調さを防げます。" +
            "淡々と続けられること自体が、実はまれな才能です。" +
            "周囲の浮き沈みに惑わされず、自分の歩幅を守り抜いてください。" +
            "振り返ったとき、誰よりも遠くまで歩いてきたことに気づく曲線です。" +
            "安定は退屈ではなく、挑戦を支えてくれる最高の土台だと考えてください。"),
    };

    /// <summary>
    /// Uses single-character element keys with ordinal comparison; the key set currently matches
    /// BuildElementWeakTable, so an element found as strongest can also be looked up as weakest.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildElementStrongTable() => new(StringComparer.Ordinal)
    {
        ["木"] = ElementStrong("木",
            "命式で最も強い気が木の方は、上へ伸びようとする成長力と向上心が、性格の土台に据わっています。" +
            "現状に満足せず、常に次の目標を探す前向きさは、周囲を引っ張る推進力になります。" +
            "新しいことへの挑戦や、計画を立てて前進する場面で、この気は最もよく働きます。" +
            "一方で木の気が強すぎると、休むことへの罪悪感や、思い通りに進まないときのいらだちとして表れることもあります。" +
            "五行の対応では木は肝・胆、目や筋のはたらきと結びつくとされ、" +
            "根を詰めた後は目と体をゆるめる時間が養生の目安になります（医療診断ではありません）。" +
            "伸びる力を長持ちさせる鍵は、あえて立ち止まる勇気です。" +
            "育ちすぎた枝を剪定するように、手放すものを決めることで、成長の力はさらにまっすぐ伸びていきます。" +
            "強い気は、使い道を与えられて初めて長所になります。"),
        ["火"] = ElementStrong("火",
            "命式で最も強い気が火の方は、明るさと情熱、人を照らす華やかさが持ち味の中心になります。" +
            "感じたことを素直に表現する力があり、場の空気を一気に温める存在感は、この気ならではの贈り物です。" +
            "人前に立つ役割や、熱意で人を動かす場面で最もよく輝きます。" +
            "一方で火の気が強すぎると、感情の起伏の激しさや、熱しやすく冷めやすい移り気として表れることもあります。" +
            "五行の対応では火は心・小腸、血流や睡眠と結びつくとされ、" +
            "興奮した日の夜ほど意識して心身を鎮めることが養生の目安になります（医療診断ではありません）。" +
            "燃え上がる力を長く保つ鍵は、火加減の調整です。" +
            "常に全力で燃やすのではなく、とろ火でじっくり温める場面を使い分けられると、" +
            "この情熱は周囲を長く照らし続けます。" +
            "情熱の火は、灯す相手がいてこそ輝きを増します。"),
        ["土"] = ElementStrong("土",
            "命式で最も強い気が土の方は、どっしりとした安定感と包容力が、人柄の中心に据わっています。" +
            "急な変化にも動じにくく、人の話を受け止める度量は、周囲にとって安心の拠り所になります。" +
            "信用を積み重ねる仕事や、人と人の間を取り持つ役割で、この気は最もよく働きます。" +
            "一方で土の気が強すぎると、腰の重さや変化への億劫さ、こだわりの強さとして表れることもあります。" +
            "五行の対応では土は脾・胃、消化のはたらきや思い悩みと結びつくとされ、" +
            "考えすぎた日は食べ方を丁寧にすることが養生の目安になります（医療診断ではありません）。" +
            "大地の力を活かす鍵は、時々耕すことです。" +
            "定期的に新しい風を入れ、固まりかけた日常をほぐすことで、この安定感は停滞ではなく" +
            "豊かな実りの土壌になります。" +
            "受け止める力に、自分から動く一歩を添えてみてください。"),
        ["金"] = ElementStrong("金",
            "命式で最も強い気が金の方は、けじめと実行力、" +
            "物事をきちんと仕上げる完遂の力が持ち味になります。" +
            "曖昧なものを整理し、決めたことをやり切る潔さは、周囲からの信頼の源です。" +
            "締め切りのある仕事や、決断を求められる場面で、この気は最もよく働きます。" +
            "一方で金の気が強すぎると、白黒をつけたがる性急さや、自他への厳しさとして表れることもあります。" +
            "五行の対応では金は肺・大腸、呼吸器や皮膚と結びつくとされ、" +
            "張り詰めた日ほど深い呼吸と保湿を心がけることが養生の目安になります（医療診断ではありません）。" +
            "切れ味を保つ鍵は、鞘に収める時間を持つことです。" +
            "すべてを裁かず、曖昧なまま置いておく余白を許せると、この決断力はより深い信頼を集める強さに変わります。" +
            "厳しさの奥にあるやさしさが伝わると、信頼は一段と深まります。"),
        ["水"] = ElementStrong("水",
            "命式で最も強い気が水の方は、知恵と柔軟さ、流れを読む適応力が持ち味の中心になります。" +
            "状況に合わせて形を変えながらも本質を失わないしなやかさは、変化の多い時代を渡る大きな武器です。" +
            "学びや情報を扱う仕事、先を読む戦略づくりで、この気は最もよく働きます。" +
            "一方で水の気が強すぎると、考えすぎによる優柔不断や、腰を据える前に流れてしまう落ち着きのなさとして表れることもあります。" +
            "五行の対応では水は腎・膀胱、冷えと結びつくとされ、" +
            "体を冷やさず腰と足元を温めることが養生の目安になります（医療診断ではありません）。" +
            "深い知恵を活かす鍵は、流れに任せる場面と、あえてとどまる場面の使い分けです。" +
            "器を決めて注がれたとき、水の知性は最も澄んだ力を発揮します。" +
            "知恵は流してこそ濁らない、と心に留めておいてください。"),
    };

    /// <summary>
    /// Uses the same five keys in the same order as the strong table; only the factory and the body
    /// texts differ.
    /// </summary>
    private static Dictionary<string, PremiumLibraryEntry> BuildElementWeakTable() => new(StringComparer.Ordinal)
    {
        ["木"] = ElementWeak("木",
            "命式で最も弱い気が木の方は、新しい一歩を踏み出す場面で迷いが出やすい傾向を持っています。" +
            "決断や挑戦への腰の重さは欠点ではなく、木の気が控えめな構造ゆえの慎重さです。" +
            "この気を補うには、緑や青を身につける、植物や自然に触れる、" +
            "朝の光の中で軽く体を伸ばすといった暮らしの工夫が目安になります。" +
            "五行の対応では木は肝・胆、目や筋と結びつくとされるため、" +
            "目を酷使した日は早めに休める意識も養生の助けになります（医療診断ではありません）。" +
            "行動面では、大きな決断を小さな一歩に分解するのがこつです。" +
            "まず調べる、一度だけ試す、といった刻み方なら、木の気が細くても前へ進めます。" +
            "春の芽吹きの季節に新しいことを始めると、自然の勢いが背中を押してくれます。" +
            "小さく始めた一歩が、次の一歩を自然に連れてきます。"),
        ["火"] = ElementWeak("火",
            "命式で最も弱い気が火の方は、" +
            "自分を表に出すことや、人前での発信が控えめになりやすい傾向を持っています。" +
            "目立たないのは魅力がないからではなく、火の気が静かな構造だからです。" +
            "この気を補うには、赤や朱の色を差し色に使う、日の光をよく浴びる、" +
            "明るい場所へ足を運ぶといった工夫が目安になります。" +
            "五行の対応では火は心・小腸、血流や睡眠と結びつくとされるため、" +
            "体を軽く動かして巡りを促すことも養生の助けになります（医療診断ではありません）。" +
            "表現面では、大勢の前で輝こうとするより、一対一で気持ちを伝える練習から始めるのがこつです。" +
            "小さく灯した火は消えにくいものです。" +
            "楽しい、うれしいと感じた瞬間に言葉へ出す習慣が、" +
            "内に眠る熱をゆっくり呼び覚ましてくれます。" +
            "灯は小さくても、絶やさないことが何よりの力になります。"),
        ["土"] = ElementWeak("土",
            "命式で最も弱い気が土の方は、" +
            "一つの場所に根を張って続けることや、地道な反復に根気を要する傾向を持っています。" +
            "飽きっぽさに見えるものは、土の気が軽やかな構造ゆえの身軽さでもあります。" +
            "この気を補うには、黄や茶、ベージュの色を装いに取り入れる、規則正しい食事を心がける、" +
            "よく噛んで食べるといった足元の習慣が目安になります。" +
            "五行の対応では土は脾・胃、消化と結びつくとされるため、" +
            "冷たい物の取りすぎを控えることも養生の助けになります（医療診断ではありません）。" +
            "行動面では、続ける仕組みを外側に作るのがこつです。" +
            "決まった時間、決まった場所、記録するノートといった器を先に用意すれば、" +
            "根気に頼らず積み重ねができます。" +
            "土いじりや部屋の掃除など、大地に近い作業も心の重心を安定させてくれます。" +
            "続いた日数を数えることが、そのまま自信になっていきます。"),
        ["金"] = ElementWeak("金",
            "命式で最も弱い気が金の方は、" +
            "区切りをつけることや、割り切った決断に時間がかかる傾向を持っています。" +
            "捨てられない、断れないという悩みは、金の気が柔らかな構造ゆえの情の深さでもあります。" +
            "この気を補うには、白や金・銀の色を身につける、身の回りの道具を手入れする、" +
            "使わない物を一つ手放すといった習慣が目安になります。" +
            "五行の対応では金は肺・大腸、呼吸器や皮膚と結びつくとされるため、" +
            "深い呼吸と乾燥対策を心がけることも養生の助けになります（医療診断ではありません）。" +
            "決断の場面では、期限を先に切ってしまうのがこつです。" +
            "今週中に決める、と器を定めれば、迷いの時間そのものが検討の質に変わります。" +
            "月に一度の整理の日を設けると、けじめの感覚が少しずつ体に馴染んでいきます。" +
            "手放した後の軽さが、次の決断を後押ししてくれます。"),
        ["水"] = ElementWeak("水",
            "命式で最も弱い気が水の方は、" +
            "情報収集や方向転換など、流れに乗る動きが苦手になりやすい傾向を持っています。" +
            "一本気で融通が利きにくいと感じるのは、水の気が控えめな構造ゆえの芯の強さでもあります。" +
            "この気を補うには、黒や紺の色を取り入れる、水辺で過ごす、" +
            "ゆっくり湯船につかるといった潤いの習慣が目安になります。" +
            "五行の対応では水は腎・膀胱、冷えと結びつくとされるため、" +
            "体を冷やさず十分な休息をとることも養生の助けになります（医療診断ではありません）。" +
            "頭の柔らかさを育てるには、月に一冊、畑違いの本を読むのがこつです。" +
            "異なる考えに触れるたび、思考の水路が少しずつ増えていきます。" +
            "行き詰まったら、まず一杯の水を飲んで一息つく。" +
            "その小さな流れが、滞りをほどく合図になります。" +
            "柔らかさは、あとから学べる技術だと考えてみてください。"),
    };

    /// <summary>
    /// Static readonly fields are initialized in declaration order during type initialization,
    /// which finishes before any property or finder body runs, so every table is filled by the time
    /// it is read. The builders call only the entry factories and never read these fields, so their
    /// position after the builders leaves no table null.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> ShenTable = BuildShenTable();

    /// <summary>
    /// Keyed by int, so FindDestinyScale uses the clamped count directly with no string formatting.
    /// </summary>
    private static readonly Dictionary<int, PremiumLibraryEntry> ScaleTable = BuildScaleTable();

    /// <summary>
    /// Filled from BuildCurveTable with ordinal string keys, as FindLifeCurve expects.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> CurveTable = BuildCurveTable();

    /// <summary>
    /// Read by FindElementStrong and ElementStrongEntries.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> ElementStrongTable = BuildElementStrongTable();

    /// <summary>
    /// Read by FindElementWeak and ElementWeakEntries; it is the last table initialized.
    /// </summary>
    private static readonly Dictionary<string, PremiumLibraryEntry> ElementWeakTable = BuildElementWeakTable();
}
