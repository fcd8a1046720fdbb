/*
 * Holds the main screen's state as one partial view model: readonly use cases, exporters, stores
 * and dialogs it calls, plus the form and status values that the bound controls read and write.
 * Each [ObservableProperty] field makes the CommunityToolkit.Mvvm source generator emit a public
 * property with the capitalised name (for example _customerPage becomes CustomerPage) that raises
 * change notification. Most inputs are kept as raw strings, so a bound text box can hold anything
 * typed, including partial or invalid text. The _last* fields carry the most recent chart and
 * compatibility results, shared by whatever code reads them later.
 */
using System;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// メイン画面の ViewModel。
/// 命式詳細はレイヤ1/2（算命学 Core・三柱推命 CoreKit）のチャートを使用する。
/// </summary>
public partial class ShellViewModel : FortuneShellViewModelBase
{
    // 体験版の顧客件数の上限。
    public const int TrialCustomerLimit = 5;

    /// <summary>
    /// Every dependency below is readonly, so it can be assigned only in a constructor or field
    /// initializer and never replaced while the view model lives.
    /// </summary>
    private readonly GetUserRuleSetUseCase _getUserRuleSet;
    private readonly SaveUserRuleSetUseCase _saveUserRuleSet;
    private readonly GetRuleSetsUseCase _getRuleSets;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly GetCustomerUseCase _getCustomer;
    private readonly UpdateCustomerUseCase _updateCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ExecuteReadingUseCase _executeReading;
    private readonly ICompatibilityReadingTextGenerator _compatibilityTextGenerator;
    private readonly ExportPdfReportUseCase _exportPdf;
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    /// <summary>
    /// The Practice use cases are written with full namespace qualification because
    /// FortuneKit.Application.Practice has no using directive in this file.
    /// </summary>
    private readonly FortuneKit.Application.Practice.InitializePracticeStoreUseCase _initializePractice;
    private readonly FortuneKit.Application.Practice.CreateAppointmentUseCase _createAppointment;
    private readonly FortuneKit.Application.Practice.ListAppointmentsUseCase _listAppointments;
    private readonly FortuneKit.Application.Practice.UpdateAppointmentUseCase _updateAppointment;
    private readonly FortuneKit.Application.Practice.DeleteAppointmentUseCase _deleteAppointment;
    private readonly FortuneKit.Application.Practice.GetRevenueSummaryUseCase _getRevenue;
    private readonly FortuneKit.Application.Practice.GetMonthlyRevenueUseCase _getMonthlyRevenue;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly BatchReadingUseCase _batchReading;
    private readonly SanmeigakuPro.Core.Services.ISanmeigakuCalculationEngine _engine;
    private readonly IPerpetualCalendarPdfExporter _calendarPdfExporter;
    private readonly ITakujitsuReportPdfExporter _takujitsuPdfExporter;
    private readonly IKaiunTechoPdfExporter _kaiunTechoPdfExporter;
    private readonly IDiffReportPdfExporter _diffReportPdfExporter;
    private readonly IFamilyMatrixPdfExporter _familyMatrixPdfExporter;
    private readonly IRuleSetComparisonPdfExporter _ruleSetComparisonPdfExporter;
    private readonly IMailTemplateStore _mailTemplateStore;
    private readonly IMailReadingPdfExporter _mailReadingPdfExporter;
    private readonly ILecturerKitPdfExporter _lecturerKitPdfExporter;
    private readonly ICockpitNoteStore _cockpitNoteStore;
    private readonly IFollowUpLetterPdfExporter _followUpLetterPdfExporter;
    private readonly IPrepSheetPdfExporter _prepSheetPdfExporter;
    private readonly IMonthlyDeepReportPdfExporter _monthlyDeepReportPdfExporter;
    private readonly ITextReportExporter _textReportExporter;
    private readonly IIcsExporter _icsExporter;
    /// <summary>
    /// The backup service and the file picker are held next to the export services, and the backup
    /// input state further down depends on both.
    /// </summary>
    private readonly IPortableApplicationBackupService _portableBackup;
    private readonly IOpenFilePicker _openFilePicker;
    /// <summary>
    /// These result fields are nullable and start as null, so code that reads them must handle the
    /// case where no chart or compatibility result has been stored yet.
    /// </summary>
    private ChartResult? _lastChart;
    private CompatibilityResult? _lastCompatibility;
    /// <summary>
    /// Chart A and chart B are kept beside _lastCompatibility so the two source charts of a pair
    /// stay available with their combined result.
    /// </summary>
    private ChartResult? _lastCompatibilityChartA;
    private ChartResult? _lastCompatibilityChartB;
    private readonly SanmeigakuPro.Core.Services.ISolarTermProvider _solarTerms;
    private readonly ISnsCardImageExporter _snsCardImageExporter;

