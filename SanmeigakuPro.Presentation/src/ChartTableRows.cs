namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 命式表の行。4 柱（年柱・月柱・日柱・時柱）を共通フィールドで表す。
/// </summary>
public sealed record PillarRow(
    string Position,
    string Stem,
    string Branch,
    string SelectedHidden,
    string HiddenAll,
    string TenchusatsuMark,
    int PillarIndex);

/// <summary>
/// 五行バランス一覧の行。
/// </summary>
public sealed record ElementRow(string Element, double Score, double BarWidth);

/// <summary>
/// 異常干支の行。Note は補足。
/// </summary>
public sealed record IsouRow(string Kind, string Members, string Note);

/// <summary>
/// 大運表の行。
/// </summary>
public sealed record LuckRow(
    string Period,
    string Kanji,
    string Shusei,
    string Jusei,
    string Energy,
    string Note,
    bool IsCurrent);

/// <summary>
/// 年運表の行。
/// </summary>
public sealed record AnnualRow(
    string Year,
    string Age,
    string Kanji,
    string Shusei,
    string Jusei,
    string Note,
    bool IsCurrent);

/// <summary>
/// 月運表の行。
/// </summary>
public sealed record MonthlyRow(
    string Term,
    string Kanji,
    string Shusei,
    string Jusei,
    string Note);
