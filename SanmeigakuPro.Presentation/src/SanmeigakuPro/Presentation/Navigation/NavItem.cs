namespace SanmeigakuPro.Presentation.Navigation;

/// <summary>サイドナビの 1 項目（UI スキン非依存のプレゼンテーション型）。</summary>
public sealed record NavItem(AppScreen Screen, string Label, string Glyph = "");