    /// <summary>
    /// The screen opens on the customer list, since this initializer fixes the starting value of
    /// SelectedScreen.
    /// </summary>
    [ObservableProperty] private AppScreen _selectedScreen = AppScreen.CustomerManagement;
    /// <summary>
    /// Null means no customer row is selected; the same rule holds for the second compatibility
    /// partner and for the other nullable selections below.
    /// </summary>
    [ObservableProperty] private CustomerListItem? _selectedCustomer;
    /// <summary>
    /// Text fields start as empty strings rather than null, so bound controls and string handling
    /// never receive a null value.
    /// </summary>
    [ObservableProperty] private string _customerSearchText = "";
    [ObservableProperty] private string _customerLoadStatus = "";
    /// <summary>
    /// Page numbers start at 1, not 0, and the paired HasNext flag defaults to false, so no next
    /// page is offered until it is set.
    /// </summary>
    [ObservableProperty] private int _customerPage = 1;
    [ObservableProperty] private bool _hasNextCustomerPage;
    /// <summary>
    /// The Edit* fields back the form for an existing customer and are kept apart from the New*
    /// fields, so editing one record never overwrites a half-entered new one.
    /// </summary>
    [ObservableProperty] private string _editCustomerName = "";
    [ObservableProperty] private string _editCustomerKana = "";
    [ObservableProperty] private string _editCustomerBirthDate = "";
    [ObservableProperty] private string _editCustomerBirthTime = "";
    [ObservableProperty] private string _editCustomerGender = "";
    [ObservableProperty] private string _editCustomerBirthPlace = "";
    [ObservableProperty] private string _editCustomerMemo = "";
    [ObservableProperty] private string _newCustomerKana = "";
    [ObservableProperty] private string _newCustomerBirthTime = "";
    [ObservableProperty] private string _newCustomerBirthPlace = "";
    [ObservableProperty] private string _newCustomerMemo = "";
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    /// <summary>
    /// The default rule set is given by its identifier string, which must match an identifier known
    /// to the rule set use cases.
    /// </summary>
    [ObservableProperty] private string _selectedRuleSetId = "TAKAO_STANDARD";
    [ObservableProperty] private string _intakeDisplayName = "";
    [ObservableProperty] private string _intakeBirthDateText = "";
    [ObservableProperty] private string _intakeGenderText = "";
    /// <summary>
    /// ReadingTheme, PreviewText and ReadingEditorText are kept as separate strings, so the
    /// editable reading text can differ from the preview shown beside it.
    /// </summary>
    [ObservableProperty] private string _readingTheme = "総合鑑定";
    [ObservableProperty] private string _previewText = "";
    [ObservableProperty] private string _readingEditorText = "";
    [ObservableProperty] private string? _compatibilityPairInsight;
    [ObservableProperty] private string _alertSummary = "";
    /// <summary>
    /// The long-term year count is stored as text with a default of "10", so it must be parsed into
    /// a number before use.
    /// </summary>
    [ObservableProperty] private string _longTermYears = "10";
    [ObservableProperty] private string _longTermStatus = "";
    // 鑑定保存履歴の閲覧（一覧→現行体系での再計算）。
    [ObservableProperty] private string _readingHistoryStatus = "";
    /// <summary>
    /// The selected history row is nullable, so the detail text has no row to describe until one is
    /// picked.
    /// </summary>
    [ObservableProperty] private ReadingHistoryRow? _selectedReadingHistory;
    [ObservableProperty] private string _readingHistoryDetail = "";
    [ObservableProperty] private int _readingHistoryPage = 1;
    [ObservableProperty] private bool _hasNextReadingHistoryPage;
    /// <summary>
    /// The batch CSV path starts empty and is held as plain text rather than a checked path.
    /// </summary>
    [ObservableProperty] private string _batchCsvPath = "";
    [ObservableProperty] private string _batchStatus = "";
    [ObservableProperty] private string _dateJudgeText = "";
    [ObservableProperty] private string _dateJudgeMark = "";   // 強調する吉日の印
    [ObservableProperty] private string _dateJudgeResult = "";
    /// <summary>
    /// The sexagenary lookup starts with the pair 甲子 and an empty range (the default span), so
    /// the tool has input ready on first display.
    /// </summary>
    [ObservableProperty] private string _kanjiQuery = "甲子";
    [ObservableProperty] private string _kanjiRange = "";
    [ObservableProperty] private string _mailDraftText = "";
    [ObservableProperty] private string _jsonExportStatus = "";

