/*
 * Acts as the main screen's view model: it reacts to selection changes, runs the client, rule-set,
 * reading and compatibility commands, and reports every outcome through StatusMessage or a dialog.
 * Changing the selected client, rule set or intake fields feeds RecomputeChart, and the customer
 * search rebuilds the visible page from the in-memory client list. Readings and previews compute
 * the chart on a background task. Each holds its own cancellation source, so a newer request
 * cancels the older one, and only the newest run may clear shared state. Screen changes pass
 * through the lock check and AppScreenPolicy before titles and the nav selection are synced.
 */
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Dtos;
using SanmeigakuPro.Application.Interpretation;
using SanmeigakuPro.Application.Reading;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Calendar;
using SanmeigakuPro.Presentation.Dialogs;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    [ObservableProperty]
    private bool _batchIncludeDiff;

    [ObservableProperty]
    private bool _batchIncludeMonthly;

    /// <summary>
    /// Taken from the UTC clock, so close to midnight on New Year's Eve it can differ from the
    /// local year.
    /// </summary>
    [ObservableProperty]
    private string _batchYearText = DateTimeOffset.UtcNow.Year.ToString();

    [ObservableProperty]
    private string _batchExportStatus = "PDF生成対象を選んでください。";

    /// <summary>
    /// The local date, written in the same yyyy-MM-dd form that the intake date parsing elsewhere
    /// in this class expects.
    /// </summary>
    [ObservableProperty]
    private string _prepSheetDateText = DateTimeOffset.Now.Date.ToString("yyyy-MM-dd");

    [ObservableProperty]
    private string _prepSheetStatus = "入力日を指定して候補を確認してください。";

    [ObservableProperty]
    private string _mailPackCategoryId = string.Empty;

    [ObservableProperty]
    private int _mailPackTargetChars;

    [ObservableProperty]
    private string _mailPackAddressee = string.Empty;

    [ObservableProperty]
    private string? _mailPackDraftText;

    [ObservableProperty]
    private int _mailPackCharCount;

    [ObservableProperty]
    private string _mailPackStatus = string.Empty;

    [ObservableProperty]
    private string _mailTemplateGreeting = string.Empty;

    [ObservableProperty]
    private string _mailTemplateClosing = string.Empty;

    [ObservableProperty]
    private string _mailTemplateDisclaimer = string.Empty;

    [ObservableProperty]
    private string _mailTemplateStatus = string.Empty;

    // === Lecturer kit state ===
    [ObservableProperty]
    private string _lecturerKitBirthText = string.Empty;

    [ObservableProperty]
    private string _lecturerKitGenderText = string.Empty;

    [ObservableProperty]
    private string _lecturerKitScopeLabel = "四柱推命×講演(Core)";

    [ObservableProperty]
    private string _lecturerKitLevelLabel = "入門坐学";

    [ObservableProperty]
    private string _lecturerKitStatus = "生年月日と性別を入力して命式を再集計してください。";


    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        if (SelectedCustomer is null)
        {
            return;
        }

        try
        {
            // The archive goes into an "archives" folder under the app data directory, and the
            // archive call gets the connection, the client id and this root.
            var archiveRoot = Path.Combine(TxtEnvironment.AppDataDirectory(), "archives");
            var result = DataSafety.ArchiveSelectedCustomerScoped(Connection, SelectedCustomer.CustomerId, archiveRoot);
            StatusMessage = $"顧客を削除しました。監査保存: {result.ArchiveDirectory}";
            // The search filters only the in-memory list, so the archived client leaves it first.
            _allCustomers.Remove(SelectedCustomer);
            // Re-running the search resets to page 1 and reselects the first client on it, because
            // the removed client can no longer be the selection.
            SearchCustomers();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客削除に失敗しました。";
            // The dialog task is discarded, so the command returns at once and the status line
            // shows the failure.
            _ = DialogService.ShowAsync("顧客削除", ex.Message);
        }
    }

    [RelayCommand]
    private void UpdateSelectedCustomer()
    {
        if (SelectedCustomer is null)
        {
            StatusMessage = "編集する顧客を選択してください。";
            return;
        }

        try
        {
            var customerId = SelectedCustomer.CustomerId;
            var name = IntakeDisplayName.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                StatusMessage = "顧客名を入力してください。";
                return;
            }

            // The parse is exact and culture-invariant. "1990-04-05" passes, while "1990-4-5" and
            // "1990/04/05" fail and leave the stored record untouched.
            if (!DateOnly.TryParseExact(
                    IntakeBirthDateText.Trim(),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var birthDate))
            {
                StatusMessage = "生年月日は yyyy-MM-dd 形式で入力してください。";
                return;
            }

            var installationId = installationIdProvider.Value;
            // The record keeps the selected client's id. A blank gender becomes "other", and a
            // blank rule-set selection falls back to a fixed default id.
            var customer = new CustomerRecord(
                CustomerId: CustomerId.From(customerId),
                InstallationId: installationId,
                DisplayName: name,
                BirthDate: birthDate,
                Gender: string.IsNullOrWhiteSpace(IntakeGenderText) ? "other" : IntakeGenderText.Trim(),
                PrimaryRuleSetId: string.IsNullOrWhiteSpace(SelectedRuleSetId) ? "souha-core@1.0.0" : SelectedRuleSetId,
                Memo: string.Empty,
                ConsentStatus: "not-required",
                LastConsultedAtUtc: null);

            var customerRepository = new CustomerRepository(Connection);
            customerRepository.UpdateCustomer(customer);

            StatusMessage = $"顧客を更新しました: {name}";
            // Passing the id reselects the edited client if it is on the current page. Otherwise
            // the first client on that page is selected.
            SearchCustomers(customerId);
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客更新に失敗しました。";
            _ = DialogService.ShowAsync("顧客更新", ex.Message);
        }
    }

    [RelayCommand]
    private void SearchCustomers()
        => SearchCustomers(selectedCustomerId: null, resetPage: true);

    /// <summary>
    /// Raises a change notice for the CustomerList property itself, in addition to the collection's
    /// own add and clear events.
    /// </summary>
    private void BumpCustomerList()
        => OnPropertyChanged(nameof(CustomerList));

    /// <summary>
    /// Works only on the in-memory _allCustomers list; nothing is reloaded from the database here.
    /// The search text is trimmed and matched case-insensitively as a substring of name, birth date
    /// text, rule set or status.
    /// </summary>
    private void SearchCustomers(long? selectedCustomerId, bool resetPage = false)
    {
        if (resetPage)
        {
            CustomerPage = 1;
        }

        var normalized = CustomerSearchText.Trim();
        var filtered = string.IsNullOrWhiteSpace(normalized)
            ? _allCustomers
            : _allCustomers.Where(customer =>
                    customer.DisplayName.Contains(normalized, StringComparison.OrdinalIgnoreCase)
                    || customer.BirthDateText.Contains(normalized, StringComparison.OrdinalIgnoreCase)
                    || customer.RuleSet.Contains(normalized, StringComparison.OrdinalIgnoreCase)
                    || customer.Status.Contains(normalized, StringComparison.OrdinalIgnoreCase))
                .ToList();

        var totalCustomers = filtered.Count;
        // Page count = ceiling(total / page size), with a minimum of 1. For example, 45 matches
        // with a page size of 20 gives ceil(2.25) = 3 pages, and 0 matches still gives 1 page.
        CustomerTotalPages = Math.Max(1, (int)Math.Ceiling(totalCustomers / (double)CustomerPageSize));
        // The clamp is what keeps the paging commands in range. With 3 pages, going to page 4 or
        // page 0 lands back on 3 or 1.
        CustomerPage = Math.Clamp(CustomerPage, 1, CustomerTotalPages);

        var pageItems = filtered
            .Skip((CustomerPage - 1) * CustomerPageSize)
            .Take(CustomerPageSize)
            .ToList();

        // The wanted client is looked up only within the current page, so an id on another page is
        // not found here.
        var selected = selectedCustomerId is null
            ? null
            : pageItems.FirstOrDefault(item => item.CustomerId == selectedCustomerId.Value);
        // The selection is cleared before the list is emptied, so the old selection never points
        // at an item that is no longer listed. This also runs the client change handler once with
        // null.
        SelectedCustomer = null;
        CustomerList.Clear();
        foreach (var customer in pageItems)
        {
            CustomerList.Add(customer);
        }

        // Falls back to the first row on the page, or to null when the page is empty.
        SelectedCustomer = selected ?? CustomerList.FirstOrDefault();
        // The page commands are told to re-check whether they can run, because CustomerPage and
        // CustomerTotalPages may have changed.
        PreviousCustomerPageCommand.NotifyCanExecuteChanged();
        NextCustomerPageCommand.NotifyCanExecuteChanged();
        BumpCustomerList();
    }

    [RelayCommand]
    private void PreviousCustomerPage()
    {
        // No bound is checked here. The SearchCustomers call right after clamps the page into
        // range.
        CustomerPage--;
        SearchCustomers(selectedCustomerId: null);
    }

    [RelayCommand]
    private void NextCustomerPage()
    {
        CustomerPage++;
        SearchCustomers(selectedCustomerId: null);
    }

    [RelayCommand]
    private void Navigate(AppScreen target)
    {
        if (!AppScreenPolicy.IsAllowed(target))
        {
            NavigateToDashboard();
            return;
        }

        // The status text is chosen from the screen actually set, after the policy check. Screens
        // without their own text get the general message.
        SelectedScreen = target;
        StatusMessage = SelectedScreen switch
        {
            AppScreen.Dashboard      => "新UIのダッシュボードです。タスクのチェックは保存しません。",
            AppScreen.RuleSetLoad    => "外部ルールセットを読み込んでテスト・活性化・改定記録まで操作できます。",
            AppScreen.PrepSheet      => "顧客は要求時点の reading 権限を固定して鑑定に進みます（プロ／無料の鑑定制限を解除）。",
            AppScreen.intake2026     => "顧客は要求時点の reading 権限を固定して鑑定に進みます（先行顧客10件500円相当の導線例）。",
            AppScreen.LectureManagement => "講演管理: ローカル予約カードを一覧・CSV出力・Upcoming通知できます（見込み料金は自律予約しません）。",
            _                        => "顧客選択から鑑定文まで新UIで操作できます。"
        };
    }

    [RelayCommand]
    private void SaveUserRuleSet()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(UserRuleSetDisplayName))
            {
                StatusMessage = "ルールセット名を入力してください。";
                return;
            }

            if (string.IsNullOrWhiteSpace(UserRuleSetScope))
            {
                StatusMessage = "対象を入力してください。";
                return;
            }

            // Parsed with the current culture, since no format provider is passed. Only values
            // from 365 to 367, ends included, are accepted.
            if (!double.TryParse(UserRuleSetTraditionalYearLength, out var traditionalYearLength)
                || traditionalYearLength is < 365 or > 367)
            {
                StatusMessage = "年切替は 365～367 の範囲で入力してください。";
                return;
            }

            // The hour must be 0 to 23 and the DST offset −240 to 240 minutes. A value that does
            // not parse is rejected in the same way as one out of range.
            if (!int.TryParse(UserRuleSetIntakeStartHour, out var intakeStartHour) || intakeStartHour is < 0 or > 23)
            {
                StatusMessage = "子平見直し開始時刻は 0～23 の範囲で入力してください。";
                return;
            }

            if (!int.TryParse(UserRuleSetDstOffsetMinutes, out var dstOffsetMinutes) || dstOffsetMinutes is < -240 or > 240)
            {
                StatusMessage = "DSTオフセットは -240～240 の分で入力してください。";
                return;
            }

            // The id is the display-name slug plus a fixed "@1.0.0" suffix. Saving again under the
            // same display name therefore produces the same id.
            var ruleSetId = $"{UserRuleSetIdSlug(UserRuleSetDisplayName)}@1.0.0";
            _ = CustomRuleSetStore.Save(new CustomRuleSetRequest(
                ruleSetId,
                UserRuleSetDisplayName.Trim(),
                UserRuleSetScope.Trim(),
                UserRuleSetShenshaPreset.Trim(),
                UserRuleSetEquationOfTimeCorrection,
                traditionalYearLength,
                UserRuleSetKanshiChangeRule.Trim(),
                intakeStartHour,
                UserRuleSetIntakeStartMinute,
                dstOffsetMinutes,
                UserRuleSetCourtesyYearMode.Trim(),
                UserRuleSetLeapYearMode.Trim(),
                UserRuleSetOldToGregorianMode.Trim(),
                UserRuleSetOldDateConstitution.Trim(),
                installationIdProvider.Value,
                UserRuleSetTimezone.Trim()));
            // Selecting the new id runs the rule-set change handler, which recomputes the chart.
            // The rule-set lists are then reloaded so they include the saved entry.
            SelectedRuleSetId = ruleSetId;
            LoadRuleSets();
            RefreshUserRuleSetList();
            StatusMessage = "ユーザールールセットを保存しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = $"ユーザールールセット保存に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void ConvertOldToGregorian()
    {
        try
        {
            // On failure, the previous conversion result stays on screen and only the status line
            // reports the error.
            var result = OldDateConversionService.Convert(OldCommonEra, GregorianCommonEra);
            OldDateConversionResult = $"新暦日数 {result.GregorianDateNumber}";
        }
        catch (Exception ex)
        {
            StatusMessage = $"旧暦変換に失敗しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        try
        {
            var name = IntakeDisplayName.Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                StatusMessage = "顧客名を入力してください。";
                return;
            }

            if (!DateOnly.TryParseExact(
                    IntakeBirthDateText.Trim(),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out var birthDate))
            {
                StatusMessage = "生年月日は yyyy-MM-dd 形式で入力してください。";
                return;
            }

            var installationId = installationIdProvider.Value;
            // A new id is generated for the record. The other defaults match
            // UpdateSelectedCustomer: gender "other", the fixed fallback rule set, an empty memo
            // and no consultation time.
            var customer = new CustomerRecord(
                CustomerId: CustomerId.New(),
                InstallationId: installationId,
                DisplayName: name,
                BirthDate: birthDate,
                Gender: string.IsNullOrWhiteSpace(IntakeGenderText) ? "other" : IntakeGenderText.Trim(),
                PrimaryRuleSetId: string.IsNullOrWhiteSpace(SelectedRuleSetId) ? "souha-core@1.0.0" : SelectedRuleSetId,
                Memo: string.Empty,
                ConsentStatus: "not-required",
                LastConsultedAtUtc: null);

            var customerRepository = new CustomerRepository(Connection);
            customerRepository.InsertCustomer(customer);

            StatusMessage = $"顧客を登録しました: {name}";
            // The search box is cleared before this search, so the new client is not filtered out.
            CustomerSearchText = string.Empty;
            SearchCustomers(customer.CustomerId.Value);

            // The practice-ops refresh runs in the background while the confirmation modal is
            // shown.
            _ = RefreshPracticeOpsAsync();
            ShowModalInfo(
                "顧客を登録しました",
                $"次に「連続鑑定」または「顧客詳細」から「鑑定履歴から再鑑定」を使えます。{Environment.NewLine}{Environment.NewLine}{StatusMessage}");
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客登録に失敗しました。";
            _ = DialogService.ShowAsync("顧客登録", ex.Message);
        }
    }

    [RelayCommand]
    private Task ExecuteReadingAsync()
        => ExecuteReadingAsync(promptForContinuation: true);

    private async Task ExecuteReadingAsync(bool promptForContinuation)
    {
        // Input validation comes first, so the recent-visit prompt is never shown for a request
        // that cannot run.
        if (!CanExecuteReading())
        {
            StatusMessage = "鑑定を開始できません。生年月日はyyyy-MM-dd形式、生半可は時刻、性別は列挙値で入力してください。";
            return;
        }

        // The continuation prompt appears only when the caller asks for it and the selected
        // client's last consultation falls within StoredVisit.ReconfirmationWindow of the current
        // local time.
        if (promptForContinuation
            && SelectedCustomer is { LastConsultationAt: { } last }
            && DateTimeOffset.Now - last.ToLocalTime() <= StoredVisit.ReconfirmationWindow)
        {
            var decision = await DialogService.ChooseAsync(
                "直近鑑定の確認",
                $"この顧客は {last.ToLocalTime():yyyy-MM-dd HH:mm} に鑑定済みです。\n同じ内容のまま次のショット（パート2）へ進めますか？\nキャンセルで最初から見直し。",
                "次のショットへ進む",
                "最初から見直す");
            // Any choice other than the primary one, including closing the dialog, sends the user
            // to the prep sheet and stops the reading.
            if (decision != DialogDecision.Primary)
            {
                SelectedScreen = AppScreen.PrepSheet;
                StatusMessage = "直近鑑定を確認しました。内容を見直して再度実行してください。";
                return;
            }
        }

        // The license is checked after the prompt, so a client can still be sent to the prep sheet
        // without an activated reading feature.
        if (CurrentLicenseState is null || !CurrentLicenseState.IsAllowed(Feature.Reading))
        {
            StatusMessage = "鑑定を実行するにはActivationが必要です。";
            return;
        }

        var customerId = SelectedCustomer?.CustomerId;
        // With no client selected, the request carries customer id 0.
        var initialRequest = new PreviewRequest(RuleSetIdOrDefault(), customerId ?? 0);
        // Cancelling the previous source makes any reading still running drop its result. The new
        // source becomes the current one before any awaits, so a later call can cancel this run in
        // the same way.
        _readingCancellation?.Cancel();
        var cancellation = new CancellationTokenSource();
        _readingCancellation = cancellation;
        _readingPreviewRequest = initialRequest;
        IsBusy = true;

        try
        {
            var chart = await Task.Run(
                () => BackgroundPipeline.ComputeChart(
                    Connection,
                    initialRequest.RuleSetId,
                    initialRequest.CustomerId,
                    cancellation.Token),
                cancellation.Token);
            // The background task may finish even after its token was cancelled. This check keeps
            // a superseded result from being applied.
            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            // The chart is applied before history is recorded and the input is imported, so both
            // work from the same chart result.
            ApplyChartResult(chart);
            RecordReadingHistory(chart);

            if (chart.InputSnapshot.CustomerId is { } opened)
            {
                TerminalOpenImportService.ImportLoadedInput(
                    opened,
                    chart.InputSnapshot,
                    Connection);
            }

            CurrentReadingDocument = BuildGatedReadingDocument("鑑定文はまだ作成していません。");
            StatusMessage = $"鑑定文を生成しました: {RuleSetIdOrDefault()}";

            RefreshReadingHistory();
            _ = RefreshPracticeOpsAsync();
            IncrementDailySummary("telnono_reading_completed");
            // The touch happens only when the chart's input snapshot carries a client id, and it
            // passes that id with the snapshot's time zone.
            if (chart.InputSnapshot.CustomerId is { } consulted)
            {
                ActivationOrchestratorAccessor.Touch(consulted, chart.InputSnapshot.TimeZoneId);
            }

            ShowModalInfo(
                "鑑定結果作成",
                "定型文の鑑定文を生成しました。FollowUpCenter はNovember WP-11 待ちのため未導入。広域営業・自律送信は行いません。必ず人の判断で確認してください。");
        }
        catch (OperationCanceledException)
        {
            // Superseded executions must not overwrite state belonging to the newer input.
        }
        finally
        {
            // Only the run that still owns the current source clears it and turns IsBusy off. A
            // superseded run leaves the busy state to the newer run. Each run always disposes its
            // own source.
            if (ReferenceEquals(_readingCancellation, cancellation))
            {
                _readingPreviewRequest = null;
                _readingCancellation = null;
                IsBusy = false;
            }

            cancellation.Dispose();
        }
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        // Runs synchronously with no try/catch, so any error from the compatibility service
        // reaches the command unhandled. The status line and partner follow-up are updated only on
        // success.
        CurrentReadingDocument = CompatibilityService.ExecuteReadingDocument(
            PartnerDisplayName,
            PartnerBirthDate,
            PartnerBirthTime,
            PartnerGender,
            CompatibilityScale,
            RuleSetIdOrDefault());
        StatusMessage = "相性鑑定を実行しました。";
        RefreshPartnerFollowUp();
    }

    [RelayCommand]
    private async Task RefreshPreviewAsync(string? source)
    {
        // Follows the same cancel-the-previous-run pattern as ExecuteReadingAsync, but uses its
        // own source field and does not touch IsBusy. A preview and a reading can therefore run at
        // the same time.
        var customerId = SelectedCustomer?.CustomerId ?? 0;
        var request = new PreviewRequest(RuleSetIdOrDefault(), customerId);
        _previewCancellation?.Cancel();
        var cancellation = new CancellationTokenSource();
        _previewCancellation = cancellation;

        try
        {
            var chart = await Task.Run(() => BackgroundPipeline.ComputeChart(
                Connection,
                request.RuleSetId,
                request.CustomerId,
                cancellation.Token), cancellation.Token);

            if (cancellation.IsCancellationRequested)
            {
                return;
            }

            ApplyChartResult(chart);
            // The source argument only labels the status message and does not change the
            // computation.
            StatusMessage = $"命式を再集計しました: {request.RuleSetId} from {source}";
        }
        catch (OperationCanceledException)
        {
            // Latest preview requests own the atomic chart snapshot.
        }
        finally
        {
            if (ReferenceEquals(_previewCancellation, cancellation))
            {
                _previewCancellation = null;
            }

            cancellation.Dispose();
        }
    }

    /// <summary>
    /// Used by the reading, preview and compatibility paths. Its fallback id is not the one used
    /// when client records are saved.
    /// </summary>
    private string RuleSetIdOrDefault()
        => string.IsNullOrWhiteSpace(SelectedRuleSetId)
            ? "default-pillars-v20.0.0"
            : SelectedRuleSetId;
}
