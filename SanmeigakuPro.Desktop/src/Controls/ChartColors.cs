/*
 * The brushes the chart controls draw with. The shared brushes are frozen, so controls built on
 * other threads (the SNS card renderer) may use them too. New returns a fresh, unfrozen brush,
 * because callers change its Opacity. The 五行 colours are the ones ChartSvgBuilder uses.
 */
using System.Windows.Media;

namespace SanmeigakuPro.Desktop.Controls;

public static class ChartColors
{
    public static Brush Grid { get; } = Frozen("#E2DCCF");
    public static Brush Muted { get; } = Frozen("#6B6256");
    public static Brush Accent { get; } = Frozen("#4F46E5");
    public static Brush Current { get; } = Frozen("#B08534");
    public static Brush Tenchu { get; } = Frozen("#8A2433");
    public static Brush Ink { get; } = Frozen("#1A1410");

    private static readonly Dictionary<string, Brush> Elements = new()
    {
        ["木"] = Frozen("#2E7D46"),
        ["火"] = Frozen("#C0392B"),
        ["土"] = Frozen("#B07D2B"),
        ["金"] = Frozen("#8C8C8C"),
        ["水"] = Frozen("#2E5E8C"),
    };

    /// <summary>五行名（木火土金水）の色。ほかの文字列は Muted。</summary>
    public static Brush Element(string element) =>
        element is not null && Elements.TryGetValue(element, out var brush) ? brush : Muted;

    public static SolidColorBrush New(string hex) => new((Color)ColorConverter.ConvertFromString(hex));

    private static Brush Frozen(string hex)
    {
        var brush = New(hex);
        brush.Freeze();
        return brush;
    }
}