    // 全アプリ環境移行（暗号化ポータブルバックアップ）の入力状態。既定・ログ等には出さない。
    [ObservableProperty] private string _backupRecoveryPassword = "";
    /// <summary>
    /// The restore path and status sit beside the recovery password, and the password's own comment
    /// says it must stay out of defaults and logs.
    /// </summary>
    [ObservableProperty] private string _backupRestorePath = "";
    [ObservableProperty] private string _portableBackupStatus = "";

    // 家族・相性のグループ比較。流派の現行体系で2名以上を一覧する（相性ページ内）。
    [ObservableProperty] private string _groupSummary = "";
    // 流派マトリクス（家族一覧カードの対象氏名。未入力なら対象顧客 → 先頭の順に解決）。
    [ObservableProperty] private string _familyMatrixName = "";

    // 週鑑定・仮予約・売上集計（開運カレンダー）。
    [ObservableProperty] private string _revenueSummaryText = "";
    [ObservableProperty] private string _newAppointmentName = "";
    [ObservableProperty] private string _newAppointmentDate = "";
    [ObservableProperty] private string _newAppointmentFee = "";
    [ObservableProperty] private string _newAppointmentTheme = "";
    [ObservableProperty] private string _newAppointmentMemo = "";
    // 仮予約の状態更新UI（完了／キャンセルの操作・選択行）。
    [ObservableProperty] private FortuneKit.Application.Practice.AppointmentDto? _selectedAppointment;
    // 仮予約一覧の検索・状態フィルタ・永続ページング。
    [ObservableProperty] private string _appointmentSearchText = "";
    /// <summary>
    /// The appointment status filter starts as "すべて" (no filter).
    /// </summary>
    [ObservableProperty] private string _appointmentStatusFilter = "すべて";
    [ObservableProperty] private string _appointmentLoadStatus = "";
    /// <summary>
    /// Appointment paging follows the same 1-based page and HasNext pattern as the customer list.
    /// </summary>
    [ObservableProperty] private int _appointmentPage = 1;
    [ObservableProperty] private bool _hasNextAppointmentPage;
    /// <summary>
    /// The auspicious-month value is free text like the other inputs.
    /// </summary>
    [ObservableProperty] private string _auspiciousMonthText = "";

    /// <summary>
    /// Presenter is null until a chart presenter is attached, so views bound to it must tolerate an
    /// empty value.
    /// </summary>
    [ObservableProperty] private ChartPresenter? _presenter;
    /// <summary>
    /// The selected navigation item is observable separately from SelectedScreen.
    /// </summary>
    [ObservableProperty] private NavItem? _selectedNavItem;

