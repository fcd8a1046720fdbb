using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 全テーマ × 年 ライフテーママップのセル (水平レーン可視化)。
/// </summary>
/// <param name="Theme">テーマ種別。</param>
/// <param name="ThemeLabel">日本語ラベル (恋愛/警戒/転職/結婚/子運/病気/金運 …)。</param>
/// <param name="Year">暦年。</param>
/// <param name="Age">享年ベース年齢。</param>
/// <param name="Level">0 (平常)、1/2 (上昇)、3 (調整)。</param>
/// <param name="Symbol">○/◎ (上昇)、△ (調整)、・ (平常)。</param>
/// <param name="ReasonText">月次二層 dataTitle 列結合 (数値なし・断定〜かもね)。</param>
public sealed record ThemeLifeMapCell(
    ThemeKind Theme,
    string ThemeLabel,
    int Year,
    int Age,
    int Level,
    string Symbol,
    string ReasonText);

/// <summary>
/// 全テーマ × 年 ライフテーママップの行。
/// </summary>
public sealed record ThemeLifeMapRow(
    ThemeKind Theme,
    string ThemeLabel,
    IReadOnlyList<ThemeLifeMapCell> Cells)
{
    /// <summary>区間内すべてが Level=0 か?</summary>
    public bool IsAllNormalInRange => Cells.Count > 0 && Cells.All(c => c.Level == ThemeScoreCalculator.LevelNormal);

    /// <summary>行ラベル ※付与済。区間内オール正常なら「ラベル※」(強み行の印付け)。</summary>
    public string DisplayLabel => IsAllNormalInRange ? $"{ThemeLabel}※" : ThemeLabel;
}
