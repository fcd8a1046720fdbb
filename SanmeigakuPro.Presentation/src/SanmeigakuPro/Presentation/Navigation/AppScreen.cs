/*
 * The screens of the main window, under the names the shell's menu, titles and policy use. The
 * chart screens (ChartWorkbench to CosmicWheel) are the tabs of one chart view and stand together.
 */
namespace SanmeigakuPro.Presentation.Navigation;

/// <summary>メイン画面の画面。</summary>
public enum AppScreen
{
    FirstRunDiagnostics,
    ManualActivation,
    Dashboard,
    CustomerManagement,
    IntakeExecution,
    ChartWorkbench,
    ChartDetails,
    AdvancedTechniques,
    LifeReading,
    DestinyAnalysis,
    CosmicWheel,
    Learning,
    FortuneCycles,
    RuleSetComparison,
    Compatibility,
    ReadingTextEditor,
    PdfReport,
    RuleSetSettings,
    MasterDataManagement,
    Practice,
    AiAssistant,
    SocialPost,
    Settings,
    ReportStudio,
    PerpetualCalendar,
    LiveCockpit,
    LibraryViewer,
    MailReadingPack,
    LecturerKit,
    FollowUpCenter,
    SnsStudio,
    PresentationMode,
    ThemeLifeMap,
    ThemeWealth,
    ThemeHealth,
    ThemeRelationship,
    ThemeCareer,
    ThemeMoving,
}
