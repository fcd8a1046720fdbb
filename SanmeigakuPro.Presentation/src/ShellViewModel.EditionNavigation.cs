/*
 * Builds the main window's state for each product edition and switches it when activation changes.
 * BuildProNavItems produces the full menu, and ApplyTrialRestrictions swaps NavItems between that
 * list and a four-entry trial list. The same method narrows RuleSets by edition and re-selects a
 * valid reading school. SyncNavSelection maps the open screen back onto a menu entry. Several
 * computed properties depend on IsTrial or NavItems, so ApplyTrialRestrictions raises their change
 * notifications by hand. EditionNavItems must be assigned before ApplyTrialRestrictions first
 * runs, because the non-trial branch enumerates it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using FortuneKit.Presentation.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.Services;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Licensing;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Application;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    public LearningViewModel Learning { get; }
    public ReadingPracticeViewModel ReadingPractice { get; }
    public FlashcardViewModel Flashcards { get; }
    public LearningDashboardViewModel Dashboard { get; }
    public ReportStudioViewModel ReportStudio { get; }
    public PerpetualCalendarViewModel PerpetualCalendar { get; }
    public LiveCockpitViewModel Cockpit { get; }
    public SnsStudioViewModel SnsStudio { get; }
    public PresentationModeViewModel Presentation { get; }
    public LibraryViewerViewModel Library { get; }
    public ThemeLifeMapViewModel ThemeLifeMap { get; }
    public ThemeDetailViewModel ThemeWealth { get; }
    public ThemeDetailViewModel ThemeHealth { get; }
    public ThemeDetailViewModel ThemeRelationship { get; }
    public ThemeDetailViewModel ThemeCareer { get; }
    public ThemeDetailViewModel ThemeMoving { get; }
    /// <summary>
    /// Calls CurrentProfile() on every read, so the preview reflects the profile at the moment it
    /// is bound rather than a stored copy.
    /// </summary>
    public PractitionerProfile SnsPreviewProfile => CurrentProfile();

    /// <summary>
    /// Reads AppEdition when called, so the result matches the edition at that time. Each call
    /// returns a new collection. Premium entries go between PDF出力 and the practice tail, so 設定
    /// always stays last.
    /// </summary>
    private static ObservableCollection<NavItem> BuildProNavItems()
    {
        var items = new List<NavItem>
        {
            new(AppScreen.Dashboard, "ダッシュボード"),
            new(AppScreen.CustomerManagement, "顧客管理"),
            new(AppScreen.IntakeExecution, "鑑定実行"),
            new(AppScreen.ChartWorkbench, "命式（陰占・陽占）"),
            new(AppScreen.Learning, "学習（計算のなぜ・練習）"),
            new(AppScreen.AdvancedTechniques, "高度技法・開運"),
            new(AppScreen.LifeReading, "看命法（運気・六親・適職・健康）"),
            new(AppScreen.DestinyAnalysis, "宿命分析（強弱・スケール・特殊命式）"),
            new(AppScreen.FortuneCycles, "大運・年運"),
            new(AppScreen.RuleSetComparison, "流派比較"),
            new(AppScreen.Compatibility, "相性鑑定"),
            new(AppScreen.ReadingTextEditor, "鑑定文"),
            new(AppScreen.PdfReport, "PDF出力"),
        };
        if (AppEdition.IsPremium)
        {
            items.Add(new(AppScreen.LiveCockpit, "ライブ鑑定"));
            items.Add(new(AppScreen.LibraryViewer, "解説文庫"));
            items.Add(new(AppScreen.ReportStudio, "鑑定書スタジオ"));
            items.Add(new(AppScreen.PerpetualCalendar, "万年暦"));
            items.Add(new(AppScreen.MailReadingPack, "メール鑑定"));
            items.Add(new(AppScreen.LecturerKit, "講師キット"));
            items.Add(new(AppScreen.FollowUpCenter, "フォローセンター"));
            items.Add(new(AppScreen.SnsStudio, "SNS素材"));
            items.Add(new(AppScreen.PresentationMode, "プレゼン"));
            items.Add(new(AppScreen.ThemeLifeMap, "テーマ別ライフマップ"));
            items.Add(new(AppScreen.ThemeWealth, "金運"));
            items.Add(new(AppScreen.ThemeHealth, "健康・体調"));
            items.Add(new(AppScreen.ThemeRelationship, "恋愛・結婚"));
            items.Add(new(AppScreen.ThemeCareer, "仕事・転職"));
            items.Add(new(AppScreen.ThemeMoving, "住まい・移動"));
        }
        items.Add(new(AppScreen.Practice, "予約・売上"));
        items.Add(new(AppScreen.RuleSetSettings, "流派・マスタ"));
        items.Add(new(AppScreen.AiAssistant, "AIアシスタント"));
        items.Add(new(AppScreen.SocialPost, "SNS投稿下書き"));
        items.Add(new(AppScreen.Settings, "設定"));
        return new ObservableCollection<NavItem>(items);
    }

    /// <summary>
    /// The trial check wins over the edition kind, so a trial of any edition shows the trial name.
    /// Kinds not listed fall through to the professional name.
    /// </summary>
    public override string ProductName => IsTrial
        ? "算命学鑑定ソフト 体験版"
        : AppEdition.Kind switch
        {
            FortuneEditionKind.Standard => "算命学鑑定ソフト 標準版",
            FortuneEditionKind.Learning => "算命学 学習ソフト",
            FortuneEditionKind.Premium => "算命学プロプレミアム鑑定ソフト",
            _ => "算命学プロ鑑定ソフト",
        };

    /// <summary>
    /// Mirrors ProductName's branching so the English tagline and the Japanese name always name the
    /// same edition.
    /// </summary>
    public string EditionTagline => IsTrial
        ? "Trial Edition"
        : AppEdition.Kind switch
        {
            FortuneEditionKind.Standard => "Standard Edition",
            FortuneEditionKind.Learning => "Learning Edition",
            FortuneEditionKind.Premium => "Premium Edition",
            _ => "Professional Edition",
        };

    /// <summary>看命法など Standard 以上の機能。</summary>
    public bool ShowProFeatures => AppEdition.IsProLevel || AppEdition.IsStandard;

    /// <summary>
    /// Computed from IsTrial, so it raises no notification of its own; ApplyTrialRestrictions
    /// raises it after activation changes.
    /// </summary>
    public bool ShowBackup => !IsTrial;

    public bool IsProEdition => AppEdition.IsProLevel;
    public bool IsPremiumEdition => AppEdition.IsPremium;

    /// <summary>
    /// Non-premium editions get the base list instance unchanged. Premium copies it and appends the
    /// two extra designs, returning a new array on every read; with three base themes, premium
    /// would see five, the two exclusives last.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<FortuneKit.Application.Operations.ReportDesignThemeInfo> PdfDesignThemeOptions
    {
        get
        {
            if (!AppEdition.IsPremium)
                return DesignThemeOptions;
            var combined = new List<FortuneKit.Application.Operations.ReportDesignThemeInfo>(DesignThemeOptions)
            {
                new("sumi-modern", "墨色モダン（濃墨×白・プレミアム限定）"),
                new("sakura-pastel", "淡彩さくら（生成り×薄紅×灰・プレミアム限定）"),
            };
            return combined.ToArray();
        }
    }

    protected override bool AllowTrialUsage => true;
    /// <summary>
    /// AI features follow activation alone, independent of edition kind.
    /// </summary>
    protected override bool IsAiEnabledForUser => IsActivated;
    public bool IsTrialEdition => IsTrial;
    /// <summary>
    /// Derived from the current menu contents, so it is false while the trial list is shown,
    /// because that list has no PdfReport entry.
    /// </summary>
    public bool ShowPdfReport => NavItems.Any(n => n.Screen == AppScreen.PdfReport);

    public string TrialNotice => "体験版：命式と鑑定文の閲覧のみご利用いただけます。PDF出力・相性鑑定・顧客管理・保存・AIアシスタントは製品版の機能です。"
        + TrialInputPolicy.RangeNotice;

    protected override string DocumentsFolderName => "SanmeigakuPro";
    protected override PractitionerProfile DefaultProfile => SanmeiBranding.DefaultProfile;

    public override string AssistantIntroText =>
        "アプリの使い方や、算命学の用語、表示中の命式（人体星図）についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";

    public override string AssistantInputPlaceholder => "質問を入力（例：天中殺って何？／PDFの保存先を変えたい）";

    protected override void NavigateToActivation() => SelectedScreen = AppScreen.ManualActivation;

    /// <summary>
    /// The same three-way choice is repeated as startFallback in SyncNavSelection; if one changes,
    /// the other must too, or the highlighted menu entry drifts from the start screen.
    /// </summary>
    protected override void NavigateToDashboard() => SelectedScreen = IsTrial
        ? AppScreen.IntakeExecution
        : AppEdition.Kind == FortuneEditionKind.Learning
            ? AppScreen.Learning
            : AppScreen.Dashboard;

    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRunDiagnostics;

    public ObservableCollection<NavItem> NavItems { get; }
    public ObservableCollection<CustomerListItem> Customers { get; }
    public ObservableCollection<RuleSetViewItem> RuleSets { get; }

    /// <summary>
    /// Holds the full edition menu so it can be restored when the app leaves trial mode.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; }

    /// <summary>
    /// Expression-bodied, so every read builds new NavItem instances rather than reusing one list.
    /// </summary>
    private static IReadOnlyList<NavItem> TrialNavItems =>
    [
        new(AppScreen.IntakeExecution, "鑑定実行"),
        new(AppScreen.ChartWorkbench, "命式（陰占・陽占）"),
        new(AppScreen.ReadingTextEditor, "鑑定文"),
        new(AppScreen.Settings, "設定"),
    ];

    /// <summary>
    /// Clears and refills the existing collections instead of replacing them, so views bound to
    /// NavItems and RuleSets keep the same instances.
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        var trial = IsTrial;
        NavItems.Clear();
        foreach (var item in trial ? TrialNavItems : EditionNavItems)
            NavItems.Add(item);

        // null means no filtering: Learning, Pro and Premium see every rule set. Trial sees one
        // and Standard sees three.
        IReadOnlyCollection<string>? allowedRuleSetIds = trial
            ? ["TAKAO_STANDARD"]
            : AppEdition.IsStandard
                ? ["TAKAO_STANDARD", "HONKI_SIMPLE", "LIGHT_KANTEI"]
                : null;

        // Fetched fresh on each call, so rule sets added since the last run appear after the next
        // activation change.
        var ruleSets = _getRuleSets.Execute();
        if (allowedRuleSetIds is not null)
            ruleSets = ruleSets.Where(x => allowedRuleSetIds.Contains(x.RuleSetId)).ToArray();

        RuleSets.Clear();
        foreach (var item in ruleSets)
            RuleSets.Add(new RuleSetViewItem(item.RuleSetId, item.DisplayName, item.Description, item.Editable));
        // If the current selection was filtered out, the first remaining rule set in source order
        // is chosen. An empty list leaves SelectedRuleSetId unchanged.
        if (RuleSets.Count > 0 && RuleSets.All(r => r.RuleSetId != SelectedRuleSetId))
            SelectedRuleSetId = RuleSets[0].RuleSetId;

        // Unparsable text becomes default(DateOnly) before the check, so whether it is replaced
        // depends on what TrialInputPolicy.IsAllowed does with that value. A replaced value is
        // written back in yyyy/MM/dd form.
        if (trial && !TrialInputPolicy.IsAllowed(ParseIntakeDateOrDefault()))
            IntakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");

        // These properties are computed from IsTrial or NavItems and would not refresh in the view
        // without these calls.
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(EditionTagline));
        OnPropertyChanged(nameof(ShowBackup));
        OnPropertyChanged(nameof(ShowPdfReport));
        OnPropertyChanged(nameof(TrialNotice));
    }

    /// <summary>
    /// Never throws on bad input; any text TryParseDate rejects yields default(DateOnly).
    /// </summary>
    private DateOnly ParseIntakeDateOrDefault()
    {
        return TryParseDate(IntakeBirthDateText, out var d) ? d : default;
    }

    /// <summary>
    /// Every activation change rebuilds the menu, rule sets and trial date check in one pass.
    /// </summary>
    protected override void OnActivationStateChanged() => ApplyTrialRestrictions();

    public ObservableCollection<string> QualityWarnings { get; }

    public ObservableCollection<RuleSetComparisonRowDto> RuleSetComparisonRows { get; }

    public ChartResult? LastChart
    {
        get => _lastChart;
        // SetProperty returns false when the value is unchanged, so assigning the same chart again
        // does not rebuild the presenter.
        private set { if (SetProperty(ref _lastChart, value)) RefreshPresenter(); }
    }
    public CompatibilityResult? LastCompatibility { get => _lastCompatibility; private set => SetProperty(ref _lastCompatibility, value); }
    public IReadOnlyList<MonthlyFortuneRow> MonthlyFortunes { get; private set; } = [];
    public ObservableCollection<AppointmentDto> Appointments { get; }
    public ObservableCollection<AuspiciousDay> AuspiciousDays { get; }
    public ObservableCollection<SelectableMember> GroupMembers { get; }
    public ObservableCollection<GroupPair> GroupPairs { get; }
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; }
    public ObservableCollection<SexagenaryMatch> KanjiResults { get; }
    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; }
    public ObservableCollection<CustomerAlert> TenchusatsuAlerts { get; }
    public ObservableCollection<LongTermAnnualRow> LongTermAnnual { get; }
    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; }
    public ObservableCollection<BatchReadingRow> BatchResults { get; }

    /// <summary>エッジは GroupPair を共用。</summary>
    public IReadOnlyList<GroupPair> GroupEdges => GroupPairs;
    public IReadOnlyList<string> AppointmentStatusFilters { get; }
    public IReadOnlyList<string> GenderOptions { get; }
    public IReadOnlyList<MasterRow> MasterRows { get; }
    public IReadOnlyList<GlossaryEntry> GlossaryRows { get; }
    public IReadOnlyList<string> ReadingThemeOptions { get; }
    public IReadOnlyList<string> UserYearBoundaryOptions { get; }
    public IReadOnlyList<string> UserMonthBoundaryOptions { get; }
    public IReadOnlyList<string> UserHiddenStemOptions { get; }
    public IReadOnlyList<string> UserJintaiLayoutOptions { get; }
    public IReadOnlyList<string> UserLuckDirectionOptions { get; }
    public IReadOnlyList<string> UserLuckStartOptions { get; }
    public IReadOnlyList<string> UserShugojinOptions { get; }
    public IReadOnlyList<string> UserIsouScopeOptions { get; }
    public IReadOnlyList<string> UserEnergyDisplayOptions { get; }
    public IReadOnlyList<string> UserVoidDisplayOptions { get; }

    /// <summary>
    /// Dashboard and Learning both map to the edition's start screen. In trial, for example,
    /// selecting Dashboard highlights 鑑定実行. Detail screens map to the menu entry that owns them.
    /// </summary>
    private void SyncNavSelection()
    {
        var startFallback = IsTrial
            ? AppScreen.IntakeExecution
            : AppEdition.Kind == FortuneEditionKind.Learning
                ? AppScreen.Learning
                : AppScreen.Dashboard;
        var target = SelectedScreen switch
        {
            AppScreen.Dashboard or AppScreen.Learning => startFallback,
            AppScreen.ChartDetails => AppScreen.ChartWorkbench,
            AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
            _ => SelectedScreen,
        };
        // The flag is set only for this programmatic assignment and is always cleared in finally,
        // even if the assignment throws.
        _isSyncingNav = true;
        try
        {
            // Tries the mapped target, then the start screen, then the first entry. The result is
            // null only when NavItems is empty.
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    /// <summary>
    /// Builds the presenter from the chart and the current MonthlyFortunes. Later changes to
    /// MonthlyFortunes are not picked up until this runs again. A null chart clears Presenter
    /// without touching auspicious days.
    /// </summary>
    private void RefreshPresenter()
    {
        Presenter = _lastChart is null ? null : new ChartPresenter(_lastChart, MonthlyFortunes);
        // The null check covers calls made before AuspiciousDays has been assigned.
        if (_lastChart is not null && AuspiciousDays is not null)
            RefreshAuspiciousDays();
        PerpetualCalendar?.SetPersonChart(_lastChart);
    }

    /// <summary>
    /// Falls back to a fixed display name when no loaded rule set matches the selected id.
    /// </summary>
    public string SelectedRuleSetName => RuleSets.FirstOrDefault(r => r.RuleSetId == SelectedRuleSetId)?.DisplayName ?? "高尾系標準";
}