    // 個人設定UI（ルールセットの各設定項目 + 旧暦生年月日）。
    [ObservableProperty] private string _userYearBoundary = "年干支起因";
    /// <summary>
    /// Each personal rule-set option starts at a fixed label string, and these labels are the
    /// values the settings controls show and send back.
    /// </summary>
    [ObservableProperty] private string _userMonthBoundary = "年干起因（5年毎）";
    [ObservableProperty] private string _userHiddenStem = "五行最大";
    [ObservableProperty] private string _userJintaiLayout = "五行配置1";
    [ObservableProperty] private string _userLuckDirection = "乙干推命記載";
    [ObservableProperty] private string _userLuckStart = "節入り年起算";
    [ObservableProperty] private string _userShugojin = "旺支使用'12'";
    [ObservableProperty] private string _userIsouScope = "対象者のみ";
    [ObservableProperty] private string _userEnergyDisplay = "数値表示";
    [ObservableProperty] private string _userVoidDisplay = "徳星1種類";
    [ObservableProperty] private string _userRuleSetStatus = "";
    // 旧暦生年月日による命式算出。
    [ObservableProperty] private string _birthOldCalendarText = "自分で年月日入力";
    [ObservableProperty] private string _oldCalInputYear = "";
    [ObservableProperty] private string _oldCalInputMonth = "";
    [ObservableProperty] private string _oldCalInputDay = "";
    /// <summary>
    /// The leap-month flag defaults to false, so a converted old-calendar date is taken as a
    /// regular month unless it is checked.
    /// </summary>
    [ObservableProperty] private bool _oldCalInputIsLeap;
    [ObservableProperty] private string _oldCalConvertStatus = "";
    /// <summary>
    /// _isSyncingNav is a plain field, not an observable property, so changing it raises no change
    /// notification.
    /// </summary>
    private bool _isSyncingNav;

    // 視覚化カードの遅延生成（起動高速化）: AttachCalcResult では生成せず、
    // そのカードが表示された画面の Preview* コマンドが初回のみ生成する。
    [ObservableProperty] private bool _isPreviewBusy;
    [ObservableProperty] private string _previewStatus = "";
    /// <summary>
    /// _previewKind is private and raises no notification, so changing it alone does not refresh
    /// any bound view.
    /// </summary>
    private string _previewKind = "";   // "chart" | "kan" | "denryokuban"

    // テキスト鑑定書の出力形式（TXT / RTF）。出力ページのドロップダウンで選択。
    [ObservableProperty] private string _selectedTextExportFormatLabel = TextReportFormat.PlainText.Label();
    [ObservableProperty] private string _textExportStatus = "";

    // 算命学 永年暦を暦表データから PDF 出力（開運カレンダー）。
    [ObservableProperty] private string _perpetualCalendarPdfYearText = "";

    // 開運手帳を PDF 出力（開運カレンダー）。
    [ObservableProperty] private string _kaiunTechoYearText = "";

    // SNS 用の出力サイズ別カード画像の書き出し（開運カレンダー）。
    [ObservableProperty] private string _snsStatusMessage = "";

    // 月運まで含めた深掘り鑑定PDF。
    [ObservableProperty] private string _monthlyDeepReportYearText = "";
    [ObservableProperty] private string _monthlyDeepReportStatus = "";

    // 流派差分レポート: 対象者を固定した差分PDF。
    [ObservableProperty] private DateTime? _diffReportFromDateOverride;
    [ObservableProperty] private string _diffReportBasisLabel = "";
    [ObservableProperty] private string _diffReportStatus = "";
    /// <summary>
    /// The resolved start date defaults to DateOnly.MinValue and the prior flag to false, so both
    /// hold those defaults until a value is resolved.
    /// </summary>
    private DateOnly _diffReportResolvedFromDate;
    private bool _diffReportResolvedHasPrior;

    // 命式情報を ICS ファイルに出力（開運カレンダー）。
    [ObservableProperty] private string _icsFromText = "";
    [ObservableProperty] private string _icsDaysText = "";
    [ObservableProperty] private string _icsExportStatus = "";

    // 択日（目的タグ + 開始日・日数）。
    [ObservableProperty] private string _takujitsuSelectedPurpose = "";
    [ObservableProperty] private string _takujitsuFromText = "";
    [ObservableProperty] private string _takujitsuDaysText = "";
    [ObservableProperty] private string _takujitsuStatus = "";

    // フォローCenter — 再相談時期の棚卸し + フォロー文面。
    [ObservableProperty] private string _followUpMonthsText = "3";
    [ObservableProperty] private string _followUpKindFilter = "すべて";
    [ObservableProperty] private string _followUpStatus = "";
    [ObservableProperty] private string _followUpLetterStatus = "";
    /// <summary>
    /// The output directory is nullable and is not observable, so no folder has been remembered
    /// until one is set.
    /// </summary>
    private string? _followUpLetterOutputDirectory;

