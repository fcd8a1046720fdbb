/*
 * The screens the shell navigates between. The chart sub-screens Timeline..CosmicWheel are kept
 * together in this order, because the main window tests a range of them.
 */
namespace SanmeigakuPro.Presentation.Navigation;

public enum AppScreen
{
    FirstRunDiagnostics, ManualActivation, Dashboard, CustomerManagement, IntakeExecution,
    ChartWorkbench, ChartDetails, Learning, AdvancedTechniques, LifeReading, DestinyAnalysis,
    FortuneCycles, RuleSetComparison, Compatibility, ReadingTextEditor, PdfReport, RuleSetSettings,
    MasterDataManagement, Practice, AiAssistant, SocialPost, Settings,
    ReportStudio, PerpetualCalendar, LiveCockpit, LibraryViewer, MailReadingPack, LecturerKit,
    FollowUpCenter, SnsStudio, PresentationMode, ThemeLifeMap, ThemeWealth, ThemeHealth,
    ThemeRelationship, ThemeCareer, ThemeMoving,
    Timeline, YearFortune, VariationExplorer, Lineage, CosmicWheel,
}
