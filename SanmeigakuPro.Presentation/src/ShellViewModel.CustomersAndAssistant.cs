/*
 * Drives the main window's command logic: it maps the selected screen to its heading, runs
 * customer create, update, delete, search and paging through application use cases, loads and
 * saves a user-defined rule profile, converts old-calendar dates into the intake birth date, and
 * builds assistant and social-post text from the last computed chart. Every command reports its
 * outcome through StatusMessage. Customer commands that change data reload the list through
 * LoadCustomers and then reselect the customer by id. Asynchronous use cases are waited on
 * synchronously, so each command has finished its store work before it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Licensing;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Application;
using FortuneKit.Application.Customers;
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Application;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>画面上部に大きく出す、今いる画面の題名。</summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRunDiagnostics => "初回起動・自動診断",
        AppScreen.ManualActivation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.CustomerManagement => "顧客管理",
        AppScreen.IntakeExecution => "鑑定入力・鑑定実行",
        AppScreen.ChartWorkbench => "命式ワークベンチ（陰占・人体星図）",
        AppScreen.ChartDetails => "位相法・天中殺",
        AppScreen.AdvancedTechniques => "高度技法（異常干支・五本能・開運）",
        AppScreen.LifeReading => "看命法（運気の流れ・六親・適職・健康）",
        AppScreen.DestinyAnalysis => "宿命分析（身強身弱・スケール・特殊命式）",
        AppScreen.FortuneCycles => "大運・年運・月運",
        AppScreen.RuleSetComparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.ReadingTextEditor => "鑑定文エディタ",
        AppScreen.PdfReport => "PDF鑑定書作成",
        AppScreen.RuleSetSettings => "流派ルール設定",
        AppScreen.MasterDataManagement => "マスタ管理",
        AppScreen.Practice => "予約・売上・択日",
        AppScreen.AiAssistant => "AIアシスタント（使い方・用語の案内）",
        AppScreen.Settings => "設定・バックアップ・ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.PerpetualCalendar => "干支万年暦",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.LibraryViewer => "解説文庫ビューア",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.LecturerKit => "講師キット（教材ジェネレーター）",
        AppScreen.FollowUpCenter => "フォローセンター（転機検出・フォローレター）",
        AppScreen.SnsStudio => "SNS投稿素材スタジオ",
        AppScreen.SocialPost => "SNS投稿下書き",
        AppScreen.PresentationMode => "プレゼンモード",
        AppScreen.ThemeLifeMap => "テーマ別ライフマップ",
        AppScreen.ThemeWealth => "金運（テーマ別ライフマップ）",
        AppScreen.ThemeHealth => "健康・体調（テーマ別ライフマップ）",
        AppScreen.ThemeRelationship => "恋愛・結婚（テーマ別ライフマップ）",
        AppScreen.ThemeCareer => "仕事・転職（テーマ別ライフマップ）",
        AppScreen.ThemeMoving => "住まい・移動（テーマ別ライフマップ）",
        _ => ProductName
    };

    /// <summary>
    /// Guard for the delete command. The generated command reads it as CanExecute, so deletion is
    /// offered only while a customer is selected.
    /// </summary>
    public bool CanDeleteSelectedCustomer => SelectedCustomer is not null;

    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        // Captures the selection once, so the later Customers.Remove call and the status text use
        // the same instance even after SelectedCustomer is reassigned.
        var customer = SelectedCustomer;
        if (customer is null) return;
        // Nothing is deleted unless the user confirms. Cancelling returns with the list and the
        // status message unchanged.
        if (!_confirmationDialog.Confirm("顧客の削除",
            $"顧客「{customer.DisplayName}」を削除します。\nこの顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？"))
        {
            return;
        }
        try
        {
            // A failure here stops the command before the notes or the list are touched, so the
            // on-screen list still matches the store.
            _deleteCustomer.ExecuteAsync(customer.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }

        // 顧客の削除に連動して、その顧客の鑑定メモも削除する。
        string? noteDeleteNotice = null;
        // Notes are deleted only after the customer deletion succeeded. A failure here is
        // reported, but it does not undo the customer deletion, and the list is still updated.
        try
        {
            _cockpitNoteStore.DeleteAll(customer.CustomerId);
        }
        catch (Exception ex)
        {
            noteDeleteNotice = "顧客は削除しましたが、鑑定メモの削除に失敗しました: " + ex.Message;
        }

        // Reloads the list, stepping back a page when the current page is now empty, then selects
        // the first entry, or null when the list is empty.
        LoadCustomers();
        if (Customers.Count == 0 && CustomerPage > 1)
        {
            CustomerPage--;
            LoadCustomers();
        }
        SelectedCustomer = Customers.FirstOrDefault();
        // A note-deletion failure message takes precedence over the success message.
        StatusMessage = noteDeleteNotice ?? $"顧客「{customer.DisplayName}」を削除しました。";
    }

    [RelayCommand]
    private void UpdateSelectedCustomer()
    {
        if (SelectedCustomer is null)
        {
            StatusMessage = "更新する顧客を選択してください。";
            return;
        }
        // Validation runs before any store call. The name must be non-blank and the birth date
        // must parse; otherwise the command stops with a message.
        if (string.IsNullOrWhiteSpace(EditCustomerName) || !TryParseDate(EditCustomerBirthDate, out var birthDate))
        {
            StatusMessage = "氏名と正しい生年月日（yyyy/MM/dd）を入力してください。";
            return;
        }
        TimeOnly? birthTime;
        try
        {
            // ParseOptionalTime signals a malformed time with a FormatException, and its message
            // is shown to the user as it is.
            birthTime = ParseOptionalTime(EditCustomerBirthTime);
        }
        catch (FormatException ex)
        {
            StatusMessage = ex.Message;
            return;
        }
        var gender = ParseGender(EditCustomerGender);
        try
        {
            // Every text field is trimmed before saving.
            var result = _updateCustomer.ExecuteAsync(new UpdateCustomerRequest(
                SelectedCustomer.CustomerId, EditCustomerName.Trim(), EditCustomerKana.Trim(), birthDate,
                birthTime, gender, EditCustomerBirthPlace.Trim(), EditCustomerMemo.Trim())).GetAwaiter().GetResult();
            var customerId = result.CustomerId;
            // Reloads the current page and reselects by the id returned from the update. If that
            // customer is not on the reloaded page, FirstOrDefault leaves the selection null.
            LoadCustomers();
            SelectedCustomer = Customers.FirstOrDefault(x => x.CustomerId == customerId);
            StatusMessage = $"顧客「{result.DisplayName}」の情報を更新しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客情報を更新できませんでした: " + ex.Message;
        }
    }

    [RelayCommand]
    private void SearchCustomers()
    {
        // A new search starts from page 1 instead of keeping the previous page number.
        CustomerPage = 1;
        LoadCustomers();
    }

    [RelayCommand]
    private void PreviousCustomerPage()
    {
        // Pages are 1-based, and on the first page the command does nothing.
        if (CustomerPage <= 1) return;
        CustomerPage--;
        LoadCustomers();
    }

    [RelayCommand]
    private void NextCustomerPage()
    {
        // Moves forward only while HasNextCustomerPage is true, so the counter never advances past
        // the last loaded page.
        if (!HasNextCustomerPage) return;
        CustomerPage++;
        LoadCustomers();
    }

    [RelayCommand]
    private void Navigate(AppScreen screen) => SelectedScreen = screen;

    // ------------------------------------------------------------------
    // ユーザー定義の流派ルール
    // ------------------------------------------------------------------

    private void LoadUserRuleSet()
    {
        // Turns each stored axis value of the user profile into its display label, so the settings
        // editors show the saved choices. SaveUserRuleSet performs the reverse mapping with Parse.
        var profile = _getUserRuleSet.Execute();
        UserYearBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.YearBoundary, profile.YearBoundary);
        UserMonthBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.MonthBoundary, profile.MonthBoundary);
        UserHiddenStem = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.HiddenStem, profile.HiddenStem);
        UserJintaiLayout = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.JintaiLayout, profile.JintaiLayout);
        UserLuckDirection = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckDirection, profile.LuckDirection);
        UserLuckStart = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.LuckStart, profile.LuckStart);
        UserShugojin = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Shugojin, profile.Shugojin);
        UserIsouScope = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.IsouScope, profile.IsouScope);
        UserEnergyDisplay = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.EnergyDisplay, profile.EnergyDisplay);
        UserVoidDisplay = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.VoidDisplay, profile.VoidDisplay);
    }

    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // Rebuilds the profile from the ten label fields under the fixed id USER_DEFINED, which is
        // the same id compared against SelectedRuleSetId below.
        var profile = new CalculationProfile(
            "USER_DEFINED", "ユーザー定義",
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.YearBoundary, UserYearBoundary),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.MonthBoundary, UserMonthBoundary),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.HiddenStem, UserHiddenStem),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.JintaiLayout, UserJintaiLayout),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.LuckDirection, UserLuckDirection),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.LuckStart, UserLuckStart),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Shugojin, UserShugojin),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.IsouScope, UserIsouScope),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.EnergyDisplay, UserEnergyDisplay),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.VoidDisplay, UserVoidDisplay));
        _saveUserRuleSet.Execute(profile);
        UserRuleSetStatus = $"ユーザー定義流派を保存しました（{DateTime.Now:HH:mm}）。鑑定で『ユーザー定義』を選ぶと反映されます。";
        StatusMessage = "ユーザー定義流派を保存しました。";
        // The chart is recomputed only when the user-defined set is the active one; otherwise the
        // saved profile takes effect when it is next chosen.
        if (SelectedRuleSetId == "USER_DEFINED") RecomputeChart();
    }

    private void UpdateBirthOldCalendar(DateOnly birthDate)
    {
        // A null result means the date is outside the supported range, and the text then shows the
        // supported year span instead of a date.
        var old = JapaneseOldCalendar.ToOldCalendar(birthDate);
        BirthOldCalendarText = old?.Format()
            ?? $"旧暦変換は{JapaneseOldCalendar.MinSupported:yyyy}〜{JapaneseOldCalendar.MaxSupported:yyyy}年に対応（範囲外）";
    }

    [RelayCommand]
    private void ConvertOldToGregorian()
    {
        // All three fields must parse as integers after trimming. A failure in any one of them
        // stops the command before conversion.
        if (!int.TryParse(OldCalInputYear.Trim(), out var oy)
            || !int.TryParse(OldCalInputMonth.Trim(), out var om)
            || !int.TryParse(OldCalInputDay.Trim(), out var od))
        {
            OldCalConvertStatus = "旧暦の年・月・日は半角数字で入力してください。";
            return;
        }
        // Null means no Gregorian date matched this year, month, day and leap flag. The status
        // message then names the supported year span.
        var gregorian = JapaneseOldCalendar.ToGregorian(oy, om, od, OldCalInputIsLeap);
        if (gregorian is null)
        {
            OldCalConvertStatus = $"該当する新暦が見つかりませんでした（対応 {JapaneseOldCalendar.MinSupported:yyyy}〜{JapaneseOldCalendar.MaxSupported:yyyy}年・月日や閏指定をご確認ください）。";
            return;
        }
        // Writes the result straight into the intake birth date as yyyy/MM/dd, the same format the
        // customer editors ask for; for example, a converted 5 March 1990 becomes 1990/03/05.
        IntakeBirthDateText = gregorian.Value.ToString("yyyy/MM/dd");
        OldCalConvertStatus = $"旧暦{oy}年{(OldCalInputIsLeap ? "閏" : "")}{om}月{od}日 → 新暦 {gregorian.Value:yyyy/MM/dd} を生年月日に反映しました。";
        StatusMessage = "旧暦から新暦へ変換しました。";
    }

    // ------------------------------------------------------------------
    // AIアシスタント
    // ------------------------------------------------------------------

    protected override string BuildAssistantSystemPrompt(string question)
    {
        // Answering rules come first, then the optional guide and glossary sections, then the
        // chart section. The chart section always appears, even when no reading has run yet.
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("あなたは算命学鑑定ソフト『算命学プロ鑑定ソフト』に組み込まれた、親切な日本語アシスタントです。");
        sb.AppendLine("下の【ガイド】【用語辞典】【今の鑑定】に書かれた範囲だけを根拠に、質問に直接関係することだけを簡潔に（目安2〜4文）答えてください。");
        sb.AppendLine("質問と関係のない機能の説明を混ぜないこと。根拠に無いことは推測せず、『鑑定結果の画面をご確認ください』『販売者へお問い合わせください』と案内すること。");
        sb.AppendLine("新しい運勢の予言や断定はしないこと。占いの最終的な判断はアプリの計算結果が正です。敬体で答えること。");
        sb.AppendLine("回答は3〜5文の平易な日本語で簡潔に。確信が持てないことは推測せず、『その情報は持っていません』と答えること。占い結果の断定や将来の保証はしないこと。");
        sb.AppendLine();

        // The guide section always has entries, because SelectRelevantFaq falls back to fixed
        // entries. The glossary section is skipped when even its fallback finds nothing.
        var faq = SelectRelevantFaq(question);
        if (faq.Count > 0)
        {
            sb.AppendLine("【ガイド（アプリの使い方）】");
            foreach (var item in faq) sb.AppendLine("・" + item);
            sb.AppendLine();
        }

        var glossary = SelectRelevantGlossary(question);
        if (glossary.Count > 0)
        {
            sb.AppendLine("【用語辞典】");
            foreach (var (label, value) in glossary) sb.AppendLine($"・{label}：{value}");
            sb.AppendLine();
        }

        sb.AppendLine("【今の鑑定(表示中の命式)】");
        sb.AppendLine(CurrentChartSummaryForAi());
        return sb.ToString();
    }

    /// <summary>
    /// SNS投稿スタジオ用：現在の鑑定から占いテーマとして投稿に使える要点だけを抽出する。
    /// </summary>
    protected override string? BuildSocialPostTopicSummary()
    {
        // Returns null when no chart has been computed yet, so there is no topic material.
        var chart = LastChart;
        if (chart is null) return null;

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"占術: 算命学（{SelectedRuleSetName}）");
        sb.AppendLine($"中心星（元命）: {chart.Genmei}");
        sb.AppendLine($"{chart.Tenchusatsu.GroupName}: {chart.Tenchusatsu.Summary}");
        sb.AppendLine($"身強・身弱: {chart.ShenStrength.Verdict}");
        sb.AppendLine($"宿命のスケール: {chart.DestinyScale.ScaleLabel}");
        // The luck-improvement hint line is added only when the hint has text.
        if (!string.IsNullOrWhiteSpace(chart.KaiunGuide.Action))
        {
            sb.AppendLine($"開運のヒント: {chart.KaiunGuide.Action}");
        }
        return sb.ToString();
    }

    /// <summary>算命学の投稿に付けるハッシュタグの基本。</summary>
    protected override IReadOnlyList<string>? SocialPostHashtagSeeds =>
        ["算命学", "占い", "命式"];

    /// <summary>投稿に入れてはいけない語（鑑定対象者の氏名）。</summary>
    protected override IReadOnlyList<string>? SocialPostForbiddenTerms
    {
        get
        {
            // The client's name is the only forbidden term. The property is null when there is no
            // chart or the name is blank.
            var chart = LastChart;
            return chart is null || string.IsNullOrWhiteSpace(chart.Input.DisplayName)
                ? null
                : [chart.Input.DisplayName];
        }
    }

    // ---- 知識ベースの検索 ----

    /// <summary>質問の単語が含まれるガイドを2件たどる。見つからなければ既定のガイドを返す。</summary>
    private static List<string> SelectRelevantFaq(string question)
    {
        // Scores each entry by how many of its keys occur verbatim in the question, using ordinal
        // matching with no case folding, keeps positive scores and takes the top two. For example,
        // entries scoring 3, 1 and 2 yield the 3 and the 2 entries; ties keep catalog order
        // because OrderByDescending is stable.
        var scored = FaqEntries
            .Select(e => (e.Answer, Score: e.Keywords.Count(k => question.Contains(k, StringComparison.Ordinal))))
            .Where(x => x.Score > 0)
            .OrderByDescending(x => x.Score)
            .Take(2)
            .Select(x => x.Answer)
            .ToList();
        if (scored.Count == 0)
        {
            // With no keyword match, falls back to two fixed catalog entries, so the guide is
            // never empty.
            scored = [FaqEntries[0].Answer, FaqEntries[3].Answer];
        }
        return scored;
    }

    /// <summary>質問に含まれる用語を用語辞典から拾う。見つからなければ基本の用語を短く渡す。</summary>
    private static List<(string Label, string Value)> SelectRelevantGlossary(string question)
    {
        // A glossary entry counts as a hit only when its whole label appears in the question.
        var hits = MasterCatalog.Glossary
            .Where(g => question.Contains(g.Label, StringComparison.Ordinal))
            .Select(g => (g.Label, g.Value))
            .ToList();
        if (hits.Count == 0)
        {
            // Fallback takes up to eight entries whose labels contain any of CoreGlossaryTerms,
            // and it can still come back empty.
            hits = MasterCatalog.Glossary
                .Where(g => CoreGlossaryTerms.Any(t => g.Label.Contains(t, StringComparison.Ordinal)))
                .Select(g => (g.Label, g.Value))
                .Take(8)
                .ToList();
        }
        return hits;
    }

    private string CurrentChartSummaryForAi()
    {
        // Without a chart, the summary is an instruction to run a reading, so the prompt still has
        // something under its chart heading.
        var chart = LastChart;
        if (chart is null)
        {
            return "まだ鑑定が実行されていません。『鑑定実行』画面で生年月日などを入力して鑑定すると、ここに命式が入ります。";
        }
        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"対象: {chart.Input.DisplayName} 様／陰占: 年{chart.YearPillar.Pillar.Kanji}・月{chart.MonthPillar.Pillar.Kanji}・日{chart.DayPillar.Pillar.Kanji}／日干: {chart.DayStem}");
        sb.AppendLine($"中心星（元命）: {chart.Genmei}／人体星図: {string.Join("・", chart.JintaiStars.Select(j => j.Position + j.Star))}");
        sb.AppendLine($"十二大従星: {string.Join("・", chart.JuseiEntries.Select(j => $"{j.Period}{j.Star}{j.Energy}点"))}（合計{chart.EnergyTotal}点）");
        // FirstOrDefault yields 0 when there are no upcoming years, and the greater-than-zero test
        // then shows a dash.
        var upcoming = chart.Tenchusatsu.UpcomingYears.FirstOrDefault();
        sb.AppendLine($"{chart.Tenchusatsu.GroupName}（直近の該当年: {(upcoming > 0 ? $"{upcoming}年" : "—")}）／守護神: {chart.Shugojin?.PrimaryStems ?? "—"}");
        // Age is only the difference in calendar years: a current year 35 above the birth year
        // gives 35 even before the birthday. The first cycle whose inclusive range holds that age
        // is reported, and if none does, the line is skipped.
        var age = DateTime.Now.Year - chart.Input.BirthDate.Year;
        var current = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge);
        if (current is not null) sb.AppendLine($"現在の大運: {current.Pillar.Kanji}（{current.StartAge}〜{current.EndAge}歳・{current.Shusei}・{current.Jusei}）");
        return sb.ToString();
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        // BuildBirthProfileFromIntake returns null together with an error message when the intake
        // input is invalid.
        var profile = BuildBirthProfileFromIntake(out var error);
        if (profile is null)
        {
            StatusMessage = error;
            return;
        }

        // 体験版には顧客登録件数の上限がある。
        if (IsTrial && Customers.Count >= 5)
        {
            StatusMessage = "体験版では顧客登録は5件までです。ライセンス認証で無制限になります（設定→ライセンス）。";
            return;
        }

        // 重複登録を防ぐ：同じ氏名・生年月日・性別の顧客が既にあれば確認する。
        try
        {
            // Searches by the new name, then counts as a duplicate only a case-insensitive exact
            // name match that also has the same birth date and gender.
            var duplicates = _searchCustomers.ExecuteAsync(new CustomerSearchQuery(profile.DisplayName, 100, 0))
                .GetAwaiter().GetResult();
            var isDuplicate = duplicates.Any(x =>
                x.DisplayName.Equals(profile.DisplayName, StringComparison.OrdinalIgnoreCase)
                && x.BirthDate == profile.BirthDate
                && x.Gender == profile.Gender);
            // A possible duplicate blocks registration only if the user declines the confirmation.
            if (isDuplicate
                && !_confirmationDialog.Confirm("重複の可能性", "同じ氏名・生年月日・性別の顧客が既に登録されています。それでも登録しますか？"))
            {
                return;
            }
        }
        catch (Exception ex)
        {
            // 重複確認に失敗したのに黙って登録すると、重複行が入るおそれがある。
            StatusMessage = "顧客DBを確認できないため登録を中止しました: " + ex.Message;
            return;
        }

        try
        {
            // A malformed time throws here before the create call, so the catch below reports it
            // and nothing is saved.
            var birthTime = ParseOptionalTime(NewCustomerBirthTime);
            var created = _createCustomer.ExecuteAsync(new CreateCustomerRequest(
                profile.DisplayName, NewCustomerKana.Trim(), profile.BirthDate, birthTime, profile.Gender,
                NewCustomerBirthPlace.Trim(), NewCustomerMemo.Trim())).GetAwaiter().GetResult();
            // After a successful save, the sample-fallback flag is cleared, the list reloads from
            // page 1, and the new customer is selected by its returned id.
            CustomersAreSampleFallback = false;
            CustomerPage = 1;
            LoadCustomers();
            SelectedCustomer = Customers.FirstOrDefault(x => x.CustomerId == created.CustomerId);
            // Only the optional fields are cleared. Name, birth date and gender come from the
            // intake profile and are left as they are.
            NewCustomerKana = "";
            NewCustomerBirthTime = "";
            NewCustomerBirthPlace = "";
            NewCustomerMemo = "";
            StatusMessage = $"顧客「{profile.DisplayName}」を登録しました。";
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客を保存できませんでした。一覧には追加していません: " + ex.Message;
        }
    }
}
