/*
 * Classifies a target stem against a day stem into one of ten main stars, then maps each star to a
 * group label, an element and a meaning text. Star derives two facts from the stem indices, the
 * element (index halved) and the polarity (index parity), and then tests the five element
 * relations in order. StarGroup, StarElement and Meaning are lookups keyed by the exact strings
 * Star returns, so the spellings must stay identical across all four members.
 */
namespace SanmeigakuPro.Core.Services;

/// <summary>
/// Shusei (10-star ideology) catalog.
///   The relation between the day stem's element and the target stem's element picks the pair:
///     West pair = 貫索星/石門星 (same element)
///     South pair = 鳳閣星/調舒星 (day produces target)
///     Center pair = 禄存星/司禄星 (day controls target)
///     North pair = 車騎星/牽牛星 (target controls day)
///     East pair = 龍高星/玉堂星 (target produces day)
///   Within each pair: first member = same polarity, second = opposite polarity.
/// </summary>
public static class ShuseiCatalog
{
    /// <summary>
    /// Lists the stars pair by pair in the same West, South, Center, North, East order as the
    /// summary, with the same-polarity member of each pair first.
    /// </summary>
    public static readonly string[] AllStars =
    {
        "貫索星", "石門星", "鳳閣星", "調舒星", "禄存星",
        "司禄星", "車騎星", "牽牛星", "龍高星", "玉堂星",
    };

    public static string Star(string dayStem, string targetStem)
    {
        // Example: stem indices 0 and 3 give elements 0 and 1 and different parity; (0+1)%5 equals
        // 1, so the South check returns 調舒星.
        int dayElemIndex = Sexagenary.StemIndex(dayStem) / 2;
        int targetElemIndex = Sexagenary.StemIndex(targetStem) / 2;
        bool samePolarity = Sexagenary.StemIndex(dayStem) % 2 == Sexagenary.StemIndex(targetStem) % 2;

        // West: same element = 貫索/石門
        if (dayElemIndex == targetElemIndex)
            return samePolarity ? "貫索星" : "石門星";

        // South: day produces target = 鳳閣/調舒 (伝達)
        if ((dayElemIndex + 1) % 5 == targetElemIndex)
            return samePolarity ? "鳳閣星" : "調舒星";

        // Center: day controls target = 禄存/司禄 (蓄財)
        if ((dayElemIndex + 2) % 5 == targetElemIndex)
            return samePolarity ? "禄存星" : "司禄星";

        // North: target controls day = 車騎/牽牛 (行動)
        if ((targetElemIndex + 2) % 5 == dayElemIndex)
            return samePolarity ? "車騎星" : "牽牛星";

        // East: target produces day = 龍高/玉堂 (習得)
        if ((targetElemIndex + 1) % 5 == dayElemIndex)
            return samePolarity ? "龍高星" : "玉堂星";

        // With element indices in 0..4, the five checks cover every difference mod 5, so this line
        // is reached only when an index falls outside that range.
        throw new InvalidOperationException($"Shusei calculation failed: {dayStem}->{targetStem}");
    }

    public static string StarGroup(string star) => star switch
    {
        "貫索星" or "石門星" => "自我（守備本能）",
        "鳳閣星" or "調舒星" => "伝達（表現本能）",
        "禄存星" or "司禄星" => "蓄財（魅力・現実本能）",
        "車騎星" or "牽牛星" => "行動（攻撃本能）",
        "龍高星" or "玉堂星" => "習得（学習本能）",
        _ => star,
    };

    /// <summary>
    /// Unlike StarGroup and Meaning, which return an unknown star unchanged, this method throws for
    /// any input outside the ten stars.
    /// </summary>
    public static string StarElement(string star) => star switch
    {
        "貫索星" or "石門星" => "木",
        "鳳閣星" or "調舒星" => "火",
        "禄存星" or "司禄星" => "土",
        "車騎星" or "牽牛星" => "金",
        "玉堂星" or "龍高星" => "水",
        _ => throw new ArgumentOutOfRangeException(nameof(star), star, "Unknown shusei star for element mapping."),
    };

    public static string Meaning(string star) => star switch
    {
        "貫索星" => "独立独歩・頑固一徹の守備本能。自分の城を守り抜く粘り強さ",
        "石門星" => "和合と結束の守備本能。仲間づくり・組織づくりの政治力",
        "鳳閣星" => "自然体の伝達本能。観察眼と遊び心、衣食住を楽しむ感性",
        "調舒星" => "繊細な感受性と完璧主義の伝達本能。芸術性と反発心が同居",
        "禄存星" => "愛情と奉仕の魅力本能。人に尽くして引き寄せる求心力と金銭縁",
        "司禄星" => "堅実な蓄積本能。コツコツ積み上げる家庭性と信用",
        "車騎星" => "前進あるのみの攻撃本能。行動力・闘争心・単純明快",
        "牽牛星" => "名誉と責任の攻撃本能。自制心とプライド、組織での出世",
        "龍高星" => "冒険と改革の習得本能。海外・放浪・創造的な学び",
        "玉堂星" => "伝統と理論の習得本能。学問・母性・古典を重んじる知性",
        _ => star,
    };
}
