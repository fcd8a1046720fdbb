namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>プレゼンテーション終端の表示テーマ1項目。</summary>
public sealed record PresentationThemeOption(PresentationTheme Theme, string Label);
