/*
 * Holds the running edition as one fixed value and derives yes/no flags from it. Kind has no
 * setter and starts as Premium, so every check reads Premium for the whole run.
 */
using FortuneKit.Presentation.Services;

namespace SanmeigakuPro.Presentation.Navigation;

/// <summary>
/// ThemeLifeMapViewModel checks IsPremium to gate its grid, compatibility row and PDF export, and
/// with Kind fixed those checks always pass.
/// </summary>
public static class AppEdition
{
    /// <summary>プロ版か。</summary>
    public static bool IsPro => Kind == FortuneEditionKind.Pro;

    /// <summary>標準版か。</summary>
    public static bool IsStandard => Kind == FortuneEditionKind.Standard;

    /// <summary>学習版か。</summary>
    public static bool IsLearning => Kind == FortuneEditionKind.Learning;

    /// <summary>試用版か。</summary>
    public static bool IsTrial => Kind == FortuneEditionKind.Trial;

    /// <summary>プロプレミアム版か。</summary>
    public static bool IsPremium => Kind == FortuneEditionKind.Premium;

    /// <summary>プロレベルの機能（Pro または Premium）か。</summary>
    public static bool IsProLevel => IsPro || IsPremium;

    /// <summary>現在の版。既定は Premium。</summary>
    public static FortuneEditionKind Kind { get; } = FortuneEditionKind.Premium;
}
