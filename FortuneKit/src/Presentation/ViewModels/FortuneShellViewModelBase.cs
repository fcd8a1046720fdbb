/*
 * The main window's shared state for every FortuneKit product: the activation state read from the
 * licence token (trial or locked without one), the start route and first-run diagnostics, the
 * manual activation steps, the AI assistant chat and the social-post draft, the PDF folder and
 * design settings and the practitioner profile. A product's shell derives from it and supplies
 * its names, its navigation and the material for the AI prompts through the abstract and virtual
 * hooks. The constructor only reads state; the derived shell calls ApplyStartupRoute once its own
 * members exist, because the route navigates and navigation runs the shell's change hooks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using FortuneKit.Application.Startup;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;

namespace FortuneKit.Presentation.ViewModels;

/// <summary>AIアシスタントの会話の 1 件。IsWelcome は最初の案内文。</summary>
public sealed record ChatMessageItem(string Text, bool IsUser, bool IsWelcome);

public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    // 手動認証の申請コードに載せるライセンスキー（コマンドライン --license-request と同じ）。
    private const string ActivationLicenseKey = "PRO-LICENSE";

    private readonly RunFirstDiagnosticsUseCase _runFirstDiagnostics;
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly CreateManualActivationRequestUseCase _createActivationRequest;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly GenerateSocialPostUseCase _generateSocialPost;
    private readonly IPractitionerProfileStore _profileStore;
    /// <summary>
    /// True from the moment ApplyStartupRoute takes the first-run diagnostics route until StartWork
    /// runs. It is a plain field, so each place that changes it must raise IsNavigationEnabled by
    /// hand, as both of those places do.
    /// </summary>
    private bool _isFirstRunPending;

    protected FortuneShellViewModelBase(
        RunFirstDiagnosticsUseCase runFirstDiagnostics,
        GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense,
        CreateManualActivationRequestUseCase createActivationRequest,
        GetStartupRouteUseCase getStartupRoute,
        AskAiAssistantUseCase askAiAssistant,
        GenerateSocialPostUseCase generateSocialPost,
        IPractitionerProfileStore profileStore,
        IAppStateStore appState,
        ISaveLocationPicker saveLocationPicker)
    {
        _runFirstDiagnostics = runFirstDiagnostics;
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        _createActivationRequest = createActivationRequest;
        _getStartupRoute = getStartupRoute;
        _askAiAssistant = askAiAssistant;
        _generateSocialPost = generateSocialPost;
        _profileStore = profileStore;
        AppState = appState;
        SaveLocationPicker = saveLocationPicker;

        // The field is set directly: OnActivationStateChanged belongs to the derived shell, whose
        // members don't exist yet.
        var status = _getLicenseStatus.Execute();
        _isActivated = status.IsActivated;
        _licenseState = status.Detail;

        // These fields are set directly, so loading the stored values does not run the change
        // hooks, and OnAskPdfLocationEachTimeChanged does not write the value straight back.
        _askPdfLocationEachTime = appState.GetAskPdfLocationEachTime();
        // A missing last folder becomes an empty string, which PdfSaveFolderDisplay turns into the
        // Documents default.
        _pdfSaveFolder = appState.GetLastPdfFolder() ?? "";
        // DesignThemeOptions is a property initializer and is already filled when this runs. The
        // first theme in ReportDesignThemes.All is the starting choice, so that list needs at
        // least one entry.
        _selectedDesignThemeId = DesignThemeOptions[0].Id;
        // The view model's names do not match the profile's. BrandName holds PractitionerName,
        // PractitionerName holds SubName and PractitionerContact holds Domain.
        // SavePractitionerProfile writes them back along the same mapping.
        var profile = _profileStore.Load();
        _brandName = profile.PractitionerName;
        _practitionerName = profile.SubName;
        _practitionerContact = profile.Domain;
    }

    protected IAppStateStore AppState { get; }

    protected ISaveLocationPicker SaveLocationPicker { get; }

    // ---- 状態表示 ----

    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private string? _pdfStatusMessage;

    // ---- ライセンス ----

    /// <summary>認証済みか。ライセンスの状態から読み込み、認証の成功で true になる。</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTrial), nameof(IsLocked), nameof(ProductName), nameof(IsNavigationEnabled))]
    private bool _isActivated;

    [ObservableProperty] private string _licenseState;
    [ObservableProperty] private string _activationRequestCode = "";
    [ObservableProperty] private string _activationTokenInput = "";

    /// <summary>未認証でも体験版として使える状態。</summary>
    public bool IsTrial => !IsActivated && AllowTrialUsage;

    /// <summary>未認証で体験版も許されない状態。認証画面以外は使えない。</summary>
    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    /// <summary>メニューを操作できるか（初回診断中とロック中は不可）。</summary>
    public bool IsNavigationEnabled => !IsLocked && !_isFirstRunPending;

    /// <summary>
    /// ProductName is re-raised each time IsActivated changes, so a derived shell can word it by
    /// activation state.
    /// </summary>
    public abstract string ProductName { get; }

    /// <summary>
    /// With the default false, an unactivated shell is locked rather than trial. The same value is
    /// passed to the startup route query.
    /// </summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>
    /// Both SendChatAsync and GenerateSocialPostAsync are gated by this value. The base default
    /// lets every user reach them.
    /// </summary>
    protected virtual bool IsAiEnabledForUser => true;

    /// <summary>
    /// The generated setter calls this only when the value actually changes, so setting true when
    /// it is already true does not call the derived hook.
    /// </summary>
    partial void OnIsActivatedChanged(bool value) => OnActivationStateChanged();

    protected virtual void OnActivationStateChanged()
    {
    }

    [RelayCommand]
    private void CreateActivationRequest()
    {
        // The request is built from the fixed licence key and the machine and user names joined by
        // a bar.
        var request = _createActivationRequest.Execute(ActivationLicenseKey, Environment.MachineName + "|" + Environment.UserName);
        ActivationRequestCode = request.RequestCode;
        StatusMessage = "認証リクエストコードを作成しました。販売元へお送りください。";
    }

    [RelayCommand]
    private void ActivateLicense()
    {
        if (string.IsNullOrWhiteSpace(ActivationTokenInput))
        {
            StatusMessage = "販売元から届いたライセンスキーを貼り付けてください。";
            return;
        }
        // The pasted token is trimmed before it is checked. LicenseState takes the returned detail
        // on both success and failure.
        var status = _activateLicense.Execute(ActivationTokenInput.Trim());
        LicenseState = status.Detail;
        if (!status.IsActivated)
        {
            StatusMessage = "認証できませんでした: " + status.Detail;
            return;
        }
        // Going through the property raises the dependent notifications and
        // OnActivationStateChanged before the dashboard opens. The token box is cleared only here,
        // so a rejected token stays in the box for correction.
        IsActivated = true;
        ActivationTokenInput = "";
        StatusMessage = "ライセンス認証が完了しました。製品版の機能をご利用いただけます。";
        NavigateToDashboard();
    }

    // ---- 起動と初回診断 ----

    public ObservableCollection<string> DiagnosticsLines { get; } = new();

    /// <summary>
    /// Filled only on the first-run diagnostics route. Otherwise it stays empty.
    /// </summary>
    [ObservableProperty] private string _recommendedAiMode = "";

    /// <summary>
    /// The navigation hooks are called by ApplyStartupRoute, ActivateLicense and StartWork. They
    /// may run the shell's own change hooks, so the shell's members must exist first.
    /// </summary>
    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    /// <summary>
    /// 起動時の画面を決める。経路は診断の実行前に問い合わせる（診断の実行で初回が完了扱いになるため）。
    /// 派生シェルのコンストラクタの最後に呼ぶ。
    /// </summary>
    protected void ApplyStartupRoute()
    {
        // The welcome message goes in before any navigation, so the chat always opens with it.
        // Calling this method a second time would add a second welcome.
        ChatMessages.Add(new ChatMessageItem(AssistantIntroText, false, true));
        // Only the two named routes are handled specially. Any other route goes to the dashboard.
        switch (_getStartupRoute.Execute(AllowTrialUsage))
        {
            case StartupRoute.FirstRunDiagnostics:
                var report = _runFirstDiagnostics.Execute();
                foreach (var line in report.Lines)
                    DiagnosticsLines.Add(line);
                RecommendedAiMode = report.RecommendedAiMode;
                // The flag is set only after the report lines and the AI mode are in place.
                // IsNavigationEnabled is then raised manually because nothing else notifies for a
                // plain field.
                _isFirstRunPending = true;
                OnPropertyChanged(nameof(IsNavigationEnabled));
                NavigateToDiagnostics();
                break;
            case StartupRoute.Activation:
                NavigateToActivation();
                break;
            default:
                NavigateToDashboard();
                break;
        }
    }

    [RelayCommand]
    private void StartWork()
    {
        // Ends the first-run state, so the menu is enabled again unless the shell is locked.
        _isFirstRunPending = false;
        OnPropertyChanged(nameof(IsNavigationEnabled));
        NavigateToDashboard();
    }

    // ---- AIアシスタント ----

    public abstract string AssistantIntroText { get; }

    public abstract string AssistantInputPlaceholder { get; }

    public ObservableCollection<ChatMessageItem> ChatMessages { get; } = new();

    [ObservableProperty] private string _chatInput = "";

    /// <summary>
    /// The question is passed in, so the system prompt can be shaped per question.
    /// </summary>
    protected abstract string BuildAssistantSystemPrompt(string question);

    [RelayCommand]
    private async Task SendChatAsync()
    {
        // Blank or whitespace input returns here without clearing the box.
        var question = ChatInput.Trim();
        if (question.Length == 0) return;
        // The question is shown and the box is cleared before the gate check, so a user without AI
        // access still sees the question followed by the notice.
        ChatMessages.Add(new ChatMessageItem(question, true, false));
        ChatInput = "";
        if (!IsAiEnabledForUser)
        {
            ChatMessages.Add(new ChatMessageItem("AIアシスタントは製品版の機能です。ライセンス認証後にご利用いただけます。", false, false));
            return;
        }
        try
        {
            // Any exception, whether from building the prompt or from the assistant call, becomes
            // a chat reply carrying its message. Nothing is rethrown.
            var answer = await _askAiAssistant.ExecuteAsync(question, BuildAssistantSystemPrompt(question));
            ChatMessages.Add(new ChatMessageItem(answer, false, false));
        }
        catch (Exception ex)
        {
            ChatMessages.Add(new ChatMessageItem("回答を作成できませんでした: " + ex.Message, false, false));
        }
    }

    // ---- SNS投稿下書き ----

    [ObservableProperty] private string _socialPostDraftText = "";
    [ObservableProperty] private string _socialPostStatus = "";

    /// <summary>投稿の材料。null は命式が未計算。</summary>
    protected abstract string? BuildSocialPostTopicSummary();

    protected virtual IReadOnlyList<string>? SocialPostHashtagSeeds => null;

    /// <summary>下書きに出してはいけない語（鑑定対象者の氏名など）。</summary>
    protected virtual IReadOnlyList<string>? SocialPostForbiddenTerms => null;

    [RelayCommand]
    private async Task GenerateSocialPostAsync()
    {
        if (!IsAiEnabledForUser)
        {
            SocialPostStatus = "SNS投稿下書きは製品版の機能です。ライセンス認証後にご利用いただけます。";
            return;
        }
        try
        {
            // The summary may be null when no chart has been calculated, and it is passed on
            // unchecked, along with the optional hashtag seeds and forbidden terms.
            var draft = await _generateSocialPost.ExecuteAsync(BuildSocialPostTopicSummary(), SocialPostHashtagSeeds, SocialPostForbiddenTerms);
            SocialPostDraftText = draft.Text;
            // The status line shows the draft's Mode text.
            SocialPostStatus = draft.Mode;
        }
        catch (Exception ex)
        {
            // On failure the previous draft text is left as it was.
            SocialPostStatus = "下書きを作成できませんでした: " + ex.Message;
        }
    }

    // ---- PDFの保存先とデザイン ----

    protected abstract string DocumentsFolderName { get; }

    /// <summary>標準のPDFデザイン（ReportDesignThemes の基本テーマ）。</summary>
    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; } =
        ReportDesignThemes.All.Select(t => new ReportDesignThemeInfo(t.Id, t.DisplayName)).ToList();

    [ObservableProperty] private string? _selectedDesignThemeId;

    partial void OnSelectedDesignThemeIdChanged(string? value) => OnDesignThemeChanged();

    protected virtual void OnDesignThemeChanged()
    {
    }

    /// <summary>作成のたびに保存先を選ぶか。</summary>
    [ObservableProperty] private bool _askPdfLocationEachTime;

    /// <summary>
    /// Each change is saved at once. The constructor's direct field write does not reach this hook.
    /// </summary>
    partial void OnAskPdfLocationEachTimeChanged(bool value) => AppState.SetAskPdfLocationEachTime(value);

    /// <summary>PDFの保存先。空なら既定（ドキュメント\DocumentsFolderName）。</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PdfSaveFolderDisplay))]
    private string _pdfSaveFolder;

    /// <summary>
    /// A blank or whitespace folder shows as the DocumentsFolderName subfolder of the user's
    /// Documents folder. Any other value is shown as stored.
    /// </summary>
    public string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName)
        : PdfSaveFolder;

    [RelayCommand]
    private void ChangePdfSaveFolder()
    {
        // The picker starts at the folder currently shown. A null result means nothing was chosen,
        // and nothing changes.
        var chosen = SaveLocationPicker.PickFolder("PDFの既定の保存先を選択", PdfSaveFolderDisplay);
        if (chosen is null) return;
        // The choice is kept both in memory and in the app state store, so it survives a restart.
        PdfSaveFolder = chosen;
        AppState.SetLastPdfFolder(chosen);
        StatusMessage = "PDFの保存先を変更しました。";
    }

    // ---- 鑑定士プロフィール ----

    protected abstract PractitionerProfile DefaultProfile { get; }

    /// <summary>屋号（鑑定書の名義）。</summary>
    [ObservableProperty] private string _brandName;
    [ObservableProperty] private string _practitionerName;
    [ObservableProperty] private string _practitionerContact;

    /// <summary>保存済みのプロフィール。未保存なら既定。</summary>
    protected PractitionerProfile CurrentProfile() => _profileStore.Load();

    [RelayCommand]
    private void SavePractitionerProfile()
    {
        // The stored profile is loaded and only three of its fields are replaced, so its other
        // fields are kept. A blank BrandName saves the default name, though BrandName itself stays
        // blank on screen. The other two fields are trimmed and may be saved empty.
        _profileStore.Save(CurrentProfile() with
        {
            PractitionerName = string.IsNullOrWhiteSpace(BrandName) ? DefaultProfile.PractitionerName : BrandName.Trim(),
            SubName = PractitionerName.Trim(),
            Domain = PractitionerContact.Trim(),
        });
        StatusMessage = "鑑定士プロフィールを保存しました。";
    }
}
