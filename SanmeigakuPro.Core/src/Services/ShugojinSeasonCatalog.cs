/*
 * Static Japanese text lookups that explain the seasonal guardian. A month branch maps to one of
 * four seasons, a stem to a nature image, a season to a climate line, and an element–season pair
 * to a reasoning paragraph. The season strings that SeasonOf returns are the keys that
 * SeasonClimate and Reasoning match. The element keys are the values in Sexagenary.Elements.
 */
namespace SanmeigakuPro.Core.Services;

public static class ShugojinSeasonCatalog
{
    /// <summary>
    /// 寅卯辰 are spring, 巳午未 summer and 申酉戌 autumn; every other input, including 亥子丑 and unknown
    /// text, falls to winter.
    /// </summary>
    public static string SeasonOf(string monthBranch) => monthBranch switch
    {
        "卯" or "寅" or "辰" => "春",
        "午" or "巳" or "未" => "夏",
        "戌" or "申" or "酉" => "秋",
        _ => "冬",
    };

    /// <summary>
    /// An unrecognized stem is returned unchanged, so it still prints.
    /// </summary>
    public static string StemImage(string stem) => stem switch
    {
        "甲" => "大樹",
        "乙" => "草花・つる草",
        "丙" => "太陽",
        "丁" => "灯火・ろうそく",
        "戊" => "山や大地",
        "己" => "田園の土",
        "庚" => "鉄・刃物",
        "辛" => "宝石・装飾品",
        "壬" => "大河・海",
        "癸" => "雨露・清水",
        _ => stem,
    };

    /// <summary>
    /// Anything other than 春, 夏 or 秋 gets the winter line, matching SeasonOf's catch-all.
    /// </summary>
    public static string SeasonClimate(string season) => season switch
    {
        "春" => "寒さの名残がありつつ、木の気が伸びていく季節",
        "夏" => "火の気が最も強まり、暑さと乾きが進む季節",
        "秋" => "空気が澄み、乾いていく季節",
        _ => "寒気が最も強まる季節",
    };

    /// <summary>
    /// Matches on both values together; a pair outside the twenty listed, such as an unknown
    /// element or season, gets the generic closing text.
    /// </summary>
    public static string Reasoning(string element, string season) => (element, season) switch
    {
        ("木","春") => "春は木の気が最も伸びる季節ですが、大気にはまだ寒さが残ります。古典的には、太陽の火で枝葉を照らして働かせ、雨露の水で根を潤すことが調候の要と説明されます。",
        ("木","夏") => "夏は枝葉に栄養が集まる一方、根は乾きやすくなります。古典的には、水で根に栄養と潤いを与えることが調候の要と説明されます（夏生まれの木は水で潤す、という考え方です）。",
        ("木","秋") => "秋は金の気が旺じて木を刈り取るように剋しやすい季節です。古典的には、水で金の勢いを木へ流し込む、あるいは火で金の勢いを制することが調候の要と説明されます。",
        ("木","冬") => "冬は寒気が強く、木は凍えて生長が止まりやすくなります。古典的には、太陽の火で根元を暖め、水の勢いはほどよく留めることが調候の要と説明されます。",
        ("火","春") => "春は木の気に助けられて火が生まれますが、大気にはまだ湿った寒さが残ります。古典的には、木で火種を補いながら、水で光に陰影をつけることが調候の要と説明されます。",
        ("火","夏") => "夏は火の気が最も強まり、暑さが行き過ぎやすい季節です。古典的には、水でその勢いを制し、金で財となる気を保つことが調候の要と説明されます。",
        ("火","秋") => "秋は金の気に気を奪われて火の勢いが弱まりやすい季節です。古典的には、木で薪をくべるように火勢を補うことが調候の要と説明されます。",
        ("火","冬") => "冬は寒気が強く、火は消えやすくなります。古典的には、木で薪をくべて、暖かさを絶やさず保つことが調候の要と説明されます。",
        ("土","春") => "春は木の気に押されやすく、大気にはまだ湿った寒さが残ります。古典的には、太陽の火で土を暖め、木の気をほどよく通すことが調候の要と説明されます。",
        ("土","夏") => "夏は火の気が強く、土が乾いて焦げやすくなります。古典的には、水で土を潤し、乾きすぎを防ぐことが調候の要と説明されます。",
        ("土","秋") => "秋は金の気に気を奪われて土が冷えやすくなります。古典的には、太陽の火で土を暖め、木で気の巡りを整えることが調候の要と説明されます。",
        ("土","冬") => "冬は寒気が強く、土は凍りやすくなります。古典的には、太陽の火で凍った土を解かすことが調候の要と説明されます。",
        ("金","春") => "春はまだ金の気が弱く、寒さも残っています。古典的には、火で鍛えて金を役立つ形に仕上げることが調候の要と説明されます。",
        ("金","夏") => "夏は火の気が強く、金が溶けたり傷んだりしやすい季節です。古典的には、水で金を冷やし、潤いを保って守ることが調候の要と説明されます。",
        ("金","秋") => "秋は金の気が最も旺じる季節です。古典的には、火で鍛えて刃を研ぎ、水で洗って光沢を出すことが調候の要と説明されます。",
        ("金","冬") => "冬は寒気が強く、金は冷え切ってもろくなりやすくなります。古典的には、火で暖めて金の気を和らげることが調候の要と説明されます。",
        ("水","春") => "春は木の気に気を吸われて水の勢いが弱まりやすい季節です。古典的には、金で水源を生み、水の勢いを補うことが調候の要と説明されます。",
        ("水","夏") => "夏は暑さで水が乾き、蒸発しやすい季節です。古典的には、金で水源を養い、涸れないように支えることが調候の要と説明されます。",
        ("水","秋") => "秋は金の気に生じられて水の勢いが強まりすぎやすい季節です。古典的には、土で堤防を築き、水の流れをほどよく制することが調候の要と説明されます。",
        ("水","冬") => "冬は寒気が強く、水は凍りやすく勢いが強まりすぎる季節です。古典的には、火で暖めて凍りを解き、土で堤防を築いて氾濫を防ぐことが調候の要と説明されます。",
        _ => "古典的には、季節の寒暖燥湿と日干の五行が調和するように、気候を整える干を守護神とすると説明されます。",
    };
}
