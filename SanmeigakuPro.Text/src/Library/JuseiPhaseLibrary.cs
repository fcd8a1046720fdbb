/*
 * Serves passages for the twelve sub stars: one per star and life period (12 × 3) and one
 * ten-year theme per star. The stars and their points come from JuseiCatalog itself (one day stem
 * met with all twelve branches yields every star once), listed in twelve-stage order. Each passage
 * joins ReadingMaster.JuseiInPeriod, JuseiCatalog.Meaning and a short note on the star's
 * 身強/身中/身弱 class. Unknown keys return null.
 */
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Text.Library;

/// <summary>十二大従星×人生三期、十二大従星×大運10年テーマの深読み。</summary>
public static class JuseiPhaseLibrary
{
    /// <summary>十二大従星と点数（十二運の順）。FortuneFlowLibrary も使う。</summary>
    internal static readonly (string Star, int Score)[] Stars = Sexagenary.TwelveStages
        .Select(stage => Sexagenary.Branches.Select(b => JuseiCatalog.Star("甲", b)).First(s => s.Stage == stage))
        .Select(s => (s.Star, s.Score))
        .ToArray();

    private static readonly string[] Periods = ["初年期", "中年期", "晩年期"];

    private static readonly Dictionary<string, PremiumLibraryEntry> PhaseTable = Stars
        .SelectMany(s => Periods.Select(period => new PremiumLibraryEntry(
            "十二大従星×人生三期", s.Star + "|" + period, $"{period}の{s.Star}",
            $"{period}に{s.Star}を持つ方は、{ReadingMaster.JuseiInPeriod(period, s.Star)}そのエネルギー（{s.Score}点）がこの時期の土台になります。" +
            $"{s.Star}は{JuseiCatalog.Meaning(s.Star)}。{EnergyTone(s.Star)}")))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    private static readonly Dictionary<string, PremiumLibraryEntry> DecadeTable = Stars
        .Select(s => new PremiumLibraryEntry(
            "十二大従星×10年テーマ", s.Star + "|10年", "大運10年テーマ：" + s.Star,
            $"{s.Star}が巡る大運の10年です。{s.Star}は{JuseiCatalog.Meaning(s.Star)}。その性質が10年を通じて前面に出ます。{EnergyTone(s.Star)}"))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> PhaseEntries => PhaseTable.Values;

    public static IReadOnlyCollection<PremiumLibraryEntry> DecadeEntries => DecadeTable.Values;

    public static PremiumLibraryEntry? FindPhase(string star, string period) =>
        PhaseTable.TryGetValue(star + "|" + period, out var entry) ? entry : null;

    public static PremiumLibraryEntry? FindDecadeTheme(string star) =>
        DecadeTable.TryGetValue(star + "|10年", out var entry) ? entry : null;

    /// <summary>身強・身中・身弱の星の別（MeishikiStructureAnalysis の分類）に応じた一文。</summary>
    internal static string EnergyTone(string star) => MeishikiStructureAnalysis.JuseiStrengthClass(star) switch
    {
        MeishikiStructureAnalysis.StrongClass => "身強の星で、責任や大きな役割を引き受けて力を外へ出すほど安定します。",
        MeishikiStructureAnalysis.MiddleClass => "身中の星で、出力と休息の釣り合いを保つほど力が長続きします。",
        _ => "身弱の星で、エネルギーが控えめな分だけ感性が鋭く、休息と省エネの工夫が力を支えます。",
    };
}
