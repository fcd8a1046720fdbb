/*
 * Defines two premium themes as shared static instances and resolves a theme id by searching them
 * before handing off to the standard resolver.
 */
using FortuneKit.Pdf;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// プレミアム版向けテーマ（墨色モダン・淡彩さくら）。
/// </summary>
public static class SanmeiPremiumDesignThemes
{
    private const bool IsPremiumBuild = true;

    public static ReportDesignTheme SumiModern { get; } = new(
        "sumi-modern",
        "墨色モダン（濃墨×白・プレミアム限定）",
        new PdfPalette(
            Navy: "#1C1C1C",
            Enji: "#4A4A4A",
            Gold: "#2E2E2E",
            Line: "#D6D6D2",
            Washi: "#F4F4F2",
            Ink: "#141414",
            SubInk: "#4A4A4A"),
        "",
        "#FFFFFF",
        RequiresPremium: true);

    public static ReportDesignTheme SakuraPastel { get; } = new(
        "sakura-pastel",
        "淡彩さくら（生成り×薄紅×灰・プレミアム限定）",
        new PdfPalette(
            Navy: "#5A4048",
            Enji: "#C9A0A3",
            Gold: "#B97A82",
            Line: "#E4DFDA",
            Washi: "#FBF4F1",
            Ink: "#3A2E2E",
            SubInk: "#7A6A68"),
        "",
        "#FBF4F1",
        RequiresPremium: true);

    /// <summary>
    /// Resolve searches this list in order and returns the first match, so an id listed here always
    /// wins.
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } =
        [SumiModern, SakuraPastel];

    public static ReportDesignTheme Resolve(string? id)
    {
        // Ordinal case-insensitive matching means "SUMI-MODERN" finds SumiModern; a null id
        // matches no entry and falls through.
        ReportDesignTheme? premium = PremiumOnly.FirstOrDefault(t =>
            string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
        if (premium is not null)
        {
            return premium;
        }

        // Reached only when no premium id matched, so any standard theme sharing a premium id is
        // never returned.
        return ReportDesignThemes.Resolve(id);
    }
}
