namespace SanmeigakuPro.Presentation.Navigation;

/// <summary>画面(<see cref="AppScreen"/>) × エディション(<see cref="AppEdition"/>) の表示・遷移可否。</summary>
public static class AppScreenPolicy
{
    /// <summary>プレミアム限定画面。</summary>
    public static readonly IReadOnlySet<AppScreen> PremiumOnlyScreens = new HashSet<AppScreen>
    {
        // 帳票
        AppScreen.ReportStudio, AppScreen.LibraryViewer, AppScreen.LiveCockpit,
        AppScreen.MailReadingPack, AppScreen.LecturerKit,
        // 交流
        AppScreen.FollowUpCenter, AppScreen.SnsStudio, AppScreen.PresentationMode,
        // 独立端末
        AppScreen.PerpetualCalendar, AppScreen.CosmicWheel,
        // テーマ別独立画面
        AppScreen.ThemeLifeMap, AppScreen.ThemeWealth, AppScreen.ThemeHealth,
        AppScreen.ThemeRelationship, AppScreen.ThemeCareer, AppScreen.ThemeMoving,
    };

    /// <summary><paramref name="screen"/> の表示・遷移許可（プレミアム）。</summary>
    public static bool IsAllowed(AppScreen screen) => AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
