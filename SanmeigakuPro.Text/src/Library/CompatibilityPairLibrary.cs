/*
 * Serves one passage per unordered pair of central stars (55 pairs of the ten main stars). The
 * key puts the two stars in ShuseiCatalog.AllStars order, so A×B and B×A find the same entry. Each
 * passage names both stars' traits (ReadingMaster.StarEssence) and the five-element relation of
 * their elements (同じ五行・相生・相剋), worded as CompatibilityAnalyzer words the day-stem
 * relation. Unknown stars return null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>中心星×中心星の相性の深読み。A×B と B×A は同じ項目を返す。</summary>
public static class CompatibilityPairLibrary
{
    private static readonly Dictionary<string, PremiumLibraryEntry> Table = ShuseiCatalog.AllStars
        .SelectMany((a, i) => ShuseiCatalog.AllStars.Skip(i).Select(b => Entry(a, b)))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    public static PremiumLibraryEntry? Find(string starA, string starB)
    {
        var (a, b) = Array.IndexOf(ShuseiCatalog.AllStars, starA) <= Array.IndexOf(ShuseiCatalog.AllStars, starB)
            ? (starA, starB)
            : (starB, starA);
        return Table.TryGetValue(a + "×" + b, out var entry) ? entry : null;
    }

    private static PremiumLibraryEntry Entry(string a, string b) => new(
        "中心星×中心星の相性", a + "×" + b, $"中心星の相性：{a}×{b}",
        (a == b
            ? $"同じ{a}どうしの組み合わせです。{ReadingMaster.StarEssence(a)}を互いに持つため、説明しなくても分かり合える反面、同じ場面で同じようにぶつかりやすくなります。"
            : $"{a}の{ReadingMaster.StarEssence(a)}と、{b}の{ReadingMaster.StarEssence(b)}が出会う組み合わせです。") +
        Relation(ShuseiCatalog.StarElement(a), ShuseiCatalog.StarElement(b)));

    private static string Relation(string elA, string elB)
    {
        var i = Array.IndexOf(Sexagenary.Elements, elA);
        var j = Array.IndexOf(Sexagenary.Elements, elB);
        if (i == j) return $"星の五行はともに{elA}で、似た気質どうしの比和の関係。楽に付き合えますが刺激は少なめなので、新しい体験を二人で取り入れると関係が育ちます。";
        if ((i + 1) % 5 == j) return $"{elA}が{elB}を生じる相生の関係で、自然に与え合い、支え合える組み合わせです。与える側が疲れないよう、感謝を言葉にすると長続きします。";
        if ((j + 1) % 5 == i) return $"{elB}が{elA}を生じる相生の関係で、自然に与え合い、支え合える組み合わせです。与える側が疲れないよう、感謝を言葉にすると長続きします。";
        var (from, to) = (i + 2) % 5 == j ? (elA, elB) : (elB, elA);
        return $"{from}が{to}を剋す相剋の関係で、緊張感はあるものの、互いを磨き合える組み合わせです。役割を分け、相手の領分を尊重すると力が噛み合います。";
    }
}
