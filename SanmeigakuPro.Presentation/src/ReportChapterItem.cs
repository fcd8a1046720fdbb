/*
 * Holds one report chapter's key, display name, description and fixed flag, which never change
 * after construction, plus an enabled flag that raises change notifications when toggled.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>章ひとつ分の見出し＋有効/無効＋説明。</summary>
public sealed partial class ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false) : ObservableObject
{
    public string Key { get; } = key;
    public string DisplayName { get; } = displayName;
    public string Description { get; } = description;
    public bool IsFixed { get; } = isFixed;

    [ObservableProperty] private bool _isEnabled = isEnabled;
}
