/*
 * Holds a highlight card's title, value text and detail text.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record ThemeHighlightCard(string Title, string ValueText, string DetailText);
