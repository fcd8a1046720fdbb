/*
 * Turns a day stem and a target branch into one of twelve stars with a score.
 * Sexagenary.TwelveStage picks the stage name, StageMap converts that name to a star and a score,
 * and Meaning gives the text for the resulting star.
 */
namespace SanmeigakuPro.Core.Services;

/// <summary>
/// Juusei (12 life-stage star) catalog. Maps twelve-stage names to the 12 stars and their scores.
/// </summary>
public static class JuseiCatalog
{
    /// <summary>
    /// Each score from 1 to 12 appears exactly once. The Meaning texts repeat these scores, so
    /// changing a score here also needs the matching text updated.
    /// </summary>
    private static readonly Dictionary<string, (string Name, int Score)> StageMap = new(StringComparer.Ordinal)
    {
        ["長生"] = ("天貴星", 9),
        ["沐浴"] = ("天恍星", 7),
        ["冠帯"] = ("天南星", 10),
        ["建禄"] = ("天禄星", 11),
        ["帝旺"] = ("天将星", 12),
        ["衰"] = ("天堂星", 8),
        ["病"] = ("天胡星", 4),
        ["死"] = ("天極星", 2),
        ["墓"] = ("天庫星", 5),
        ["絶"] = ("天馳星", 1),
        ["胎"] = ("天報星", 3),
        ["養"] = ("天印星", 6),
    };

    public static (string Star, int Score, string Stage) Star(string dayStem, string targetBranch)
    {
        string stage = Sexagenary.TwelveStage(dayStem, targetBranch);
        // The dictionary indexer throws KeyNotFoundException if TwelveStage yields a name outside
        // these twelve ordinal keys.
        var entry = StageMap[stage];
        return (entry.Name, entry.Score, stage);
    }

    public static string Meaning(string star) => star switch
    {
        "天報星" => "胎児の星。多才で変化を好み、方向転換が早い（点数3）",
        "天印星" => "赤ん坊の星。愛され上手で素直、援助に恵まれる（点数6）",
        "天貴星" => "童子の星。気品と向上心、長子の役割を担う（点数9）",
        "天恍星" => "思春期の星。華やかさと郷愁、芸能的な魅力（点数7）",
        "天南星" => "青年の星。情熱と批判精神、開拓のエネルギー（点数10）",
        "天禄星" => "壮年の星。着実・堅実、現実を担う大黒柱（点数11）",
        "天将星" => "最強の星。頭領運、責任と負担も最大（点数12）",
        "天堂星" => "老人の星。穏やかで思慮深く、円熟の知恵（点数8）",
        "天胡星" => "病人の星。霊感と美意識、芸術的な感性（点数4）",
        "天極星" => "死者の星。無欲と霊性、受け身の従順さ（点数2）",
        "天庫星" => "入墓の星。探究心と継承、一筋に掘り下げる（点数5）",
        "天馳星" => "あの世の星。瞬発力とスピード、多忙に強い（点数1）",
        _ => star,
    };
}
