namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>講座台本の見出し・本文・要点。</summary>
public sealed record ScriptSection(
    string Heading,
    string Body,
    string KeyPoint);

/// <summary>講座時間配分に基づく章。</summary>
public sealed record ScriptChapter(
    ScriptChapterKind Kind,
    string Label,
    int MinutesBudget,
    IReadOnlyList<ScriptSection> Sections);
