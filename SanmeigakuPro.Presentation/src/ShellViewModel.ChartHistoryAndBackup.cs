/*
 * Drives the shell screen's commands over shared observable collections and status strings from
 * the base view model. Chart computation goes through the engine and the reading use case:
 * RecomputeChart stores LastChart, and the annual table, mail draft and JSON export all read from
 * it. History and appointment lists load in pages of 50 by asking for 51 rows, so the extra row
 * shows whether a next page exists. Async use cases are mostly waited on synchronously. Failures
 * become status text rather than exceptions, except in a few unguarded calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.Batch;
using FortuneKit.Application.Customers;
using FortuneKit.Licensing;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;
using FortuneKit.Presentation.ViewModels;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // 指定日の予約ごとに準備シートの入力を組み立てる。
    // 顧客が見つかれば、その方の最新の鑑定履歴とメモを添える。
    private List<PrepSheetAppointmentInput> BuildPrepSheetInputs(DateOnly targetDate)
    {
        // Compares the local calendar date of ScheduledAt with targetDate, so the machine's time
        // zone decides the day. In a UTC+9 zone, an appointment stored at 23:30 UTC falls on the
        // following local day.
        var dayAppointments = Appointments
            .Where(a => DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime) == targetDate)
            .ToList();
        var inputs = new List<PrepSheetAppointmentInput>(dayAppointments.Count);
        foreach (var appointment in dayAppointments)
        {
            // Matches on exact DisplayName against the trimmed appointment name, and the first
            // match wins when names repeat. With no match, lookup, history and note all stay null,
            // but the sheet is still built.
            var customer = Customers.FirstOrDefault(c => c.DisplayName == appointment.CustomerName.Trim());
            // Maps the gender label "男" to Male and "女" to Female; any other label, including an
            // empty one, becomes Unknown.
            PrepSheetContentBuilder.CustomerLookup? lookup = customer is null ? null
                : new PrepSheetContentBuilder.CustomerLookup(
                    customer.CustomerId,
                    customer.DisplayName,
                    customer.BirthDate,
                    customer.GenderLabel == "男" ? FortuneKit.Domain.Gender.Male
                        : customer.GenderLabel == "女" ? FortuneKit.Domain.Gender.Female
                        : FortuneKit.Domain.Gender.Unknown);

            ReadingSessionDto? latest = null;
            CockpitNoteEntry? cockpit = null;
            if (customer is not null)
            {
                try
                {
                    // Asks for at most one session and takes the first row returned, blocking the
                    // calling thread until the task finishes. Any exception is swallowed, so a
                    // missing database still yields a sheet with no previous reading.
                    latest = _listReadingSessions.ExecuteAsync(customer.CustomerId, 1).GetAwaiter().GetResult()
                        .FirstOrDefault();
                }
                catch { }
                // Picks the note with the greatest SavedAt. Load is outside the try, so an
                // exception here leaves the whole method.
                cockpit = _cockpitNoteStore.Load(customer.CustomerId)
                    .OrderByDescending(n => n.SavedAt)
                    .FirstOrDefault();
            }

            // One input is produced per appointment, in the order of the filtered Appointments
            // list.
            inputs.Add(PrepSheetContentBuilder.Build(
                _engine,
                _solarTerms,
                appointment,
                lookup,
                targetDate,
                latest,
                cockpit,
                null
            ));
        }
        return inputs;
    }

    [RelayCommand]
    private void BuildLongTermAnnual()
    {
        // Clearing comes first, so the early return below leaves an empty table instead of rows
        // from an earlier chart.
        LongTermAnnual.Clear();
        if (LastChart is null)
        {
            LongTermStatus = "鑑定実行後に作成できます。";
            return;
        }
        // Input that parses is clamped to 1..120, so "200" gives 120 and "0" gives 1. Input that
        // does not parse, such as "abc" or blank text, gives the default of 30.
        var years = int.TryParse(LongTermYears.Trim(), out var parsed) ? System.Math.Clamp(parsed, 1, 120) : 30;
        // Starts at the current local year. The last constructor argument flags the row whose Year
        // equals that start year.
        var startYear = DateTime.Now.Year;
        foreach (var row in _engine.BuildAnnualFortuneRange(LastChart, startYear, years))
        {
            LongTermAnnual.Add(new LongTermAnnualRow(
                $"{row.Year}年",
                $"{row.Age}歳",
                row.Pillar.Kanji,
                row.Shusei,
                row.Jusei,
                row.Note,
                row.Year == startYear
            ));
        }
        // Reports the clamped count, not the raw text the user typed.
        LongTermStatus = $"{startYear}年から{years}年分の年運表を作成しました（{LastChart.Input.DisplayName} 様）。";
    }

    // 選択中の顧客の鑑定履歴をページ単位で一覧にする
    private void RefreshReadingHistory()
    {
        ReadingHistory.Clear();
        if (SelectedCustomer is null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }

        try
        {
            // Requests 51 rows at offset (page − 1) × 50. For page 3 that is offset 100; if 51
            // rows come back, a next page exists and only the first 50 are shown.
            var sessions = _listReadingSessions
                .ExecutePageAsync(SelectedCustomer.CustomerId, 51, (ReadingHistoryPage - 1) * 50)
                .GetAwaiter().GetResult();
            HasNextReadingHistoryPage = sessions.Count > 50;
            foreach (var s in sessions.Take(50))
            {
                // Shows the rule set's display name when a loaded rule set matches the id, and
                // otherwise the raw RuleSetId.
                ReadingHistory.Add(new ReadingHistoryRow(
                    s.ReadingSessionId,
                    s.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    s.Theme,
                    RuleSets.FirstOrDefault(r => r.RuleSetId == s.RuleSetId)?.DisplayName ?? s.RuleSetId,
                    s.ReadingText,
                    s.ChartSnapshotJson
                ));
            }
            // Zero rows on any page produce the no-history message. Otherwise the page number is
            // shown.
            ReadingHistoryStatus = sessions.Count == 0
                ? $"{SelectedCustomer.DisplayName} 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴（{ReadingHistoryPage}ページ）";
        }
        catch
        {
            // Any exception ends here. The list was already cleared above, so it stays empty.
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    [RelayCommand]
    private void OpenSelectedReadingHistory()
    {
        if (SelectedReadingHistory is null)
        {
            ReadingHistoryStatus = "開く鑑定履歴を選択してください。";
            return;
        }

        // A blank ReadingText means there is nothing to put in the editor, so the history entry
        // cannot be reopened.
        if (string.IsNullOrWhiteSpace(SelectedReadingHistory.ReadingText))
        {
            ReadingHistoryStatus = "この履歴は旧形式のため、鑑定文を再表示できません。";
            return;
        }

        // Fills both the editor and the preview before switching screens, so both show the saved
        // text.
        ReadingEditorText = SelectedReadingHistory.ReadingText;
        PreviewText = SelectedReadingHistory.ReadingText;
        SelectedScreen = AppScreen.ReadingTextEditor;
        StatusMessage = $"保存済み鑑定「{SelectedReadingHistory.When}」を開きました。";
    }

    [RelayCommand]
    private void PreviousReadingHistoryPage()
    {
        // Keeps the page at 1 or above.
        if (ReadingHistoryPage <= 1) return;
        ReadingHistoryPage--;
        RefreshReadingHistory();
    }

    [RelayCommand]
    private void NextReadingHistoryPage()
    {
        // HasNextReadingHistoryPage is set only by RefreshReadingHistory, so paging forward
        // depends on the previous load having seen a 51st row.
        if (!HasNextReadingHistoryPage) return;
        ReadingHistoryPage++;
        RefreshReadingHistory();
    }

    [RelayCommand]
    private void RunBatchReading()
    {
        BatchResults.Clear();
        // Trims whitespace first and then surrounding double quotes, so a quoted pasted path
        // resolves. Whitespace inside the quotes is kept.
        var path = BatchCsvPath.Trim().Trim('"');
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            BatchStatus = "CSVファイルのパスが正しくありません。氏名,生年月日,性別 の3列CSVを指定してください。";
            return;
        }

        try
        {
            // Results are appended in the order the batch returns them. Total, Success, Failed and
            // the output path come from the same result object.
            var result = _batchReading.Execute(path, SelectedRuleSetId, null);
            foreach (var row in result.Rows)
                BatchResults.Add(row);
            BatchStatus = $"{result.Total} 件中 {result.Success} 件を鑑定しました（失敗 {result.Failed} 件）。結果CSV: {result.OutputCsvPath}";
            StatusMessage = "CSV一括鑑定を実行しました。";
        }
        catch (Exception ex)
        {
            BatchStatus = $"一括鑑定でエラーが発生しました: {ex.Message}";
        }
    }

    private void LoadPractice()
    {
        try
        {
            // Initialisation runs before every search. The status filter "すべて" is sent as an empty
            // filter, and paging uses the same 51-row probe as the reading history.
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            Appointments.Clear();
            var appointments = _listAppointments.SearchAsync(new FortuneKit.Application.Practice.AppointmentSearchQuery(AppointmentSearchText.Trim(), AppointmentStatusFilter == "すべて" ? "" : AppointmentStatusFilter, 51, (AppointmentPage - 1) * 50)).GetAwaiter().GetResult();
            HasNextAppointmentPage = appointments.Count > 50;
            foreach (var a in appointments.Take(50))
            {
                Appointments.Add(a);
            }
            AppointmentLoadStatus = Appointments.Count == 0
                ? "条件に一致する予約はありません。"
                : $"予約 {Appointments.Count} 件を表示中（{AppointmentPage}ページ）";

            // Revenue is recalculated only after the appointment list has loaded without error.
            RefreshRevenue();
        }
        catch (Exception ex)
        {
            // On failure the list is emptied, so edits cannot act on rows left over from an
            // earlier load.
            Appointments.Clear();
            AppointmentLoadStatus = "予約DBを読み込めません。登録・更新を中止してください: " + ex.Message;
            StatusMessage = AppointmentLoadStatus;
        }
    }

    // 売上サマリーを再計算する
    private void RefreshRevenue()
    {
        try
        {
            // Loads the summary first and then the last 12 months. MonthlyRevenue is cleared only
            // after the summary succeeds, so a failing summary leaves the previous months in
            // place.
            var summary = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            RevenueSummaryText = $"今月 {summary.MonthCount} 件 / 今月売上 {summary.MonthRevenue:N0} 円　｜　通算 {summary.TotalCount} 件 / {summary.TotalRevenue:N0} 円　｜　今後の予約 {summary.UpcomingCount} 件";
            MonthlyRevenue.Clear();
            foreach (var row in _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult())
            {
                MonthlyRevenue.Add(row);
            }
        }
        catch (Exception ex)
        {
            RevenueSummaryText = "売上集計を読み込めません: " + ex.Message;
            StatusMessage = RevenueSummaryText;
        }
    }

    // 符号付きで解析し、負の料金は不正として扱う。
    private static bool TryParseNonNegativeFee(string text, out int fee)
    {
        // A leading sign is allowed so that "-500" parses and is then refused by the check below,
        // instead of failing to parse.
        const System.Globalization.NumberStyles style =
            System.Globalization.NumberStyles.AllowLeadingWhite
            | System.Globalization.NumberStyles.AllowTrailingWhite
            | System.Globalization.NumberStyles.AllowLeadingSign
            | System.Globalization.NumberStyles.AllowThousands;
        // Tries the current culture and then the invariant culture, so "1,500" gives 1500 under
        // the invariant rules. When both fail, fee is 0 and the result is false.
        if (!int.TryParse(text.Trim(), style, System.Globalization.CultureInfo.CurrentCulture, out fee)
            && !int.TryParse(text.Trim(), style, System.Globalization.CultureInfo.InvariantCulture, out fee))
        {
            return false;
        }

        // A negative value returns false, but fee still holds it; "-500" leaves fee at −500.
        return fee >= 0;
    }

    [RelayCommand]
    private void ChoosePortableBackupFile()
    {
        var initialDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "SanmeigakuPro",
            "Backups");
        // A cancelled picker returns null, which keeps the previously chosen restore path.
        var selected = _openFilePicker.PickFile(
            "復元する算命学プロバックアップを選択",
            "算命学バックアップ (*.backup)|*.backup|すべてのファイル (*.*)|*.*",
            initialDirectory);
        if (selected is not null)
        {
            BackupRestorePath = selected;
        }
    }

    [RelayCommand]
    private async Task CreatePortableBackupAsync()
    {
        // Length counts UTF-16 code units, so an eight-character minimum can be met by fewer
        // visible characters when surrogate pairs are used.
        if (BackupRecoveryPassword.Length < 8)
        {
            PortableBackupStatus = "復元パスワードは8文字以上で入力してください。";
            return;
        }
        try
        {
            var outputDirectory = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "SanmeigakuPro",
                "Backups");
            // Writes into Documents\SanmeigakuPro\Backups under the user's profile, the same
            // folder the restore picker opens by default.
            var result = await _portableBackup.CreatePortableBackupAsync(outputDirectory, BackupRecoveryPassword);
            PortableBackupStatus = $"{result.Message}\n{result.OutputPath}";
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PortableBackupStatus = $"バックアップを作成できませんでした: {ex.Message}";
            StatusMessage = PortableBackupStatus;
        }
    }

    [RelayCommand]
    private async Task RestorePortableBackupAsync()
    {
        // Checks run in order: the file exists, the password is long enough, then the user
        // confirms. Declining the confirmation returns without changing any status text.
        if (!File.Exists(BackupRestorePath))
        {
            PortableBackupStatus = "復元する .backup ファイルを選択してください。";
            return;
        }
        if (BackupRecoveryPassword.Length < 8)
        {
            PortableBackupStatus = "バックアップ作成時の復元パスワードを入力してください。";
            return;
        }
        var confirmed = _confirmationDialog.Confirm(
            "バックアップの復元",
            "現在の顧客DB・鑑定履歴・メモ・プロフィール・設定を、選択したバックアップの内容で更新します。復元前データはロールバック用フォルダへ退避します。続行しますか？");
        if (!confirmed)
        {
            return;
        }
        try
        {
            // Restores into SanmeiDataRoot and asks for a restart, which suggests the running
            // session does not reload the restored data.
            var result = await _portableBackup.RestorePortableBackupAsync(BackupRestorePath, SanmeiDataRoot, BackupRecoveryPassword);
            PortableBackupStatus = result.Message;
            StatusMessage = "復元が完了しました。アプリを再起動してください。";
        }
        catch (Exception ex)
        {
            PortableBackupStatus = $"復元できませんでした。現在のデータはロールバックされました: {ex.Message}";
            StatusMessage = PortableBackupStatus;
        }
    }

    /// <summary>
    /// Re-evaluated on every access, under the user's local application data folder.
    /// </summary>
    private static string SanmeiDataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SanmeigakuPro");

    [RelayCommand]
    private void LookupSexagenary()
    {
        KanjiResults.Clear();
        // Splits on a hyphen, a wave dash or an en dash. Text without a separator yields one part;
        // parts beyond the second are ignored.
        var bounds = KanjiRange.Split(new[] { '-', '〜', '–' });
        int from;
        // A missing or unparsable start falls back to ten years before the current year. A missing
        // end becomes start + 30, so "1980" searches 1980 to 2010.
        from = bounds.Length >= 1 && int.TryParse(bounds[0].Trim(), out var f) ? f : DateTime.Now.Year - 10;
        int to;
        to = bounds.Length >= 2 && int.TryParse(bounds[1].Trim(), out var t) ? t : from + 30;
        // Reversed bounds are swapped, so "2000-1990" searches 1990 to 2000.
        if (to < from) (from, to) = (to, from);
        foreach (var m in SanmeigakuPro.Core.Services.SexagenaryLookup.FindDayPillarDates(KanjiQuery.Trim(), from, to))
            KanjiResults.Add(m);
        StatusMessage = KanjiResults.Count == 0
            ? $"「{KanjiQuery}」に一致する日が範囲内に見つかりませんでした。"
            : $"「{KanjiQuery}」の日柱は {from}〜{to} 年で {KanjiResults.Count} 日見つかりました。";
    }

    // 生成した下書きはメーラーへ貼り付けて使う。
    [RelayCommand]
    private void GenerateMailDraft()
    {
        if (LastChart is null)
        {
            MailDraftText = "鑑定実行後に下書きを生成できます。";
            return;
        }
        var name = LastChart.Input.DisplayName;
        // A blank BrandName falls back to a fixed label.
        var brand = string.IsNullOrWhiteSpace(BrandName) ? "算命学 鑑定" : BrandName;
        // First requires an entry whose Position is "胸". If there is none, it throws
        // InvalidOperationException, and nothing in this method catches it.
        var jinData = LastChart.JintaiStars.First(j => j.Position == "胸");
        // The summary section is the first four non-blank lines of PreviewText. Practitioner name
        // and contact lines are added only when they are not blank.
        MailDraftText =
            $"{name} 様\n\n" +
            $"この度は{brand}をご利用いただきありがとうございます。\n" +
            $"ご依頼の鑑定（テーマ: {ReadingTheme}）の結果をお送りします。\n\n" +
            "■ 命式の骨格\n" +
            $"中心星（元命） {LastChart.Genmei}・胸 {jinData.Star}・{LastChart.Tenchusatsu.GroupName}\n" +
            $"エネルギー {LastChart.EnergyTotal} 点\n\n" +
            $"■ 所見の要約\n{FirstLines(PreviewText, 4)}\n\n" +
            "詳しい鑑定書（PDF）を添付しております。ご不明点はお気軽にご返信ください。\n\n" +
            (string.IsNullOrWhiteSpace(PractitionerName) ? "" : PractitionerName + "\n") +
            (string.IsNullOrWhiteSpace(PractitionerContact) ? "" : PractitionerContact + "\n");
        StatusMessage = "鑑定書メールの下書きを生成しました（本文をコピーしてご利用ください）。";
    }

    // 命式データをJSONとして書き出す
    [RelayCommand]
    private void ExportChartJson()
    {
        if (LastChart is null)
        {
            JsonExportStatus = "鑑定実行後にエクスポートできます。";
            return;
        }
        try
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "SanmeigakuPro",
                "Exports");
            Directory.CreateDirectory(folder);
            // Splitting on invalid file-name characters and joining with "_" turns "A/B" into
            // "A_B". With second-resolution timestamps, two exports within one second write to the
            // same path, and WriteAllText overwrites it.
            var safeName = string.Join("_", LastChart.Input.DisplayName.Split(Path.GetInvalidFileNameChars()));
            var path = Path.Combine(folder, $"{safeName}_{DateTime.Now:yyyyMMdd_HHmmss}.json");

            // No naming policy is set, so the JSON property names match these member names. A null
            // Shugojin serialises PrimaryStems as null.
            var payload = new
            {
                DisplayName = LastChart.Input.DisplayName,
                BirthDate = LastChart.Input.BirthDate.ToString("yyyy-MM-dd"),
                Gender = LastChart.Input.Gender.ToString(),
                RuleSet = SelectedRuleSetName,
                Inyo = LastChart.Pillars.Select(p => new { p.Position, p.Pillar.Kanji, p.SelectedHiddenStem }),
                Genmei = LastChart.Genmei,
                Jintai = LastChart.JintaiStars.Select(j => new { j.Position, j.Star, j.SourceLabel }),
                Jusei = LastChart.JuseiEntries.Select(j => new { j.Period, j.Star, j.Energy }),
                EnergyTotal = LastChart.EnergyTotal,
                Tenchusatsu = LastChart.Tenchusatsu.GroupName,
                Shugojin = LastChart.Shugojin?.PrimaryStems,
                Elements = LastChart.ElementScores
            };
            File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(
                payload, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
            JsonExportStatus = $"JSONを書き出しました:\n{path}";
            StatusMessage = "命式JSONをエクスポートしました。";
        }
        catch (Exception ex)
        {
            JsonExportStatus = $"エクスポートに失敗しました: {ex.Message}";
        }
    }

    private static string FirstLines(string text, int lines)
    {
        // Blank or whitespace text returns a placeholder instead of an empty summary.
        if (string.IsNullOrWhiteSpace(text)) return "（鑑定文は未生成です）";
        // Turns CRLF into LF before splitting and drops lines that are only whitespace, so
        // "a\r\n\r\nb" counts as two lines.
        var all = text.Replace("\r\n", "\n").Split('\n')
            .Where(l => l.Trim().Length > 0);
        return string.Join("\n", all.Take(lines));
    }

    // 入力フォームの値から命式を再計算する
    public void RecomputeChart()
    {
        // Of the parse errors, only the trial out-of-range message reaches the status bar. A bad
        // date format returns here without any message.
        var profile = BuildBirthProfileFromIntake(out var error);
        if (profile is null)
        {
            if (IsTrial && error == TrialInputPolicy.OutOfRangeMessage)
            {
                StatusMessage = error;
            }

            return;
        }

        try
        {
            // On success, LastChart is replaced first, and the learning, practice, flashcard and
            // dashboard views are then reloaded from the new chart.
            var result = _executeReading.Execute(profile, SelectedRuleSetId, ReadingTheme, null);
            MonthlyFortunes = result.MonthlyFortunes;
            LastChart = result.Chart;
            Learning.Load(result.Chart);
            ReadingPractice.Load(result.Chart, ReadingTheme);
            Flashcards.Load();
            Dashboard.Refresh(Learning.ProgressSnapshot);
            PreviewText = ApplyTrialTextCap(result.Text.DraftText);
            var subjectKey = MakeReadingSubjectKey(profile, SelectedRuleSetId, ReadingTheme);
            // The editor text is overwritten only when it is empty or the subject key has changed.
            // Recomputing the same name, date, gender, rule set and theme keeps the user's edits,
            // while changing only the theme replaces them.
            if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
            {
                ReadingEditorText = ApplyTrialTextCap(result.Text.DeliveryText);
            }
            _readingSubjectKey = subjectKey;
            UpdateBirthOldCalendar(result.Chart.Input.BirthDate);
            // Comparison rows are filled only while the collection is empty, so rows from the
            // first successful computation remain on later recomputes.
            if (RuleSetComparisonRows.Count == 0)
            {
                foreach (var item in _executeReading.CompareAllRuleSets(profile, null))
                    RuleSetComparisonRows.Add(item);
            }
            RefreshCockpit();
        }
        catch
        {
            // 入力途中の不正値では命式を保持する
        }
    }

    /// <summary>
    /// Produces a key such as "Name|yyyyMMdd|Gender|ruleSetId|theme". Two profiles are treated as
    /// the same subject only when all five parts match.
    /// </summary>
    private static string MakeReadingSubjectKey(BirthProfile profile, string ruleSetId, string theme)
        => $"{profile.DisplayName}|{profile.BirthDate:yyyyMMdd}|{profile.Gender}|{ruleSetId}|{theme}";

    private string ApplyTrialTextCap(string text)
    {
        // Outside trial mode, or for empty text, the text is returned unchanged. In trial mode the
        // footer notice is appended.
        if (!IsTrial || string.IsNullOrEmpty(text)) return text;
        return text + TrialTextFooterNotice;
    }

    public BirthProfile? BuildBirthProfileFromIntake(out string? error)
    {
        error = null;
        if (!TryParseDate(IntakeBirthDateText, out var birthDate))
        {
            error = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return null;
        }

        // The trial restriction is checked only after the date parses, so a format error takes
        // priority.
        if (IsTrial && !TrialInputPolicy.IsAllowed(birthDate))
        {
            error = TrialInputPolicy.OutOfRangeMessage;
            return null;
        }

        // Accepts the short and long forms of each gender label after trimming; anything else
        // becomes Unknown.
        var gender = IntakeGenderText.Trim() switch
        {
            "男" or "男性" => FortuneKit.Domain.Gender.Male,
            "女" or "女性" => FortuneKit.Domain.Gender.Female,
            _ => FortuneKit.Domain.Gender.Unknown
        };
        // A blank display name falls back to a fixed default name.
        return new BirthProfile(
            string.IsNullOrWhiteSpace(IntakeDisplayName) ? "ご相談者" : IntakeDisplayName.Trim(),
            birthDate,
            gender);
    }

    [RelayCommand]
    private void SelectSampleChart(SampleChart sample)
    {
        var profile = new BirthProfile(sample.Title, sample.BirthDate, sample.Gender);
        // Always calculates with the "TAKAO_STANDARD" profile and the default value of every mode,
        // whatever rule set is currently selected.
        var chart = _engine.Calculate(profile, new CalculationProfile(
            "TAKAO_STANDARD",
            "高尾系標準",
            default(YearBoundaryMode),
            default(MonthBoundaryMode),
            default(HiddenStemMode),
            default(JintaiLayoutMode),
            default(LuckDirectionMode),
            default(LuckStartMode),
            default(ShugojinMode),
            default(IsouScopeMode),
            default(EnergyDisplayMode),
            default(VoidLabelMode)), null);
        Learning.LoadSample(sample, chart);
        // Uses a fixed theme here, not the current ReadingTheme.
        ReadingPractice.Load(chart, "総合鑑定");
        Flashcards.Load();
        Dashboard.Refresh(Learning.ProgressSnapshot);
    }

    /// <summary>
    /// Builds a full chart for the date, with Unknown gender and the same fixed default profile,
    /// and returns only the year pillar's kanji.
    /// </summary>
    public string YearPillarKanjiFor(DateOnly date) => _engine.Calculate(
        new BirthProfile("体感用", date, FortuneKit.Domain.Gender.Unknown),
        new CalculationProfile(
            "TAKAO_STANDARD",
            "高尾系標準",
            default(YearBoundaryMode),
            default(MonthBoundaryMode),
            default(HiddenStemMode),
            default(JintaiLayoutMode),
            default(LuckDirectionMode),
            default(LuckStartMode),
            default(ShugojinMode),
            default(IsouScopeMode),
            default(EnergyDisplayMode),
            default(VoidLabelMode)),
        null).YearPillar.Pillar.Kanji;
}
