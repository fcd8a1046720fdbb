/*
 * Maps fortune-reading terms (stars, chart positions, life periods, elements, themes and groups)
 * to fixed Japanese phrases through exact-string switches. Every lookup is stateless and
 * independent. An unknown key never throws; it gets a generic phrase or the key itself.
 * StarForTheme reuses StarEssence for unlisted themes. JuseiInPeriod completes JuseiTone's verb
 * stems with a fixed suffix.
 */
namespace SanmeigakuPro.Text;

/// <summary>癖のある専門語をやさしい日本語に直すマスター辞書。</summary>
public static class ReadingMaster
{
    /// <summary>
    /// Gives the core trait phrase for one of the ten main stars. Keys must match exactly. Anything
    /// else gets a generic noun, which callers such as StarForTheme then build a sentence around.
    /// </summary>
    public static string StarEssence(string star) => star switch
    {
        "貫索星" => "一度決めたことを曲げない芯の強さと、自分の城を守り抜く独立心",
        "石門星" => "人の輪をつくる和合の力と、仲間とともに大きな目的へ向かう結束力",
        "鳳閣星" => "ものごとを自然体で楽しむ感性と、偏りのない観察眼",
        "調舒星" => "細やかな感受性と、本物だけを求める完璧主義の美意識",
        "禄存星" => "人に尽くすことで愛情とお金を引き寄せる、大きな求心力",
        "司禄星" => "毎日の積み重ねを大切にする堅実さと、家庭やお金を守る信用力",
        "車騎星" => "考えるより先に動く行動力と、損得抜きの一本気な闘争心",
        "牽牛星" => "名誉と責任を重んじる自制心と、組織の中で信頼を積み上げる品格",
        "龍高星" => "枠の外へ出て学ぶ冒険心と、既存の形を作り替える改革の知恵",
        "玉堂星" => "古典や理論から学ぶ知性と、身内を慈しむ母性的な情",
        _ => "持ち味"
    };

    /// <summary>
    /// Gives a full advice sentence for each main star. Unknown stars get one generic sentence, so
    /// the result is never empty.
    /// </summary>
    public static string StarAdvice(string star) => star switch
    {
        "貫索星" => "自分の領域を持てる環境（独立・専門・マイペースで進められる場）でこそ伸びます。頑固さが出ると孤立しやすいので、要所で人の意見を取り入れると器が広がります",
        "石門星" => "人を束ねる・つなぐ役回りで力を発揮します。八方美人になりすぎると芯がぼやけるため、誰と組むかの軸は持っておくと安定します",
        "鳳閣星" => "好きなこと・楽しいことを仕事や暮らしの中心に置くほど運が回ります。のんびりが過ぎると機を逃すので、締切や区切りは外から用意すると良いでしょう",
        "調舒星" => "感性・表現・専門性を磨く道で輝きます。完璧主義と繊細さで自分を追い込みやすいので、八割で出す勇気と理解者の存在が支えになります",
        "禄存星" => "人に与え、喜ばれることがそのまま運と縁になります。尽くしすぎて消耗しないよう、受け取る・断る練習も大切です",
        "司禄星" => "コツコツ積み上げる場（管理・家庭・蓄財）で信用を得ます。変化に弱い面があるので、小さな新しさを定期的に取り入れると硬直を防げます",
        "車騎星" => "体を張って動く現場・第一線で力が出ます。勢い任せで衝突しやすいので、ひと呼吸おく習慣が味方になります",
        "牽牛星" => "責任ある立場・組織の中で評価されます。プライドと世間体に縛られすぎないこと、弱音を言える相手を持つことが長続きの鍵です",
        "龍高星" => "未知・海外・改革・創造の分野で本領を発揮します。地に足がつかないと空回りするので、学びを形に落とす出口を決めると実ります",
        "玉堂星" => "学問・伝統・教える仕事で深みが出ます。理屈が勝ちすぎると動けなくなるので、知識を実地で試す機会を持つと活きます",
        _ => "持ち味が活きる場を選ぶことが第一です"
    };

