namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>用語の対照一覧の行</summary>
public sealed record GlossaryEntry(string Label, string Value);
