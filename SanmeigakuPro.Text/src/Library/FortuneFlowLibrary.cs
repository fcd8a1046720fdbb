/*
 * Serves the passages for the flow of fortune: the year's main star and sub star, the ten-year
 * theme of a main star in the luck cycles, and how to use a guardian stem. All are composed from
 * the existing texts: ReadingMaster and ShuseiCatalog for the main stars, JuseiCatalog with the
 * 身強/身中/身弱 note of JuseiPhaseLibrary for the sub stars, and ShugojinSeasonCatalog,
 * ReadingMaster.ElementBody and the 「この気を補うには」 sentence of DestinyProfileLibrary's weak
 * element text for the guardian stems. Unknown keys return null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>年運×十大主星、年運×十二大従星、十大主星×大運10年テーマ、守護神×十干の深読み。</summary>
public static class FortuneFlowLibrary
{
    private static readonly Dictionary<string, PremiumLibraryEntry> AnnualShuseiTable = ShuseiCatalog.AllStars
        .Select(star => new PremiumLibraryEntry(
            "年運×十大主星", star + "|年運", $"年運：{star}の年",
            $"{star}が巡る年は、{ReadingMaster.StarEssence(star)}が表に出やすい一年です。" +
            $"{ReadingMaster.StarAdvice(star)}。" +
            $"{ShuseiCatalog.StarGroup(star)}の気が動く年でもあり、「{ShuseiCatalog.Meaning(star)}」という面を意識すると流れに乗れます。"))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    private static readonly Dictionary<string, PremiumLibraryEntry> AnnualJuseiTable = JuseiPhaseLibrary.Stars
        .Select(s => new PremiumLibraryEntry(
            "年運×十二大従星", s.Star + "|年運", $"年運：{s.Star}のエネルギー",
            $"{s.Star}（{s.Score}点）のエネルギーが巡る年です。{JuseiPhaseLibrary.EnergyTone(s.Star)}" +
            $"{s.Star}は{JuseiCatalog.Meaning(s.Star)}。その気が一年の過ごし方を彩ります。"))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    private static readonly Dictionary<string, PremiumLibraryEntry> ShuseiDecadeTable = ShuseiCatalog.AllStars
        .Select(star => new PremiumLibraryEntry(
            "十大主星×大運10年テーマ", star + "|大運", "大運10年テーマ：" + star,
            $"{star}の大運は、{ReadingMaster.StarEssence(star)}が試される10年です。" +
            $"その核にあるのは「{ShuseiCatalog.Meaning(star)}」です。{ReadingMaster.StarAdvice(star)}。"))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    private static readonly Dictionary<string, PremiumLibraryEntry> ShugojinStemTable = Sexagenary.Stems
        .Select(stem => new PremiumLibraryEntry(
            "守護神×十干", stem + "|守護神", "守護神の活かし方：" + stem, ShugojinBody(stem)))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> AnnualShuseiEntries => AnnualShuseiTable.Values;

    public static IReadOnlyCollection<PremiumLibraryEntry> AnnualJuseiEntries => AnnualJuseiTable.Values;

    public static IReadOnlyCollection<PremiumLibraryEntry> ShuseiDecadeEntries => ShuseiDecadeTable.Values;

    public static IReadOnlyCollection<PremiumLibraryEntry> ShugojinStemEntries => ShugojinStemTable.Values;

    public static PremiumLibraryEntry? FindAnnualShusei(string star) =>
        AnnualShuseiTable.TryGetValue(star + "|年運", out var entry) ? entry : null;

    public static PremiumLibraryEntry? FindAnnualJusei(string star) =>
        AnnualJuseiTable.TryGetValue(star + "|年運", out var entry) ? entry : null;

    public static PremiumLibraryEntry? FindShuseiDecadeTheme(string star) =>
        ShuseiDecadeTable.TryGetValue(star + "|大運", out var entry) ? entry : null;

    public static PremiumLibraryEntry? FindShugojinStem(string stem) =>
        ShugojinStemTable.TryGetValue(stem + "|守護神", out var entry) ? entry : null;

    private static string ShugojinBody(string stem)
    {
        var element = Sexagenary.StemElement(stem);
        var supplement = DestinyProfileLibrary.FindElementWeak(element)!.Body
            .Split('。')
            .First(sentence => sentence.Contains("この気を補うには", StringComparison.Ordinal))
            .Replace("この気を補うには", $"{element}の気を暮らしに取り入れるには");
        return $"守護神{stem}は「{ShugojinSeasonCatalog.StemImage(stem)}」にたとえられる、{element}の{Sexagenary.StemPolarity(stem)}の干です。" +
               $"命式に足りない季節の気を整える干として、身近に取り入れるほど運の巡りが穏やかになります。{supplement}。" +
               $"五行の対応では{element}は{ReadingMaster.ElementBody(element)}と結びつくため、その養生も守護神を活かす助けになります（医療診断ではありません）。";
    }
}
