/*
 * Serves one passage per main star and life domain (10 stars × 6 domains). The passages reuse the
 * theme advice of ReadingMaster.StarForTheme and the star texts of ReadingMaster and ShuseiCatalog;
 * the health domain adds the body area of the star's element. Domains lists the domain names in
 * the order callers loop over them; a lookup with an unknown star or domain returns null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>十大主星×分野別（恋愛・仕事・健康・金運・対人・学び）の深読み。</summary>
public static class ShuseiDomainLibrary
{
    public static IEnumerable<string> Domains { get; } = ["恋愛・結婚", "仕事・適職", "健康・体調管理", "金運", "対人関係", "学び・成長"];

    private static readonly Dictionary<string, PremiumLibraryEntry> Table = ShuseiCatalog.AllStars
        .SelectMany(star => Domains.Select(domain => new PremiumLibraryEntry(
            "十大主星×分野別", star + "|" + domain, $"{star}の{domain}", Body(star, domain))))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    public static PremiumLibraryEntry? Find(string star, string domain) =>
        Table.TryGetValue(star + "|" + domain, out var entry) ? entry : null;

    private static string Body(string star, string domain) => domain switch
    {
        "恋愛・結婚" => $"{star}を持つ方の恋愛・結婚は、{ReadingMaster.StarForTheme(star, "恋愛")}。パートナーとの関係でも、{ReadingMaster.StarEssence(star)}が持ち味になります。",
        "仕事・適職" => $"{ReadingMaster.StarForTheme(star, "仕事")}。「{ShuseiCatalog.Meaning(star)}」という持ち味が、働き方の土台になります。",
        "健康・体調管理" => $"{star}は{ShuseiCatalog.StarElement(star)}の気の星で、五行の対応では{ReadingMaster.ElementBody(ShuseiCatalog.StarElement(star))}に疲れが出やすいとされます（体質の目安であり医療診断ではありません）。{ReadingMaster.StarForTheme(star, "健康")}。",
        "金運" => $"{ReadingMaster.StarForTheme(star, "金運")}。{star}の{ReadingMaster.StarEssence(star)}が、お金との付き合い方にも表れます。",
        "対人関係" => $"人との関わりでは、{ReadingMaster.StarEssence(star)}が表に出ます。{ShuseiCatalog.StarGroup(star)}の星として、「{ShuseiCatalog.Meaning(star)}」という面が、相手によって長所にも摩擦の種にもなります。",
        _ => $"{star}は{ShuseiCatalog.StarGroup(star)}の星です。{ReadingMaster.StarAdvice(star)}。",
    };
}
