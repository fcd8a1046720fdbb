using System;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// カルテ集中鑑定台の「鑑定ノート」一覧表示用の項目（タイムスタンプ付き）。
/// </summary>
public sealed record CockpitNoteListItem(
    string EntryId,
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string DisplayText);
