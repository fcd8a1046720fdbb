namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>流年の運勢カレンダー 1 行</summary>
public sealed record KounRow(
    string Year,
    string Age,
    string Kanji,
    string Jusei,
    string Relations,
    string Headline,
    bool IsTenchusatsu,
    bool IsCurrent);