    /// <summary>
    /// Picks one of five life-shape texts by comparing the three period energies, with the same
    /// tests as MeishikiStructureAnalysis.BuildDestinyScale so both lines of a report agree:
    /// (3,5,5) reaches the middle-peak text, (5,3,5) the two-peak text and (4,4,4) the balanced one.
    /// </summary>
    public static string EnergyShape(int early, int middle, int late)
    {
        // The late peak wins only if it is strictly above both other values. A late value tied
        // with either one falls through.
        if (late > early && late > middle)
            return "晩年に向かってエネルギーが上がる大器晩成の型です。若い頃の苦労や遠回りは、後半に必ず実を結ぶ土台になります。焦らず積み上げてください";
        // The same strict rule applies to early. An early value tied with late (both above middle)
        // reaches the two-peak text at the end.
        if (early > middle && early > late)
            return "若い頃にエネルギーが高い早咲きの型です。初年期の勢いを活かして種をまき、中年以降は質と継続で守りに入ると安定します";
        // Middle wins every tie it shares above one of the others. Early and late tied above
        // middle give the two-peak text; all three equal give the balanced text.
        return middle >= early && middle >= late && middle > Math.Min(early, late)
            ? "働き盛りの中年期にエネルギーが集まる充実型です。30〜50代の働き盛りに勝負所を置くと、力を出し切れます"
            : middle < Math.Max(early, late)
            ? "初年期と晩年期にエネルギーの山がある両翼型です。中年期は内に力をためる充電の時期と捉えると、晩年の山が高くなります"
            : "三期のエネルギーが比較的均等で、生涯を通じて安定して力を出せる型です。波が穏やかな分、長距離走の強みがあります";
    }

    /// <summary>
    /// An unknown position is returned unchanged rather than replaced by a generic phrase.
    /// </summary>
    public static string PositionMeaning(string position) => position switch
    {
        "頭" => "親・目上・上司との関わり、社会的な立場や名誉",
        "胸" => "性格の中心・その人の本質（中心星＝元命）",
        "右手" => "配偶者・パートナーへ向ける顔、仕事で外に出す力",
        "左手" => "友人・兄弟・仲間など横のつながりへ向ける顔",
        "腹" => "子供・部下・目下との関わり、家庭で出す内面",
        _ => position
    };

    /// <summary>十二大従星（テキスト温度は星の性質に合わせて丸く書く）。</summary>
    public static string JuseiInPeriod(string period, string star)
    {
        var tone = JuseiTone(star);
        // Every period other than 初年期 or 中年期 gets the late-life phrasing, even a misspelled one.
        // Each result ends in a comma, so callers must append the rest of the sentence.
        return period switch
        {
            "初年期" => $"若い頃は{tone}した時期になりやすく、",
            "中年期" => $"働き盛りは{tone}した時期になりやすく、",
            _ => $"晩年は{tone}した時期になりやすく、"
        };
    }

    /// <summary>
    /// Returns verb stems, not whole phrases. JuseiInPeriod appends "した", so for example "過ご"
    /// becomes "過ごした". Any new entry must read correctly with that suffix.
    /// </summary>
    private static string JuseiTone(string star) => star switch
    {
        "天報星" => "方向を模索しながら多くの可能性を試",
        "天印星" => "周囲の引き立てに恵まれて自然体で過ご",
        "天貴星" => "品よく学びながら役割を背負って成長",
        "天恍星" => "夢や憧れに引かれて居場所を探",
        "天南星" => "勢いよく前へ出て批判も恐れず挑戦",
        "天禄星" => "地に足をつけて着実に努力",
        "天将星" => "重い責任を引き受けて中心で活躍",
        "天堂星" => "一歩引いた落ち着きで物事を見渡",
        "天胡星" => "感性を研ぎ澄ませて美や直感を大切に",
        "天極星" => "流れに身をゆだねて静かに充電",
        "天庫星" => "ひとつの道を深く探究",
        "天馳星" => "目まぐるしく動き回って多忙に過ご",
        _ => "過ご"
    };

    /// <summary>
    /// An unknown element is returned as is, so the output always contains at least the input text.
    /// </summary>
    public static string ElementBody(string element) => element switch
    {
        "木" => "肝・筋（いらだち・目の疲れ）",
        "火" => "心・血流（のぼせ・不眠）",
        "土" => "脾胃・消化（食べ過ぎ・思い悩み）",
        "金" => "肺・呼吸器（乾燥・悲観）",
        "水" => "腎・冷え（むくみ・恐れ）",
        _ => element
    };

