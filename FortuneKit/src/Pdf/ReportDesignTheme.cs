/*
 * The colours a PDF report is drawn in. A design theme bundles a palette with the paper colour;
 * ReportDesignThemes holds the base themes every edition offers and resolves an id to one of them,
 * falling back to the first (the standard navy and gold on washi paper) for null or unknown ids.
 */
namespace FortuneKit.Pdf;

/// <summary>
/// 鑑定書の配色。Navy は見出し・表見出し、Enji は差し色、Gold は罫線・飾り、Line は細罫、Washi はパネルと
/// 縞の地、Ink は本文、SubInk は補足文。
/// </summary>
public sealed record PdfPalette(
    string Navy,
    string Enji,
    string Gold,
    string Line,
    string Washi,
    string Ink,
    string SubInk);

/// <summary>PDFデザインテーマ。RequiresPremium のテーマはプレミアム版だけが選べる。</summary>
public sealed record ReportDesignTheme(
    string Id,
    string DisplayName,
    PdfPalette Palette,
    string Description,
    string PaperColor,
    bool RequiresPremium = false);

public static class ReportDesignThemes
{
    /// <summary>The base themes; the first is the default.</summary>
    public static IReadOnlyList<ReportDesignTheme> All { get; } =
    [
        new(
            "standard",
            "和紙×紺金（標準）",
            new PdfPalette(
                Navy: "#0C2236",
                Enji: "#8A2433",
                Gold: "#B08534",
                Line: "#D8CDB6",
                Washi: "#FBF7EE",
                Ink: "#1A1410",
                SubInk: "#5E5446"),
            "",
            "#FFFDF7"),
        new(
            "enji-classic",
            "臙脂クラシック",
            new PdfPalette(
                Navy: "#5A1A22",
                Enji: "#8A2433",
                Gold: "#A8812F",
                Line: "#E2D3C4",
                Washi: "#FAF3EC",
                Ink: "#231815",
                SubInk: "#6A5A52"),
            "",
            "#FFFCF8"),
        new(
            "monochrome",
            "モノクロ（印刷向け）",
            new PdfPalette(
                Navy: "#222222",
                Enji: "#555555",
                Gold: "#777777",
                Line: "#CCCCCC",
                Washi: "#F3F3F3",
                Ink: "#111111",
                SubInk: "#555555"),
            "",
            "#FFFFFF"),
    ];

    /// <summary>Case-insensitive; a null, empty or unknown id gives the standard theme.</summary>
    public static ReportDesignTheme Resolve(string? id)
        => All.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase)) ?? All[0];
}
