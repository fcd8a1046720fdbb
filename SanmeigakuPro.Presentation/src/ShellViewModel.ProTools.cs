/*
 * Runs the premium tools on the shell: a scan for good dates, birthday and unlucky-year alerts,
 * the follow-up center, follow-up letters, batch PDF generation and a preparation sheet for a
 * session day. Each command parses its text inputs and writes any problem to its own status
 * property before doing work. Most commands also stop early unless AppEdition.IsPremium is set.
 * The PDF commands ask for a folder, compute charts with the shared _engine and _solarTerms, and
 * export on thread-pool tasks. They store the folder used so the matching open-folder command
 * becomes available. RefreshFollowUpCenter rebuilds both customer selection lists, which clears
 * any existing checks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Domain;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

// シェルの Pro ツール系コマンド群（目的別択日レポート・顧客節目アラート・フォローセンター／フォローレターの一括生成・
// プレミアム一括量産・鑑定準備シート）。
public partial class ShellViewModel
{
    // ---- 目的別の択日レポート ------------------------------------------------------------------------------

    [RelayCommand]
    private void ScanTakujitsu()
    {
        // Cleared before any check, so rows from an earlier scan never remain after a gated or
        // invalid run.
        TakujitsuCandidates.Clear();
        if (!AppEdition.IsPremium)
        {
            TakujitsuStatus = "目的別択日レポートはプロプレミアム版限定の機能です。";
            return;
        }
        if (LastChart is null)
        {
            TakujitsuStatus = "先に鑑定を実行してください。";
            return;
        }
        // Accepts '/', '-' or '.' as separators, so "2025-3-7" and "2025.03.07" both parse; parts
        // after the third are ignored and "2025/3" fails the length check.
        var parts = TakujitsuFromText.Split('/', '-', '.');
        if (parts.Length < 3 ||
            !int.TryParse(parts[0], out var y) || !int.TryParse(parts[1], out var mo) || !int.TryParse(parts[2], out var d))
        {
            TakujitsuStatus = "開始日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        DateOnly from;
        // The DateOnly constructor throws for impossible dates such as 2025/2/30, and that
        // exception becomes a status message here.
        try { from = new DateOnly(y, mo, d); }
        catch (ArgumentOutOfRangeException) { TakujitsuStatus = "存在しない日付です。"; return; }
        // Non-numeric text falls back to 30 days; a parsed value is passed to Scan without
        // clamping.
        var days = int.TryParse(TakujitsuDaysText.Trim(), out var dd) ? dd : 30;

        // The "ddd" weekday name follows the current culture, and the reasons are joined with a
        // full-width slash; a row counts as recommended only for the marks ◎ and ○.
        foreach (var c in TakujitsuScanner.Scan(LastChart, from, days))
            TakujitsuCandidates.Add(new Models.TakujitsuCandidateRow(
                c.Date.ToString("M/d（ddd）"),
                c.Kanji,
                c.Mark,
                c.Headline,
                string.Join("／", c.Reasons),
                c.Mark is "◎" or "○"));
        // Counted from the rows just added, so the figure always matches the visible list.
        var recommendedCount = TakujitsuCandidates.Count(r => r.IsRecommended);
        TakujitsuStatus = $"{TakujitsuSelectedPurpose}向けの候補日を{TakujitsuCandidates.Count}日分さがしました（◎○の候補 {recommendedCount}日）。判定基準は他の日取り診断と共通です。";
    }

    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        // Both lists are rebuilt from scratch on every refresh, so alerts never pile up.
        BirthdayAlerts.Clear();
        TenchusatsuAlerts.Clear();
        // The date is taken once so every customer is measured against the same day and the same
        // year.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var year = today.Year;

        foreach (var c in Customers)
        {
            // 誕生日が今後30日以内か
            var nextBirthday = new DateOnly(today.Year, c.BirthDate.Month,
                Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year, c.BirthDate.Month)));
            // The day is clamped to the month length, so a Feb 29 birthday becomes Feb 28 in 2025;
            // a birthday already past this year rolls to next year, e.g. today 12/20 and birthday
            // 1/5 gives next year's 1/5.
            if (nextBirthday < today)
                nextBirthday = new DateOnly(today.Year + 1, c.BirthDate.Month,
                    Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, c.BirthDate.Month)));
            // Subtracting DayNumber gives whole days: 16 in the example above, and 0 when the
            // birthday is today, which is still included.
            var daysUntil = nextBirthday.DayNumber - today.DayNumber;
            if (daysUntil >= 0 && daysUntil <= 30)
            {
                // Example: born in 1990 with the next birthday in 2026 gives 36.
                var turningAge = nextBirthday.Year - c.BirthDate.Year; // 次に迎える誕生日の年齢
                BirthdayAlerts.Add(new Models.CustomerAlert(
                    c.DisplayName, $"{nextBirthday:M/d}（あと{daysUntil}日）", $"{turningAge}歳の誕生日"));
            }

            // 年運天中殺に入るか（今年）
            try
            {
                // Any label other than "男" or "女" maps to Unknown; the same mapping is repeated in
                // the other commands.
                var gender = c.GenderLabel == "男" ? Gender.Male : c.GenderLabel == "女" ? Gender.Female : Gender.Unknown;
                // A full chart is computed per customer on the calling thread, so the time this
                // takes grows with the size of the customer list.
                var chart = _engine.Calculate(new BirthProfile(c.DisplayName, c.BirthDate, gender),
                    AlertCalcProfile, year);
                // The check uses the group branches of this chart together with the current year;
                // a customer whose chart throws is skipped by the catch below.
                if (TenchusatsuCatalog.IsTenchusatsuYear(chart.Tenchusatsu.GroupBranches, year))
                    TenchusatsuAlerts.Add(new Models.CustomerAlert(
                        c.DisplayName, $"{year}年", chart.Tenchusatsu.GroupName + "（年運天中殺）"));
            }
            catch { /* 算出不能な日付ならスキップ */ }
        }
        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件／今年が天中殺の顧客 {TenchusatsuAlerts.Count} 件";
    }

    // ---- フォローセンター（リテンションの根幹）とフォローレターの一括生成 ------------------------------------

    public ObservableCollection<FollowUpEvent> FollowUpEvents { get; } = new();
    public ObservableCollection<Models.SelectableMember> FollowUpTargets { get; } = new();
    public IReadOnlyList<string> FollowUpMonthsOptions { get; }
    public IReadOnlyList<string> FollowUpKindFilterOptions { get; }
    /// <summary>
    /// This property is computed, so it is raised by hand after a letter run sets the folder.
    /// </summary>
    public bool CanOpenFollowUpLetterFolder => _followUpLetterOutputDirectory is not null;

    [RelayCommand]
    private void RefreshFollowUpCenter()
    {
        FollowUpEvents.Clear();
        if (!AppEdition.IsPremium)
        {
            FollowUpStatus = "フォローセンターはプロプレミアム版限定の機能です。";
            return;
        }
        // Clamped to 1–3 months: "5" gives 3, "0" gives 1, and non-numeric text gives 1.
        int months = int.TryParse(FollowUpMonthsText.Trim(), out var mm) ? Math.Clamp(mm, 1, 3) : 1;
        var today = DateOnly.FromDateTime(DateTime.Now);

        // Builds the (id, name, birth date, gender) tuples that DetectAll takes, using the same
        // gender mapping as the alerts.
        var members = Customers.Select(c =>
            (c.CustomerId, c.DisplayName, c.BirthDate,
             c.GenderLabel == "男" ? Gender.Male : c.GenderLabel == "女" ? Gender.Female : Gender.Unknown)).ToList();
        var events = FollowUpDetector.DetectAll(_engine, _solarTerms, members, today, months);
        // "すべて" keeps every event; any other filter value must equal Kind exactly.
        var filtered = FollowUpKindFilter == "すべて" ? events : events.Where(e => e.Kind == FollowUpKindFilter).ToList();
        foreach (var ev in filtered)
            FollowUpEvents.Add(ev);

        // New SelectableMember objects replace the old ones, so any checked letter targets are
        // lost on refresh.
        FollowUpTargets.Clear();
        foreach (var c in Customers)
            FollowUpTargets.Add(new Models.SelectableMember(c));
        // Rebuilds the batch list as well, which also clears its checks.
        RefreshPremiumBatchTargets();

        FollowUpStatus = $"今後{months}か月以内の転機 {FollowUpEvents.Count} 件（対象顧客 {Customers.Count} 名）。フィルタ: {FollowUpKindFilter}";
    }

    /// <summary>チェックで選んだ顧客にフォローレターを一括生成する（プロ限定。各客の最新状態で計算）。</summary>
    [RelayCommand]
    private async Task GenerateFollowUpLettersAsync()
    {
        if (!AppEdition.IsPremium)
        {
            FollowUpLetterStatus = "フォローレターはプロプレミアム版限定の機能です。";
            return;
        }
        // The selection is copied before any await, so checks changed during the run do not affect
        // it.
        var selected = FollowUpTargets.Where(t => t.IsSelected).Select(t => t.Customer).ToList();
        if (selected.Count == 0)
        {
            FollowUpLetterStatus = "手紙を送る顧客にチェックを入れてください。";
            return;
        }
        // A null result means the folder prompt was cancelled.
        var outputDirectory = ResolveProToolsPdfOutputDirectory("フォローレターPDFの保存先を選択");
        if (outputDirectory is null)
        {
            FollowUpLetterStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }
        // Uses the same months rule as the center, so each letter covers the same window the
        // center showed.
        int months = int.TryParse(FollowUpMonthsText.Trim(), out var mm) ? Math.Clamp(mm, 1, 3) : 1;
        var today = DateOnly.FromDateTime(DateTime.Now);
        // Templates are loaded once and shared by every letter in this run.
        var templates = _mailTemplateStore.Load();

        int created = 0, errors = 0;
        // Letters are built one at a time; awaiting each Task.Run returns to the calling context,
        // so the progress text can update between customers.
        for (int i = 0; i < selected.Count; i++)
        {
            var c = selected[i];
            FollowUpLetterStatus = $"生成中… ({i + 1}/{selected.Count}) {c.DisplayName} 様";
            try
            {
                var g = c.GenderLabel == "男" ? Gender.Male : c.GenderLabel == "女" ? Gender.Female : Gender.Unknown;
                await Task.Run(() => BuildAndExportFollowUpLetter(c, g, today, months, templates, outputDirectory));
                created++;
            }
            catch (Exception ex)
            {
                // A failure is counted and its message overwrites StatusMessage; the loop carries
                // on with the next customer.
                errors++;
                StatusMessage = $"{c.DisplayName} 様のフォローレター作成でエラー: {ex.Message}";
            }
        }
        // Stored even when every letter failed, which enables the open-folder command.
        _followUpLetterOutputDirectory = outputDirectory;
        OnPropertyChanged(nameof(CanOpenFollowUpLetterFolder));
        FollowUpLetterStatus = errors == 0
            ? $"フォローレターを {created} 件作成しました。\n{outputDirectory}"
            : $"フォローレターを {created} 件作成しました（失敗 {errors} 件）。\n{outputDirectory}";
        StatusMessage = FollowUpLetterStatus;
    }

    /// <summary>
    /// Runs on a pool thread and recomputes everything from the customer's current data: a chart
    /// for today's year, this month's snapshot, and the events in the months window.
    /// </summary>
    private SanmeigakuPro.Application.Operations.FollowUpLetterPdfResult BuildAndExportFollowUpLetter(
        CustomerListItem customer, Gender gender, DateOnly today, int months,
        SanmeigakuPro.Application.Operations.MailTemplateSet templates, string outputDirectory)
    {
        // Replaces the {customerName} placeholder with the customer's name; {category} always
        // receives the same fixed text.
        string Fill(string t) => t.Replace("{customerName}", customer.DisplayName).Replace("{category}", "今月のお便り");
        var chart = _engine.Calculate(new BirthProfile(customer.DisplayName, customer.BirthDate, gender),
            FollowUpDetector.DefaultProfile, today.Year);
        // The snapshot supplies this month's pillar, stars and unlucky-period flag used in the
        // request below.
        var cockpit = LiveCockpitSnapshotBuilder.Build(_engine, _solarTerms, chart, today);
        var events = FollowUpDetector.Detect(_engine, _solarTerms, customer.CustomerId, customer.DisplayName,
            customer.BirthDate, gender, today, months);

        var request = new SanmeigakuPro.Application.Operations.FollowUpLetterPdfRequest(
            CustomerId: customer.CustomerId,
            CustomerName: customer.DisplayName,
            ThisMonthPillarKanji: cockpit.ThisMonthPillar.Kanji,
            ThisMonthShusei: cockpit.ThisMonthShusei,
            ThisMonthJusei: cockpit.ThisMonthJusei,
            ThisMonthIsTenchusatsu: cockpit.ThisMonthIsTenchusatsu,
            VoidLabel: chart.Profile.VoidLabel,
            UpcomingEvents: events,
            Greeting: Fill(templates.Greeting),
            Closing: Fill(templates.Closing),
            Disclaimer: Fill(templates.Disclaimer),
            OutputDirectory: outputDirectory,
            Profile: CurrentProfile(),
            IsTrial: IsTrial,
            DesignThemeId: SelectedDesignThemeId);
        return _followUpLetterPdfExporter.Export(request);
    }

    [RelayCommand]
    private void OpenFollowUpLetterFolder()
    {
        if (_followUpLetterOutputDirectory is null) return;
        // UseShellExecute lets the shell open the folder path in the file manager; a failure only
        // updates the status text.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = _followUpLetterOutputDirectory, UseShellExecute = true }); }
        catch (Exception ex) { FollowUpLetterStatus = "フォルダを開けませんでした: " + ex.Message; }
    }

    // ---- プレミアム一括量産（まとめて生成タブ） ------------------------------------------------------------

    /// <summary>プレミアム一括量産の対象顧客の選択リスト。</summary>
    public ObservableCollection<Models.SelectableMember> PremiumBatchTargets { get; } = new();
    public bool CanOpenBatchExportFolder => _batchExportOutputDirectory is not null;

    /// <summary>
    /// Called from RefreshFollowUpCenter, so both lists are rebuilt together from Customers.
    /// </summary>
    private void RefreshPremiumBatchTargets()
    {
        PremiumBatchTargets.Clear();
        foreach (var c in Customers)
            PremiumBatchTargets.Add(new Models.SelectableMember(c));
    }

    /// <summary>チェックした顧客（なければ全員）に対し、選んだ種類（年間開運手帳／差分レポート／月運深掘りレポート）を
    /// バックグラウンドで一括生成する。1人・1種の失敗は件数に数えて処理を止めない。</summary>
    [RelayCommand]
    private async Task RunPremiumBatchExportAsync()
    {
        if (!AppEdition.IsPremium)
        {
            BatchExportStatus = "プレミアム一括量産はプロプレミアム版限定の機能です。";
            return;
        }
        // The order added here is the order in which each customer's documents are generated.
        var kinds = new List<PremiumBatchKind>();
        if (BatchIncludeTecho) kinds.Add(PremiumBatchKind.Techo);
        if (BatchIncludeDiff) kinds.Add(PremiumBatchKind.Diff);
        if (BatchIncludeMonthly) kinds.Add(PremiumBatchKind.Monthly);
        if (kinds.Count == 0)
        {
            BatchExportStatus = "生成物（年間開運手帳／差分レポート／月運深掘りレポート）を1つ以上選んでください。";
            return;
        }
        // Any integer is accepted as the year; only non-numeric text is rejected.
        if (!int.TryParse(BatchYearText.Trim(), out var targetYear))
        {
            BatchExportStatus = "年は西暦4桁の数字で入力してください。";
            return;
        }
        var (targets, skipped) = SelectPremiumBatchTargets();
        if (targets.Count == 0)
        {
            // If nothing remains only because birth dates are missing, the skipped names are
            // listed.
            BatchExportStatus = skipped.Count > 0
                ? $"対象0件です（{skipped.Count}名は生年月日未登録のためスキップ: {string.Join("・", skipped)}）。"
                : "対象0件です（登録顧客がいません）。";
            return;
        }
        var outputDirectory = ResolveProToolsPdfOutputDirectory("プレミアム一括量産の保存先を選択");
        if (outputDirectory is null)
        {
            BatchExportStatus = "生成をキャンセルしました（保存先が選択されていません）。";
            return;
        }

        var today = DateOnly.FromDateTime(DateTime.Now);
        int created = 0, errors = 0;
        // Progress total, e.g. 4 customers × 3 kinds = 12 steps.
        var total = targets.Count * kinds.Count;
        int done = 0;

        foreach (var customer in targets)
        {
            var gender = customer.GenderLabel == "男" ? Gender.Male
                : customer.GenderLabel == "女" ? Gender.Female
                : Gender.Unknown;
            ChartResult chart;
            try
            {
                // The chart is computed once per customer and reused for every kind.
                chart = await Task.Run(() => _engine.Calculate(
                    new BirthProfile(customer.DisplayName, customer.BirthDate, gender),
                    FollowUpDetector.DefaultProfile, targetYear));
            }
            catch (Exception ex)
            {
                // 計算が失敗したら、その客の残りの種別すべてを失敗件数に数える（再計算しない）。
                errors += kinds.Count;
                // Progress is advanced by all the skipped kinds so the counter still reaches the
                // total.
                done += kinds.Count;
                StatusMessage = $"{customer.DisplayName} 様の計算でエラー: {ex.Message}";
                continue;
            }

            foreach (var kind in kinds)
            {
                // Incremented before generation, so the status shows the step in progress, e.g.
                // "(5/12)".
                done++;
                BatchExportStatus = $"生成中… ({done}/{total}) {customer.DisplayName} 様 - {PremiumBatchPlanner.Label(kind)}";
                try
                {
                    await Task.Run(() => GeneratePremiumBatchItem(customer, chart, kind, targetYear, today, outputDirectory));
                    created++;
                }
                catch (Exception ex)
                {
                    errors++;
                    StatusMessage = $"{customer.DisplayName} 様の{PremiumBatchPlanner.Label(kind)}作成でエラー: {ex.Message}";
                }
            }
        }

        // Set even when some items failed, so the folder can still be opened.
        _batchExportOutputDirectory = outputDirectory;
        OnPropertyChanged(nameof(CanOpenBatchExportFolder));
        // The skip note is appended to both the success and failure messages.
        var skipNote = skipped.Count > 0 ? $"／生年月日未登録でスキップ {skipped.Count} 名（{string.Join("・", skipped)}）" : "";
        BatchExportStatus = errors == 0
            ? $"一括量産が完了しました（作成 {created} 件{skipNote}）。\n{outputDirectory}"
            : $"一括量産が完了しました（作成 {created} 件・失敗 {errors} 件{skipNote}）。\n{outputDirectory}";
        StatusMessage = BatchExportStatus;
    }

    /// <summary>対象顧客を決める。チェックが1人でもあればそれを、なければ全員を対象にする。
    /// 生年月日未登録の顧客はスキップ（スキップした名前一覧も返す）。</summary>
    private (List<CustomerListItem> Targets, List<string> Skipped) SelectPremiumBatchTargets()
    {
        var selected = PremiumBatchTargets.Where(t => t.IsSelected).Select(t => t.Customer).ToList();
        // With no checks, every registered customer becomes a candidate.
        var candidates = selected.Count > 0 ? selected : Customers.ToList();
        var targets = new List<CustomerListItem>();
        var skipped = new List<string>();
        foreach (var c in candidates)
        {
            // An unset birth date equals default(DateOnly), 0001/01/01, and such customers are
            // skipped by name.
            if (c.BirthDate == default) { skipped.Add(c.DisplayName); continue; }
            targets.Add(c);
        }
        return (targets, skipped);
    }

    /// <summary>1人分・1種別の書類を生成して指定フォルダに保存する（バックグラウンドスレッドで呼ぶ）。</summary>
    private void GeneratePremiumBatchItem(
        CustomerListItem customer, ChartResult chart, PremiumBatchKind kind, int targetYear, DateOnly today, string outputDirectory)
    {
        // A kind with no case here produces nothing and is not counted as an error.
        switch (kind)
        {
            case PremiumBatchKind.Techo:
            {
                // 開運手帳は前年と対象年の月運表、対象年の年運、12か月分の日カレンダーを載せる。
                var monthlyRows = _engine.BuildMonthlyFortunes(chart, targetYear - 1).Concat(_engine.BuildMonthlyFortunes(chart, targetYear)).ToList();
                // A range of length 1 starting at the target year, so index 0 is that year's
                // entry.
                var annual = _engine.BuildAnnualFortuneRange(chart, targetYear, 1)[0];
                var dayCalendars = new List<string>(12);
                // One day-calendar SVG per month, January through December, in month order.
                for (int m = 1; m <= 12; m++)
                {
                    var monthDays = SanmeigakuPro.Core.Services.AuspiciousDayCalculator.ForMonth(chart, targetYear, m);
                    dayCalendars.Add(ChartSvgBuilder.DayCalendarSvg(monthDays, targetYear, m, chart.Profile.VoidLabel));
                }
                _kaiunTechoPdfExporter.Export(new SanmeigakuPro.Application.Operations.KaiunTechoPdfRequest(
                    CustomerName: customer.DisplayName, Year: targetYear, PersonChart: chart, MonthlyFortunes: monthlyRows,
                    YearFortune: annual, MonthCalendarSvgs: dayCalendars, OutputDirectory: outputDirectory, Profile: CurrentProfile(),
                    IsTrial: IsTrial, DesignThemeId: SelectedDesignThemeId));
                break;
            }
            case PremiumBatchKind.Diff:
            {
                // 差分レポートは「前回記録された鑑定日」から今日までの区間と今後6か月を扱う（記録がなければ6か月前から）。
                var page = _listReadingSessions.ExecuteAsync(customer.CustomerId, pageSize: 1).GetAwaiter().GetResult();
                var lastSaved = page.FirstOrDefault();
                bool hasBaseline = lastSaved is not null;
                // The first session's creation time, converted to a local date, becomes the
                // baseline; with no session the range starts six months back, e.g. 2026/4/10 gives
                // 2025/10/10.
                var fromDate = hasBaseline ? DateOnly.FromDateTime(lastSaved!.CreatedAt.LocalDateTime) : today.AddMonths(-6);
                var pastTimeline = FortuneChangeTimelineBuilder.Build(_engine, _solarTerms, chart, fromDate, today);
                // The past range ends at today and the upcoming range starts at today, so both
                // share the same boundary day.
                var futureTimeline = FortuneChangeTimelineBuilder.Build(_engine, _solarTerms, chart, today, today.AddMonths(6));
                _diffReportPdfExporter.Export(new SanmeigakuPro.Application.Operations.DiffReportPdfRequest(
                    CustomerName: customer.DisplayName, FromDate: fromDate, ToDate: today, HasPriorReading: hasBaseline,
                    SinceLastEvents: pastTimeline, UpcomingEvents: futureTimeline, OutputDirectory: outputDirectory,
                    Profile: CurrentProfile(), IsTrial: IsTrial, DesignThemeId: SelectedDesignThemeId));
                break;
            }
            case PremiumBatchKind.Monthly:
            {
                // Uses the same two-year span of rows as the planner.
                var rows = _engine.BuildMonthlyFortunes(chart, targetYear - 1).Concat(_engine.BuildMonthlyFortunes(chart, targetYear)).ToList();
                _monthlyDeepReportPdfExporter.Export(new SanmeigakuPro.Application.Operations.MonthlyDeepReportPdfRequest(
                    CustomerName: customer.DisplayName, Year: targetYear, PersonChart: chart, MonthlyFortunes: rows,
                    OutputDirectory: outputDirectory, Profile: CurrentProfile(), IsTrial: IsTrial, DesignThemeId: SelectedDesignThemeId));
                break;
            }
        }
    }

    [RelayCommand]
    private void OpenBatchExportFolder()
    {
        if (_batchExportOutputDirectory is null) return;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = _batchExportOutputDirectory, UseShellExecute = true }); }
        catch (Exception ex) { BatchExportStatus = "フォルダを開けませんでした: " + ex.Message; }
    }

    // ---- 鑑定準備シート -----------------------------------------------------------------------------------

    [RelayCommand]
    private async Task ExportPrepSheetAsync()
    {
        if (!AppEdition.IsPremium)
        {
            PrepSheetStatus = "鑑定準備シートはプロプレミアム版限定の機能です。";
            return;
        }
        // A date that cannot be parsed stops the command before any folder prompt.
        if (!TryParseDate(PrepSheetDateText.Trim(), out var targetDate))
        {
            PrepSheetStatus = "日付は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        var outputDirectory = ResolveProToolsPdfOutputDirectory("鑑定準備シートPDFの保存先を選択");
        if (outputDirectory is null)
        {
            PrepSheetStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }

        try
        {
            // Gathering the day's appointment inputs runs off the UI thread.
            var inputs = await Task.Run(() => BuildPrepSheetInputs(targetDate));
            var request = new SanmeigakuPro.Application.Operations.PrepSheetPdfRequest(
                TargetDate: targetDate,
                Appointments: inputs,
                OutputDirectory: outputDirectory,
                Profile: CurrentProfile(),
                IsTrial: IsTrial,
                DesignThemeId: SelectedDesignThemeId);
            // The export also runs on a pool thread; its message and output path are shown
            // together.
            var result = await Task.Run(() => _prepSheetPdfExporter.Export(request));
            PrepSheetStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            // Errors update only the sheet's own status, not StatusMessage.
            PrepSheetStatus = "鑑定準備シートの作成でエラーが発生しました: " + ex.Message;
        }
    }
}
