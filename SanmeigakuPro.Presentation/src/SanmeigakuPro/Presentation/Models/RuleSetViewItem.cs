namespace SanmeigakuPro.Presentation.Models;

/// <summary>ルールセット一覧の 1 行。</summary>
public sealed record RuleSetViewItem(
    string RuleSetId,
    string DisplayName,
    string Description,
    bool Editable);