    // 有料一括処理（バッチ出力）。
    [ObservableProperty] private bool _batchIncludeTecho;
    [ObservableProperty] private bool _batchIncludeDiff;
    [ObservableProperty] private bool _batchIncludeMonthly;
    [ObservableProperty] private string _batchYearText = DateTime.Now.Year.ToString();
    [ObservableProperty] private string _batchExportStatus = "";
    /// <summary>
    /// The batch output directory follows the same nullable, non-observable pattern as the
    /// follow-up letter directory.
    /// </summary>
    private string? _batchExportOutputDirectory;

    // 鑑定準備シート。対象日付の指定。
    [ObservableProperty] private string _prepSheetDateText = DateTime.Now.ToString("yyyy-MM-dd");
    [ObservableProperty] private string _prepSheetStatus = "";

    // 鑑定本文（プレビュー/テキスト/PDF/メール文面の元）構築に使った対象。顧客編集で命式計算に効く
    // 項目（氏名・生年月日・出生時刻・場所・性別）が変わったら、ここと現在の編集値を比べて陳腐化を即検出する。
    private string _readingSubjectKey = "";

    // 体験版で本文表示の下に添える案内文。
    private const string TrialTextFooterNotice =
        "\n\n────────\n" +
        "※体験版では、命式と鑑定文の閲覧までをお試しいただけます。" +
        "PDF鑑定書・大運/年運・相性鑑定・高度技法・顧客管理は製品版の機能です。";

    // ================= メール文面パック =================
    [ObservableProperty] private string _mailPackCategoryId = "general";
    /// <summary>
    /// The target length for mail drafts starts at MailDraftBuilder.DefaultTargetChars, so the default
    /// lives in one place.
    /// </summary>
    [ObservableProperty] private int _mailPackTargetChars = MailDraftBuilder.DefaultTargetChars;
    [ObservableProperty] private string _mailPackAddressee = "";
    [ObservableProperty] private string _mailPackDraftText = "";
    /// <summary>
    /// The character count is an int that starts at 0, separate from the draft text it describes.
    /// </summary>
    [ObservableProperty] private int _mailPackCharCount;
    [ObservableProperty] private string _mailPackStatus = "";
    // メール文面の定型（冒頭・結び・注意文）の編集。
    [ObservableProperty] private string _mailTemplateGreeting = "";
    [ObservableProperty] private string _mailTemplateClosing = "";
    [ObservableProperty] private string _mailTemplateDisclaimer = "";
    [ObservableProperty] private string _mailTemplateStatus = "";
    // 「下書きを整える」の直前の本文（取り消し用）。
    private string? _mailPackBodyOnly;

    // 講師キットPDFの入力状態。
    [ObservableProperty] private string _lecturerKitBirthText = "";
    [ObservableProperty] private string _lecturerKitGenderText = "";
    [ObservableProperty] private string _lecturerKitScopeLabel = "";
    [ObservableProperty] private string _lecturerKitLevelLabel = "";
    /// <summary>
    /// The lecturer kit status is the last field and, like the other *Status strings, starts empty.
    /// </summary>
    [ObservableProperty] private string _lecturerKitStatus = "";