    /// <summary>テーマ別のアドバイス（主役星に応じて切り替え）</summary>
    public static string StarForTheme(string star, string theme)
    {
        // Themes are matched first and stars second, and some themes share a branch (恋愛/結婚,
        // 仕事/転職). The 健康 branch ignores the star entirely. Unknown themes build their text from
        // StarEssence.
        return theme switch
        {
            "恋愛" or "結婚" => star switch
            {
                "貫索星" => "好きになったら一途ですが、自分のペースを崩されることを嫌います。束縛しない相手と長続きします",
                "石門星" => "友達の輪から自然に恋へ発展するタイプ。二人きりより、仲間ぐるみの付き合いが安定します",
                "鳳閣星" => "一緒にいて楽しい・おいしいを共有できる相手と縁が深まります。重い駆け引きは不向きです",
                "調舒星" => "心の機微を分かってくれる相手にだけ心を開きます。理解者に出会えると深く尽くします",
                "禄存星" => "尽くして喜ばれることが愛情表現。与えすぎて疲れないよう、受け取る練習も大切です",
                "司禄星" => "結婚を見据えた堅実な交際を好みます。家計や生活設計を一緒に考えられる相手が理想です",
                "車騎星" => "好意はストレートに行動で示します。回りくどい駆け引きより、素直さが武器になります",
                "牽牛星" => "世間体や釣り合いを大切にします。互いの立場を尊重し合える相手と安定します",
                "龍高星" => "価値観の違う相手や遠い土地の縁に引かれます。型にはまらない関係こそ長続きします",
                "玉堂星" => "知的な会話ができる相手に惹かれます。家族ぐるみの温かい関係を育てるのが得意です",
                _ => "ご縁は焦らず、持ち味が活きる関係を選ぶことが大切です"
            },
            "仕事" or "転職" => star switch
            {
                "貫索星" => "独立自営・職人・専門職など、自分の裁量で進められる仕事で粘り強さが活きます",
                "石門星" => "チームづくり・組織運営・営業など、人を束ねる場面で力を発揮します",
                "鳳閣星" => "飲食・観光・企画・発信など、楽しさを伝える仕事に適性があります",
                "調舒星" => "芸術・デザイン・文筆・職人技など、感性と完成度で勝負する仕事が向きます",
                "禄存星" => "接客・営業・金融・サービスなど、人に喜ばれてお金が動く仕事と好相性です",
                "司禄星" => "経理・事務・不動産・管理など、コツコツ信用を積む仕事で重宝されます",
                "車騎星" => "現場第一線・スポーツ・営業開拓など、体を張って動く仕事で輝きます",
                "牽牛星" => "公務・大組織・管理職など、責任と肩書を担う立場で実力が出ます",
                "龍高星" => "企画開発・海外・研究・ITなど、新しい分野を切り開く仕事が天職になり得ます",
                "玉堂星" => "教育・研究・出版・伝統文化など、知を伝える仕事で評価されます",
                _ => "持ち味が活きる持ち場を選ぶことが第一です"
            },
            "金運" => star switch
            {
                "禄存星" => "人への奉仕がそのまま金運になる星。喜ばれた分だけお金が巡ります。ただし見栄の出費に注意",
                "司禄星" => "貯める力は十大主星随一。積立・固定費の見直しなど、仕組み化が得意です",
                "車騎星" or "牽牛星" => "働いた分だけ入る実直な金運。投機より本業の評価を上げるのが近道です",
                "鳳閣星" or "調舒星" => "才能や表現が収入に変わる星。作品・技術・発信の質を上げることが金運強化になります",
                "龍高星" or "玉堂星" => "知識と情報が財産になる星。学びへの投資が後から大きく返ってきます",
                _ => "自分の城を持つこと（独立・専門性）が収入の柱を太くします"
            },
            "健康" => "五行の偏りからくる疲れに注意し、睡眠と季節の養生を整えることが第一です",
            _ => StarEssence(star) + "が人生全体の推進力になります"
        };
    }

    /// <summary>
    /// Groups are matched by their full name, including the 天中殺 suffix. Any other string gets the
    /// generic advice.
    /// </summary>
    public static string TenchusatsuAdvice(string group) => group switch
    {
        "子丑天中殺" => "父や上司など目上の後ろ盾に頼りにくい分、自力で足場を築くほど運が開きます。後輩・部下・子供との縁を大切にしてください",
        "寅卯天中殺" => "母・兄弟・友人など横のつながりに頼りにくい分、自分の道を自分で切り拓く独立心が開運の条件です。配偶者・家庭との縁を大切にしてください",
        "辰巳天中殺" => "現実と精神のバランスがテーマです。心の内を分かち合う時間が不足しやすいので、気持ちは言葉にして伝えてください",
        "午未天中殺" => "子供・部下など目下との距離の取り方がテーマです。目上の引き立てを活かしつつ、後進には任せて見守る姿勢が実を結びます",
        "申酉天中殺" => "配偶者・家庭との縁に工夫が要る分、友人・兄弟・仲間との横のつながりが運を支えます。家庭では心の通い合いを意識してください",
        "戌亥天中殺" => "目に見えない世界（学問・信仰・芸術）に親しむほど器が大きくなる宿命です",
        _ => "欠けを無理に埋めず、欠けたままで活かす発想が開運の鍵です"
    };
}
