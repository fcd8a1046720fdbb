/*
 * Premium exports, the change report, appointment management, text polishing and date tools for
 * the shell all run from this file, and the export commands share one shape. Each export checks
 * the premium edition, then the finished chart in LastChart, then its own text inputs, and only
 * then asks for a folder; a null folder means the user cancelled. It then packs the screen state
 * into a request record, runs the exporter on a thread-pool thread, and puts the result's message
 * and path into a status property; any exception is shown as text. The change report keeps its
 * start date and its has-prior flag in two fields, which ResolveDiffReportBasis sets and which
 * both the list refresh and the PDF export read. The appointment commands reload Appointments
 * through LoadPractice after each write and then find the selection again by its id.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.Services;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Checks run in order: premium edition, then a finished chart, then the folder picker, so the
    /// dialog opens only when an export can run. The status reports how many images the exporter
    /// returned, followed by the folder.
    /// </summary>
    [RelayCommand]
    private async Task ExportSnsWeekAsync()
    {
        if (!AppEdition.IsPremium) { SnsStatusMessage = "SNS投稿素材スタジオはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { SnsStatusMessage = "先に鑑定を実行してください。"; return; }
        var outputDirectory = ResolveProToolsPdfOutputDirectory("SNS投稿素材PNG（1週間ぶん）の保存先を選択");
        if (outputDirectory is null) { SnsStatusMessage = "出力をキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            // The request captures the studio's template, date, size, colour theme and the current
            // profile at the moment of the click.
            var request = new SnsCardExportRequest(SnsStudio.SelectedTemplate, LastChart,
                SnsStudio.SelectedDate, SnsStudio.SelectedSize, SnsStudio.SelectedColorTheme, CurrentProfile(), outputDirectory);
            // The exporter runs on a thread-pool thread so the window stays responsive while the
            // images are written.
            var results = await Task.Run(() => _snsCardImageExporter.ExportWeek(request));
            SnsStatusMessage = $"{results.Count}枚出力しました。\n{outputDirectory}";
        }
        catch (Exception ex)
        {
            SnsStatusMessage = $"SNS投稿素材の一括出力でエラーが発生しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ExportTakujitsuPdfAsync()
    {
        if (!AppEdition.IsPremium) { base.PdfStatusMessage = "目的別択日レポートPDFはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { base.PdfStatusMessage = "PDFは鑑定実行後に作成できます。"; return; }

        // Splitting on '/', '-' or '.' accepts forms such as 2026/07/01, 2026-7-1 or 2026.07.01.
        // Parts beyond the third are ignored, so "2026/07/01/x" still gives 2026, 7 and 1.
        var parts = TakujitsuFromText.Split(['/', '-', '.']);
        if (parts.Length < 3 || !int.TryParse(parts[0], out var y) || !int.TryParse(parts[1], out var m) || !int.TryParse(parts[2], out var d))
        {
            base.PdfStatusMessage = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        DateOnly fromDate;
        // The DateOnly constructor throws ArgumentOutOfRangeException for combinations that do not
        // exist, such as 2026/02/30 or month 13, and that case becomes its own message.
        try { fromDate = new DateOnly(y, m, d); }
        catch (ArgumentOutOfRangeException) { base.PdfStatusMessage = "存在しない日付です。"; return; }

        // Text that is not an integer falls back to 30 days. Unlike the calendar export, no
        // minimum is applied here.
        var days = int.TryParse(TakujitsuDaysText.Trim(), out var parsedDays) ? parsedDays : 30;
        var outputDirectory = ResolveProToolsPdfOutputDirectory("目的別択日レポートPDFの保存先を選択");
        if (outputDirectory is null) { base.PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            var request = new TakujitsuReportPdfRequest(LastChart.Input.DisplayName, TakujitsuSelectedPurpose,
                fromDate, days, LastChart, outputDirectory, CurrentProfile(), base.IsTrial, base.SelectedDesignThemeId);
            var result = await Task.Run(() => _takujitsuPdfExporter.Export(request));
            // The result message goes both to the PDF status area and to the general status bar,
            // and the output path is added only in the PDF area.
            base.PdfStatusMessage = $"{result.Message}\n{result.OutputPath}";
            base.StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            base.PdfStatusMessage = $"目的別択日レポートPDFの作成でエラーが発生しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ExportKaiunTechoPdfAsync()
    {
        if (!AppEdition.IsPremium) { base.PdfStatusMessage = "年間開運手帳PDFはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { base.PdfStatusMessage = "PDFは鑑定実行後に作成できます。"; return; }
        if (!int.TryParse(KaiunTechoYearText.Trim(), out var year)) { base.PdfStatusMessage = "年は西暦4桁の数字で入力してください。"; return; }
        // The year range is checked before the folder dialog, so an unsupported year such as 2100
        // never opens the picker.
        if (year < 1901 || year > 2099) { base.PdfStatusMessage = "年間開運手帳は1901〜2099年に対応しています。"; return; }

        var outputDirectory = ResolveProToolsPdfOutputDirectory("年間開運手帳PDFの保存先を選択");
        if (outputDirectory is null) { base.PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            var chart = LastChart;
            // The rows for the previous year come first, followed by the rows for the requested
            // year. For 2026 the list holds 2025's rows and then 2026's.
            var monthlyRows = _engine.BuildMonthlyFortunes(chart, year - 1).Concat(_engine.BuildMonthlyFortunes(chart, year)).ToList();
            // Only the first entry returned for the requested year is passed on as the annual row.
            var annualRow = _engine.BuildAnnualFortuneRange(chart, year, 1)[0];
            var calendarSvgs = new List<string>(12);
            // The twelve month calendars, January through December, are built as SVG strings on
            // the calling thread before the export starts. Each uses the chart's VoidLabel for
            // marking.
            for (var month = 1; month <= 12; month++)
            {
                var days = AuspiciousDayCalculator.ForMonth(chart, year, month);
                calendarSvgs.Add(ChartSvgBuilder.DayCalendarSvg(days, year, month, chart.Profile.VoidLabel));
            }

            var request = new KaiunTechoPdfRequest(chart.Input.DisplayName, year, chart, monthlyRows, annualRow, calendarSvgs, outputDirectory, CurrentProfile(), base.IsTrial, base.SelectedDesignThemeId);
            // Only the PDF writing itself moves to the background; the chart data and calendars
            // are already prepared at this point.
            var result = await Task.Run(() => _kaiunTechoPdfExporter.Export(request));
            base.PdfStatusMessage = $"{result.Message}\n{result.OutputPath}";
            base.StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            base.PdfStatusMessage = $"年間開運手帳PDFの作成でエラーが発生しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task ExportMonthlyDeepReportPdfAsync()
    {
        if (!AppEdition.IsPremium) { MonthlyDeepReportStatus = "月運深掘りレポートPDFはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { MonthlyDeepReportStatus = "PDFは鑑定実行後に作成できます。"; return; }
        if (!int.TryParse(MonthlyDeepReportYearText.Trim(), out var year)) { MonthlyDeepReportStatus = "年は西暦4桁の数字で入力してください。"; return; }
        if (year < 1901 || year > 2099) { MonthlyDeepReportStatus = "月運深掘りレポートは1901〜2099年に対応しています。"; return; }

        var outputDirectory = ResolveProToolsPdfOutputDirectory("月運深掘りレポートPDFの保存先を選択");
        if (outputDirectory is null) { MonthlyDeepReportStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            var chart = LastChart;
            // This uses the same two-year row layout as the yearly planner, but without the annual
            // row or the calendars.
            var monthlyRows = _engine.BuildMonthlyFortunes(chart, year - 1).Concat(_engine.BuildMonthlyFortunes(chart, year)).ToList();
            var request = new MonthlyDeepReportPdfRequest(chart.Input.DisplayName, year, chart, monthlyRows, outputDirectory, CurrentProfile(), base.IsTrial, base.SelectedDesignThemeId);
            var result = await Task.Run(() => _monthlyDeepReportPdfExporter.Export(request));
            MonthlyDeepReportStatus = $"{result.Message}\n{result.OutputPath}";
            base.StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            MonthlyDeepReportStatus = $"月運深掘りレポートPDFの作成でエラーが発生しました: {ex.Message}";
        }
    }

    /// <summary>差分レポート：基準日から今日までの変わり目の一覧。</summary>
    public ObservableCollection<ChangeEvent> DiffReportSinceEvents { get; } = new();

    /// <summary>差分レポート：今日から6か月先までの変わり目予定の一覧。</summary>
    public ObservableCollection<ChangeEvent> DiffReportUpcomingEvents { get; } = new();

    /// <summary>基準日（手動指定または前回鑑定日）から今日までの変わり目と、今後6か月の予定を再計算して並べる
    /// （鑑定履歴が見つからない場合は今日基準の今後の予定だけを並べる）。</summary>
    [RelayCommand]
    private void RefreshDiffReport()
    {
        // Both lists are cleared before the checks. A refused refresh therefore shows empty lists
        // rather than events left over from an earlier customer.
        DiffReportSinceEvents.Clear();
        DiffReportUpcomingEvents.Clear();

        if (!AppEdition.IsPremium) { DiffReportStatus = "差分レポートはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { DiffReportStatus = "差分レポートは鑑定実行後に表示できます。"; return; }
        if (SelectedCustomer is null) { DiffReportStatus = "差分レポートを表示する顧客を選択してください。"; return; }

        // This sets _diffReportResolvedFromDate and _diffReportResolvedHasPrior, which the code
        // below reads, as does the PDF export.
        ResolveDiffReportBasis();

        var chart = LastChart;
        // Today comes from the local clock. It ends the "since" range and starts the upcoming
        // range.
        var today = DateOnly.FromDateTime(DateTime.Now);

        // 「今後の変化予定」は常に今日から6か月先までを見る。
        if (_diffReportResolvedHasPrior)
        {
            // The "since" list is filled only when a real basis date exists. Without one it stays
            // empty.
            foreach (var item in FortuneChangeTimelineBuilder.Build(_engine, _solarTerms, chart, _diffReportResolvedFromDate, today))
                DiffReportSinceEvents.Add(item);
        }

        // AddMonths keeps the end date valid by clamping the day, so from 2025/08/31 the range
        // ends on 2026/02/28.
        foreach (var item in FortuneChangeTimelineBuilder.Build(_engine, _solarTerms, chart, today, today.AddMonths(6)))
            DiffReportUpcomingEvents.Add(item);

        DiffReportStatus = _diffReportResolvedHasPrior
            ? $"{SelectedCustomer.DisplayName} 様：前回鑑定（{_diffReportResolvedFromDate:yyyy/MM/dd}）から今日までの変わり目 {DiffReportSinceEvents.Count} 件／今後6か月の予定 {DiffReportUpcomingEvents.Count} 件。"
            : $"{SelectedCustomer.DisplayName} 様：鑑定履歴が見つからないため、今日を基準にした今後6か月の変わり目予定 {DiffReportUpcomingEvents.Count} 件を表示しています。";
    }

    /// <summary>差分レポートの基準日を決める。手動で日付が指定されていればそれを優先し、
    /// 指定が無ければ"前回鑑定日"を自動で使う（差分レポートの一覧と、差分レポートPDFの両方がここを参照する）。</summary>
    private void ResolveDiffReportBasis()
    {
        // A manual override always wins over the reading history. Its time of day is dropped and
        // only the date is kept.
        if (DiffReportFromDateOverride is { } manual)
        {
            _diffReportResolvedFromDate = DateOnly.FromDateTime(manual);
            _diffReportResolvedHasPrior = true;
            DiffReportBasisLabel = $"基準日（手動指定）: {_diffReportResolvedFromDate:yyyy/MM/dd}";
            return;
        }

        try
        {
            // The history query is awaited synchronously on the calling thread. The first session
            // returned, if there is one, is treated as the previous reading.
            var sessions = _listReadingSessions.ExecuteAsync(SelectedCustomer!.CustomerId, 1).GetAwaiter().GetResult();
            var prior = sessions.FirstOrDefault();
            if (prior is not null)
            {
                // CreatedAt is converted to local time before the date is taken, so a reading late
                // in the evening counts on the local calendar day.
                _diffReportResolvedFromDate = DateOnly.FromDateTime(prior.CreatedAt.LocalDateTime);
                _diffReportResolvedHasPrior = true;
                DiffReportBasisLabel = $"基準日（前回鑑定日）: {_diffReportResolvedFromDate:yyyy/MM/dd}";
                return;
            }
        }
        catch
        {
            // 履歴取得に失敗しても、下の「履歴なし」表示で処理を続ける。
        }

        // With no override and no history, the basis becomes today with the has-prior flag false.
        // This makes RefreshDiffReport skip the "since" list and choose the no-history wording.
        _diffReportResolvedFromDate = DateOnly.FromDateTime(DateTime.Now);
        _diffReportResolvedHasPrior = false;
        DiffReportBasisLabel = "基準日: 鑑定履歴が見つからないため、今日を基準にした今後の変わり目予定のみ表示しています。";
    }

    /// <summary>「前回鑑定から今日までの変わり目」と「今後6か月の予定」をPDFにして保存する。</summary>
    [RelayCommand]
    private async Task ExportDiffReportPdfAsync()
    {
        if (!AppEdition.IsPremium) { DiffReportStatus = "差分レポートPDFはプロプレミアム版限定の機能です。"; return; }
        if (LastChart is null) { DiffReportStatus = "PDFは鑑定実行後に作成できます。"; return; }
        if (SelectedCustomer is null) { DiffReportStatus = "PDFを作成する顧客を選択してください。"; return; }

        // PDFを出す直前に一覧を再計算して、画面の一覧と書き出すPDFの中身をそろえる。
        RefreshDiffReport();

        // The folder is asked for only after the lists are rebuilt, so cancelling still leaves the
        // on-screen lists current.
        var outputDirectory = ResolveProToolsPdfOutputDirectory("差分レポートPDFの保存先を選択");
        if (outputDirectory is null) { DiffReportStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            var today = DateOnly.FromDateTime(DateTime.Now);
            // ToList copies both observable collections into the request. The background export
            // therefore reads its own lists rather than the bound ones.
            var request = new DiffReportPdfRequest(
                SelectedCustomer.DisplayName,
                _diffReportResolvedFromDate,
                today,
                _diffReportResolvedHasPrior,
                DiffReportSinceEvents.ToList(),
                DiffReportUpcomingEvents.ToList(),
                outputDirectory,
                CurrentProfile(),
                base.IsTrial,
                base.SelectedDesignThemeId);
            var result = await Task.Run(() => _diffReportPdfExporter.Export(request));
            DiffReportStatus = $"{result.Message}\n{result.OutputPath}";
            base.StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            DiffReportStatus = $"差分レポートPDFの作成でエラーが発生しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // The editor text is used first. PreviewText is used only when the editor text is null; an
        // empty editor string stops at the whitespace check below.
        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source)) { base.StatusMessage = "仕上げ対象の鑑定文がありません。"; return; }
        var polished = await _polishText.ExecuteAsync(source);
        // The polished text replaces the editor contents, and the Mode string returned with it
        // becomes the status.
        ReadingEditorText = polished.Text;
        base.StatusMessage = polished.Mode;
    }

    [RelayCommand]
    private void AddAppointment()
    {
        // DateTime.TryParse reads the text using the current culture. The message shows the
        // expected form.
        if (!DateTime.TryParse(NewAppointmentDate, out var when)) { base.StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。"; return; }
        if (!TryParseNonNegativeFee(NewAppointmentFee, out var fee)) { base.StatusMessage = "鑑定料は0以上の整数で入力してください（例: 10000 または 10,000）。"; return; }
        // The name is taken from the typed name (trimmed) first, then the selected customer's
        // display name, and finally the literal "新規予約".
        var name = string.IsNullOrWhiteSpace(NewAppointmentName) ? (SelectedCustomer?.DisplayName ?? "新規予約") : NewAppointmentName.Trim();
        try
        {
            // A new appointment always starts with the status "予約". The create call is awaited
            // synchronously.
            var created = _createAppointment.ExecuteAsync(new CreateAppointmentRequest(name, when, fee, NewAppointmentTheme.Trim(), "予約", NewAppointmentMemo.Trim())).GetAwaiter().GetResult();
            // LoadPractice rebuilds Appointments, so the new entry is selected again by its id
            // from the fresh list before revenue is recalculated.
            LoadPractice();
            SelectedAppointment = Appointments.FirstOrDefault(x => x.AppointmentId == created.AppointmentId);
            RefreshRevenue();
            // Only the name and memo are cleared. The date, fee and theme stay filled in for the
            // next entry.
            NewAppointmentName = string.Empty;
            NewAppointmentMemo = string.Empty;
            base.StatusMessage = $"予約「{name}（{when:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (Exception ex) { base.StatusMessage = $"予約の登録に失敗しました: {ex.Message}"; }
    }

    [RelayCommand]
    private void ClearAppointmentForm()
    {
        // The null-forgiving operator allows null to be assigned here. The form then returns to
        // its defaults: now, a fee of 10000 and the "総合鑑定" theme.
        SelectedAppointment = null!;
        NewAppointmentName = string.Empty;
        NewAppointmentDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
        NewAppointmentFee = "10000";
        NewAppointmentTheme = "総合鑑定";
        NewAppointmentMemo = string.Empty;
    }

    [RelayCommand]
    private void UpdateSelectedAppointment()
    {
        // A plain update keeps the selected entry's current status. "予約" is only the fallback when
        // nothing is selected, and the save then stops at its own selection check.
        SaveSelectedAppointmentStatus(SelectedAppointment?.Status ?? "予約");
    }

    [RelayCommand]
    private void MarkSelectedAppointmentCompleted()
    {
        SaveSelectedAppointmentStatus("完了");
    }

    [RelayCommand]
    private void CancelSelectedAppointment()
    {
        SaveSelectedAppointmentStatus("取消");
    }

    /// <summary>
    /// Update, complete and cancel all take every value from the form fields; only the status
    /// string passed in differs.
    /// </summary>
    private void SaveSelectedAppointmentStatus(string status)
    {
        if (SelectedAppointment is null)
        {
            base.StatusMessage = "更新する予約を一覧から選択してください。";
            return;
        }

        // Date, fee and name are all checked before anything is written, so one bad field blocks
        // the whole save.
        if (!DateTime.TryParse(NewAppointmentDate, out var when) || !TryParseNonNegativeFee(NewAppointmentFee, out var fee) || string.IsNullOrWhiteSpace(NewAppointmentName))
        {
            base.StatusMessage = "氏名・日時・鑑定料を正しく入力してください。";
            return;
        }

        try
        {
            var id = SelectedAppointment.AppointmentId;
            _updateAppointment.ExecuteAsync(new UpdateAppointmentRequest(
                id,
                NewAppointmentName.Trim(),
                when,
                fee,
                NewAppointmentTheme.Trim(),
                status,
                NewAppointmentMemo.Trim())).GetAwaiter().GetResult();
            LoadPractice();
            // After the reload the entry is selected again by the saved id. The message is chosen
            // by status: "完了" and "取消" have their own texts and anything else is a general update.
            SelectedAppointment = Appointments.FirstOrDefault(x => x.AppointmentId == id);
            base.StatusMessage = status switch
            {
                "完了" => "予約を完了にし、売上へ反映しました。",
                "取消" => "予約を取り消しました。売上には含まれません。",
                _ => "予約内容を更新しました。"
            };
        }
        catch (Exception ex)
        {
            base.StatusMessage = $"予約を更新できませんでした: {ex.Message}";
        }
    }

    /// <summary>選択中の予約を、確認のうえ削除する。</summary>
    [RelayCommand]
    private void DeleteSelectedAppointment()
    {
        if (SelectedAppointment is null) { base.StatusMessage = "削除する予約を選択してください。"; return; }
        // If the user declines the confirmation, the command returns without changing the status
        // or the list.
        if (!_confirmationDialog.Confirm("予約の削除", $"予約「{SelectedAppointment.CustomerName}／{SelectedAppointment.ScheduledAt:yyyy/MM/dd HH:mm}」を削除します。元に戻せません。"))
        {
            return;
        }

        try
        {
            _deleteAppointment.ExecuteAsync(SelectedAppointment.AppointmentId).GetAwaiter().GetResult();
            // The form is cleared first so the selection of the deleted record is dropped, and
            // then the list is reloaded.
            ClearAppointmentForm();
            LoadPractice();
            base.StatusMessage = "予約を削除しました。";
        }
        catch (Exception ex)
        {
            base.StatusMessage = $"予約を削除できませんでした: {ex.Message}";
        }
    }

    [RelayCommand]
    private void SearchAppointments()
    {
        // A new search always starts again from page 1.
        AppointmentPage = 1;
        LoadPractice();
    }

    [RelayCommand]
    private void PreviousAppointmentPage()
    {
        if (AppointmentPage <= 1) { return; }
        AppointmentPage--;
        LoadPractice();
    }

    [RelayCommand]
    private void NextAppointmentPage()
    {
        // Paging forward is blocked when HasNextAppointmentPage is false, and paging back stops at
        // page 1.
        if (!HasNextAppointmentPage) { return; }
        AppointmentPage++;
        LoadPractice();
    }

    [RelayCommand]
    private async Task ExportIcsAsync()
    {
        if (!AppEdition.IsPremium) { IcsExportStatus = "カレンダー書き出しはプロプレミアム版限定の機能です。"; return; }

        // This command uses the TryParseDate helper instead of the manual splitting used by the
        // other date inputs.
        if (!TryParseDate(IcsFromText.Trim(), out var fromDate)) { IcsExportStatus = "開始日は yyyy/MM/dd 形式で入力してください。"; return; }
        // Non-numeric text gives 31 days, and numbers are raised to at least 1, so "0" or "-5"
        // become 1.
        var days = int.TryParse(IcsDaysText.Trim(), out var parsedDays) ? Math.Max(parsedDays, 1) : 31;

        var outputDirectory = ResolveProToolsPdfOutputDirectory("カレンダー書き出し（.ics）の保存先を選択");
        if (outputDirectory is null) { IcsExportStatus = "書き出しをキャンセルしました（保存先が選択されていません）。"; return; }

        try
        {
            // Only the appointments currently held in Appointments are passed to the exporter,
            // copied into a list together with the date range.
            var request = new IcsExportRequest(Appointments.ToList(), fromDate, days, outputDirectory);
            var result = await Task.Run(() => _icsExporter.Export(request));
            IcsExportStatus = $"{result.Message}\n{result.OutputPath}";
            base.StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            IcsExportStatus = $"カレンダー書き出しでエラーが発生しました: {ex.Message}";
        }
    }

    [RelayCommand]
    private void RefreshAuspiciousDays()
    {
        AuspiciousDays.Clear();
        // Without a chart the list is simply left empty, and no status is set.
        if (LastChart is null) return;
        var parts = AuspiciousMonthText.Split(['/', '-']);
        int y = 0, m = 0;
        // The month must be 1 to 12, and the year is not range-checked. Any failure falls back to
        // the current year and month, so "2026/13" shows this month.
        var valid = parts.Length >= 2 && int.TryParse(parts[0], out y) && int.TryParse(parts[1], out m) && m is >= 1 and <= 12;
        if (!valid) { y = DateTime.Now.Year; m = DateTime.Now.Month; }
        foreach (var day in AuspiciousDayCalculator.ForMonth(LastChart, y, m))
            AuspiciousDays.Add(day);
    }

    [RelayCommand]
    private void JudgeDate()
    {
        // The mark is blanked on every early return so that an earlier verdict does not stay on
        // screen next to an error.
        if (LastChart is null) { DateJudgeMark = ""; DateJudgeResult = "先に鑑定を実行してください。"; return; }
        var parts = DateJudgeText.Split(['/', '-', '.']);
        if (parts.Length < 3 || !int.TryParse(parts[0], out var jy) || !int.TryParse(parts[1], out var jm) || !int.TryParse(parts[2], out var jd))
        {
            DateJudgeMark = ""; DateJudgeResult = "日付は yyyy/MM/dd 形式で入力してください（例: 2026/07/01）。"; return;
        }
        DateOnly target;
        try { target = new DateOnly(jy, jm, jd); }
        catch (ArgumentOutOfRangeException) { DateJudgeMark = ""; DateJudgeResult = "存在しない日付です。"; return; }
        // The result is shown as "label (kanji)｜headline" on one line, followed by a line of
        // reasons joined with "／".
        var result = DateFortuneAnalyzer.Analyze(LastChart, target);
        DateJudgeMark = result.Mark;
        DateJudgeResult = $"{result.DateLabel}（{result.Kanji}）｜{result.Headline}\n理由：{string.Join("／", result.Reasons)}";
    }

    /// <summary>目的別択日で候補にできる目的の種類（一覧表示用）。</summary>
    public IReadOnlyList<string> TakujitsuPurposeOptions { get; } = PurposeTakujitsuFinder.AllPurposes;

    /// <summary>目的別択日で見つけた候補日。
    /// 開運カレンダーの<see cref="AuspiciousDays"/>とは別の一覧。</summary>
    public ObservableCollection<TakujitsuCandidateRow> TakujitsuCandidates { get; } = new();
}
