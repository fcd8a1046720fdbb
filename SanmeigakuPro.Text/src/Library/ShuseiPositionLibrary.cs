/*
 * Serves one passage per main star and body position (10 stars × 5 positions). Each passage is put
 * together from texts the project already holds: the position meaning and star phrases of
 * ReadingMaster and the group and meaning of ShuseiCatalog. The table is built once on first use
 * and never changed; a lookup with an unknown star or position returns null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>十大主星×人体星図（星と位置の組み合わせ）の深読み。</summary>
public static class ShuseiPositionLibrary
{
    private static readonly string[] Positions = ["頭", "胸", "腹", "右手", "左手"];

    private static readonly Dictionary<string, PremiumLibraryEntry> Table = ShuseiCatalog.AllStars
        .SelectMany(star => Positions.Select(position => Entry(star, position)))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    public static PremiumLibraryEntry? Find(string star, string position) =>
        Table.TryGetValue(star + "|" + position, out var entry) ? entry : null;

    private static PremiumLibraryEntry Entry(string star, string position) => new(
        "十大主星×人体星図", star + "|" + position, $"{position}の{star}",
        $"{position}は{ReadingMaster.PositionMeaning(position)}を表す場所です。" +
        $"ここに{star}を持つ方は、この場面で{ReadingMaster.StarEssence(star)}が表に出ます。" +
        $"{star}は{ShuseiCatalog.StarGroup(star)}の星で、その本質は「{ShuseiCatalog.Meaning(star)}」です。" +
        $"{ReadingMaster.StarAdvice(star)}。");
}
