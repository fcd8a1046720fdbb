/*
 * Serves one passage per void group (子丑…戌亥) and domain. The passages are cut from the texts
 * TenchusatsuCatalog and ReadingMaster already hold: the group's DeepGuide is split at its
 * 「この天中殺が巡る時期は」 sentence into the character part and the timing part, the Summary and
 * ReadingMaster.TenchusatsuAdvice make up the relationships part, and the timing part adds the two
 * void year branches and the shared CopingGuidance. Unknown groups or domains return null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>天中殺×分野別（宿命の傾向・人間関係・巡る時期の過ごし方）の深読み。</summary>
public static class TenchusatsuDomainLibrary
{
    public static IEnumerable<string> Domains { get; } = ["宿命の傾向", "人間関係", "巡る時期の過ごし方"];

    private static readonly string[] Groups = ["子丑", "寅卯", "辰巳", "午未", "申酉", "戌亥"];

    private static readonly Dictionary<string, PremiumLibraryEntry> Table = Groups
        .SelectMany(branches => Domains.Select(domain => new PremiumLibraryEntry(
            "天中殺×分野別", branches + "|" + domain, $"{TenchusatsuCatalog.GroupName(branches)}×{domain}", Body(branches, domain))))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    public static PremiumLibraryEntry? Find(string branches, string domain) =>
        Table.TryGetValue(branches + "|" + domain, out var entry) ? entry : null;

    private static string Body(string branches, string domain)
    {
        var guide = TenchusatsuCatalog.DeepGuide(branches);
        var cut = guide.IndexOf("この天中殺が巡る時期は", StringComparison.Ordinal);
        var group = TenchusatsuCatalog.GroupName(branches);
        return domain switch
        {
            "宿命の傾向" => guide[..cut],
            "人間関係" => $"{TenchusatsuCatalog.Summary(branches)}。{ReadingMaster.TenchusatsuAdvice(group)}。",
            _ => $"年運では{branches[0]}年・{branches[1]}年（12年のうち2年）が{group}の年にあたります。{guide[cut..]}{TenchusatsuCatalog.CopingGuidance}",
        };
    }
}
