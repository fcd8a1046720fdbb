/*
 * The choice lists of the operations: report themes, premium batch kinds, SNS card template, size
 * and colour, and the lecturer kit's scope and level.
 */
namespace SanmeigakuPro.Application.Operations;

/// <summary>テーマ別ライフマップのテーマ。None は未選択、Compatibility は相性の重ね合わせ。</summary>
public enum ThemeKind
{
    None,
    Overall,
    Wealth,
    Health,
    Relationship,
    Career,
    Moving,
    Compatibility,
}

/// <summary>一括生成する有料レポートの種別（年間開運手帳・差分レポート・月運深掘りレポート）。</summary>
public enum PremiumBatchKind
{
    Techo,
    Diff,
    Monthly,
}

/// <summary>①今日の干支 ②今日生まれの人の星 ③今週の暦。</summary>
public enum SnsCardTemplateKind
{
    TodayKanji,
    BornToday,
    WeekCalendar,
}

/// <summary>正方形 1080×1080 / 縦長 1080×1920。</summary>
public enum SnsCardSizeKind
{
    Square,
    Portrait,
}

/// <summary>白地 / 紺地 / 生成り。</summary>
public enum SnsCardColorThemeKind
{
    White,
    Navy,
    Kinari,
}

/// <summary>講師キットの出題範囲：陰占のみ / 陽占まで / 全部。</summary>
public enum LecturerKitScope
{
    InsenOnly,
    ThroughYousen,
    Full,
}

/// <summary>講師キットの難易度：初級 / 中級。</summary>
public enum LecturerKitLevel
{
    Beginner,
    Intermediate,
}