    /// <summary>
    /// Takes every service App.ConfigureServices registers for the shell (DI resolves them by
    /// type). The order of the body matters: the sub view models, collections and the reading use
    /// case exist before ApplyTrialRestrictions, because in trial mode it writes the intake birth
    /// date, whose change hook computes the first chart and pushes it to them. The start route
    /// navigates last.
    /// </summary>
    public ShellViewModel(
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        GetStartupRouteUseCase getStartupRoute,
        AskAiAssistantUseCase askAiAssistant,
        GenerateSocialPostUseCase generateSocialPost,
        IPractitionerProfileStore profileStore,
        IAppStateStore appState,
        ISaveLocationPicker saveLocationPicker,
        GetUserRuleSetUseCase getUserRuleSet,
        SaveUserRuleSetUseCase saveUserRuleSet,
        GetRuleSetsUseCase getRuleSets,
        InitializeCustomerStoreUseCase initializeCustomerStore,
        SearchCustomersUseCase searchCustomers,
        CreateCustomerUseCase createCustomer,
        GetCustomerUseCase getCustomer,
        UpdateCustomerUseCase updateCustomer,
        CreateReadingSessionUseCase createReadingSession,
        ExecuteReadingUseCase executeReading,
        ICompatibilityReadingTextGenerator compatibilityTextGenerator,
        ExportPdfReportUseCase exportPdf,
        IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer,
        IConfirmationDialog confirmationDialog,
        PolishReadingTextUseCase polishText,
        FortuneKit.Application.Practice.InitializePracticeStoreUseCase initializePractice,
        FortuneKit.Application.Practice.CreateAppointmentUseCase createAppointment,
        FortuneKit.Application.Practice.ListAppointmentsUseCase listAppointments,
        FortuneKit.Application.Practice.UpdateAppointmentUseCase updateAppointment,
        FortuneKit.Application.Practice.DeleteAppointmentUseCase deleteAppointment,
        FortuneKit.Application.Practice.GetRevenueSummaryUseCase getRevenue,
        FortuneKit.Application.Practice.GetMonthlyRevenueUseCase getMonthlyRevenue,
        ListReadingSessionsUseCase listReadingSessions,
        BatchReadingUseCase batchReading,
        ISanmeigakuCalculationEngine engine,
        IPerpetualCalendarPdfExporter calendarPdfExporter,
        ITakujitsuReportPdfExporter takujitsuPdfExporter,
        IKaiunTechoPdfExporter kaiunTechoPdfExporter,
        IDiffReportPdfExporter diffReportPdfExporter,
        IFamilyMatrixPdfExporter familyMatrixPdfExporter,
        IRuleSetComparisonPdfExporter ruleSetComparisonPdfExporter,
        IMailTemplateStore mailTemplateStore,
        IMailReadingPdfExporter mailReadingPdfExporter,
        ILecturerKitPdfExporter lecturerKitPdfExporter,
        ICockpitNoteStore cockpitNoteStore,
        IFollowUpLetterPdfExporter followUpLetterPdfExporter,
        IPrepSheetPdfExporter prepSheetPdfExporter,
        IMonthlyDeepReportPdfExporter monthlyDeepReportPdfExporter,
        ITextReportExporter textReportExporter,
        IIcsExporter icsExporter,
        IPortableApplicationBackupService portableBackup,
        IOpenFilePicker openFilePicker,
        ISolarTermProvider solarTerms,
        ISnsCardImageExporter snsCardImageExporter,
        IProfessionalReadingTextGenerator readingTextGenerator,
        IReportLayoutStore reportLayoutStore,
        ILifeMapPdfExporter lifeMapPdfExporter,
        IThemeDetailPdfExporter themeDetailPdfExporter)
        : base(runFirstDiagnostics, getLicenseStatus, activateLicense, createActivationRequest, getStartupRoute,
            askAiAssistant, generateSocialPost, profileStore, appState, saveLocationPicker)
    {
        _getUserRuleSet = getUserRuleSet;
        _saveUserRuleSet = saveUserRuleSet;
        _getRuleSets = getRuleSets;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _getCustomer = getCustomer;
        _updateCustomer = updateCustomer;
        _createReadingSession = createReadingSession;
        _executeReading = executeReading;
        _compatibilityTextGenerator = compatibilityTextGenerator;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _updateAppointment = updateAppointment;
        _deleteAppointment = deleteAppointment;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;
        _listReadingSessions = listReadingSessions;
        _batchReading = batchReading;
        _engine = engine;
        _calendarPdfExporter = calendarPdfExporter;
        _takujitsuPdfExporter = takujitsuPdfExporter;
        _kaiunTechoPdfExporter = kaiunTechoPdfExporter;
        _diffReportPdfExporter = diffReportPdfExporter;
        _familyMatrixPdfExporter = familyMatrixPdfExporter;
        _ruleSetComparisonPdfExporter = ruleSetComparisonPdfExporter;
        _mailTemplateStore = mailTemplateStore;
        _mailReadingPdfExporter = mailReadingPdfExporter;
        _lecturerKitPdfExporter = lecturerKitPdfExporter;
        _cockpitNoteStore = cockpitNoteStore;
        _followUpLetterPdfExporter = followUpLetterPdfExporter;
        _prepSheetPdfExporter = prepSheetPdfExporter;
        _monthlyDeepReportPdfExporter = monthlyDeepReportPdfExporter;
        _textReportExporter = textReportExporter;
        _icsExporter = icsExporter;
        _portableBackup = portableBackup;
        _openFilePicker = openFilePicker;
        _solarTerms = solarTerms;
        _snsCardImageExporter = snsCardImageExporter;

        NavItems = new();
        Customers = new();
        RuleSets = new();
        QualityWarnings = new();
        RuleSetComparisonRows = new();
        Appointments = new();
        AuspiciousDays = new();
        GroupMembers = new();
        GroupPairs = new();
        MonthlyRevenue = new();
        KanjiResults = new();
        BirthdayAlerts = new();
        TenchusatsuAlerts = new();
        LongTermAnnual = new();
        ReadingHistory = new();
        BatchResults = new();

        AppointmentStatusFilters = ["すべて", "予約", "完了", "取消"];
        GenderOptions = ["男", "女", "不明"];
        MasterRows = MasterCatalog.BuildMasterRows();
        GlossaryRows = MasterCatalog.Glossary;
        ReadingThemeOptions = ["総合鑑定", "恋愛", "結婚", "仕事", "転職", "健康", "金運"];
        UserYearBoundaryOptions = RuleSetAxisLabels.YearBoundary.Labels;
        UserMonthBoundaryOptions = RuleSetAxisLabels.MonthBoundary.Labels;
        UserHiddenStemOptions = RuleSetAxisLabels.HiddenStem.Labels;
        UserJintaiLayoutOptions = RuleSetAxisLabels.JintaiLayout.Labels;
        UserLuckDirectionOptions = RuleSetAxisLabels.LuckDirection.Labels;
        UserLuckStartOptions = RuleSetAxisLabels.LuckStart.Labels;
        UserShugojinOptions = RuleSetAxisLabels.Shugojin.Labels;
        UserIsouScopeOptions = RuleSetAxisLabels.IsouScope.Labels;
        UserEnergyDisplayOptions = RuleSetAxisLabels.EnergyDisplay.Labels;
        UserVoidDisplayOptions = RuleSetAxisLabels.VoidDisplay.Labels;
        FollowUpMonthsOptions = ["1", "2", "3"];
        FollowUpKindFilterOptions = ["すべて", .. FollowUpKinds.All];

        Learning = new LearningViewModel();
        ReadingPractice = new ReadingPracticeViewModel(readingTextGenerator);
        Flashcards = new FlashcardViewModel();
        Dashboard = new LearningDashboardViewModel();
        ReportStudio = new ReportStudioViewModel(reportLayoutStore);
        PerpetualCalendar = new PerpetualCalendarViewModel(solarTerms);
        Cockpit = new LiveCockpitViewModel(engine, solarTerms, cockpitNoteStore, confirmationDialog);
        SnsStudio = new SnsStudioViewModel();
        Presentation = new PresentationModeViewModel();
        Library = new LibraryViewerViewModel();
        ThemeLifeMap = new ThemeLifeMapViewModel(engine, lifeMapPdfExporter, saveLocationPicker, appState);
        ThemeWealth = new ThemeDetailViewModel(engine, ThemeKind.Wealth, themeDetailPdfExporter, saveLocationPicker, appState);
        ThemeHealth = new ThemeDetailViewModel(engine, ThemeKind.Health, themeDetailPdfExporter, saveLocationPicker, appState);
        ThemeRelationship = new ThemeDetailViewModel(engine, ThemeKind.Relationship, themeDetailPdfExporter, saveLocationPicker, appState);
        ThemeCareer = new ThemeDetailViewModel(engine, ThemeKind.Career, themeDetailPdfExporter, saveLocationPicker, appState);
        ThemeMoving = new ThemeDetailViewModel(engine, ThemeKind.Moving, themeDetailPdfExporter, saveLocationPicker, appState);
        ThemeLifeMap.NavigateToThemeDetailRequested += ShowThemeDetailForYear;

        EditionNavItems = BuildProNavItems();
        NavItems.CollectionChanged += OnPdfReportSourceChanged;
        LoadUserRuleSet();
        LoadMailTemplates();
        ApplyTrialRestrictions();
        LoadCustomers();
        LoadPractice();
        ClearAppointmentForm();
        RefreshCustomerAlerts();
        ApplyStartupRoute();
        SyncNavSelection();
    }
}
