namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>六親ごとの位置と星を表示する行</summary>
public sealed record RokushinViewRow(string Relative, string Position, string Star, string Reading);

/// <summary>異常干支を位置と意味とともに表示する行</summary>
public sealed record AbnormalRow(string Position, string Kanji, string Meaning);

/// <summary>グループごとの件数を横棒で示す行</summary>
public sealed record HonnouViewRow(string Group, string Count, double BarWidth);
