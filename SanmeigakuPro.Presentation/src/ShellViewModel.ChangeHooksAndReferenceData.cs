/*
 * Supplies the shell view model with its change hooks (screen, customer, rule set, intake fields,
 * history, appointment, nav item and follow-up filter), fixed reference data and two small
 * handlers. The data
 * comprises a help table whose keyword lists are matched in order to pick an answer, a core
 * glossary term list, one fixed calculation profile, a body-region reading table and an
 * ordinal-keyed priority map where a lower number comes first. One handler opens a theme's detail
 * screen at a chosen year. The other refreshes the PDF report visibility flag. All tables are
 * static readonly, so every instance shares one copy.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Assigning SelectedScreen inside its own change handler runs this handler again with the new
    /// value. The early returns keep the title and nav sync from running twice for one change.
    /// </summary>
    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // ロック時は鑑定/顧客/履歴などの編集画面を見せない。
        if (IsLocked && value != AppScreen.ManualActivation)
        {
            // While locked, every target except ManualActivation is replaced by ManualActivation.
            // That value passes this check on re-entry, so the redirect cannot loop.
            SelectedScreen = AppScreen.ManualActivation;
            return;
        }

        if (!AppScreenPolicy.IsAllowed(value))
        {
            // Screens the policy rejects send the user to the dashboard instead of the requested
            // screen.
            NavigateToDashboard();
            return;
        }

        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
    }

    /// <summary>
    /// The order matters. The intake form is filled from the client before the chart is recomputed
    /// from those fields, and the history page is reset to 1 before the history reloads. A null
    /// client also passes through every step.
    /// </summary>
    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        ApplyCustomerToIntake(value);
        LoadSelectedCustomerDetails(value);
        RecomputeChart();
        ReadingHistoryPage = 1;
        RefreshReadingHistory();
    }

    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RecomputeChart();
    }

    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    partial void OnSelectedReadingHistoryChanged(ReadingHistoryRow? value)
    {
        // Builds a header of time, theme and rule set, then a blank line, then the reading text.
        // Older rows without a text snapshot show a fixed notice instead. A chart snapshot section
        // is added only when its JSON is not blank. Clearing the selection empties the detail.
        ReadingHistoryDetail = value is null
            ? string.Empty
            : $"{value.When}／{value.Theme}／{value.RuleSet}\n\n"
                + (string.IsNullOrWhiteSpace(value.ReadingText)
                    ? "（旧形式のため鑑定文スナップショットはありません）"
                    : value.ReadingText)
                + (string.IsNullOrWhiteSpace(value.ChartSnapshotJson)
                    ? string.Empty
                    : "\n\n命式スナップショット\n" + value.ChartSnapshotJson);
    }

    partial void OnSelectedAppointmentChanged(AppointmentDto? value)
    {
        // Deselecting an appointment leaves the form fields as they are rather than clearing them.
        if (value is null)
        {
            return;
        }

        NewAppointmentName = value.CustomerName;
        NewAppointmentDate = value.ScheduledAt.LocalDateTime.ToString("yyyy/MM/dd HH:mm");
        // The invariant culture always writes the fee with a '.' decimal separator, whatever the
        // machine's locale.
        NewAppointmentFee = value.Fee.ToString(CultureInfo.InvariantCulture);
        NewAppointmentTheme = value.Theme;
        NewAppointmentMemo = value.Memo;
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // Changes are ignored while the nav sync flag is set or the item is null, so only a user's
        // pick in the nav list moves SelectedScreen.
        if (_isSyncingNav || value is null)
        {
            return;
        }

        SelectedScreen = value.Screen;
    }

    partial void OnFollowUpKindFilterChanged(string value)
    {
        // The follow-up center is refreshed only when it already holds targets or events, so
        // changing the filter before anything is loaded does no work.
        if (FollowUpTargets.Count > 0 || FollowUpEvents.Count > 0)
        {
            RefreshFollowUpCenter();
        }
    }

    /// <summary>
    /// The year is applied to the detail view model before SelectedScreen changes, so the detail is
    /// already set to that year when its screen is selected.
    /// </summary>
    private void ShowThemeDetailForYear(ThemeKind theme, int year)
    {
        var detail = ThemeDetailViewModelFor(theme);
        // A theme with no detail view model leaves both the year and the current screen untouched.
        if (detail == null) return;
        detail.ApplySelectedYear(year);
        SelectedScreen = ScreenFor(theme);
    }

    /// <summary>
    /// The signature matches NotifyCollectionChangedEventHandler. Any add, remove, reset or move
    /// re-raises ShowPdfReport, so bindings re-read that derived flag from the changed collection.
    /// </summary>
    private void OnPdfReportSourceChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        OnPropertyChanged(nameof(ShowPdfReport));
    }

    // (キーワード配列 → 回答文) の対応表（上から順に当たった回答を返す）
    private static readonly (string[] Keywords, string Answer)[] FaqEntries =
    [
        (["鑑定", "手順", "やり方", "始め", "入力", "実行", "生年月日", "性別"],
         "鑑定の手順: 左メニュー「鑑定実行」で氏名・生年月日・性別・鑑定テーマを入力し、「この内容で鑑定実行」を押します。算命学は年月日で観るため出生時刻は不要です。"),
        (["テーマ", "恋愛", "結婚", "仕事", "転職", "金運", "健康", "総合"],
         "鑑定テーマ: 「鑑定実行」画面で総合鑑定/恋愛/結婚/仕事/転職/健康/金運から選びます。選んだテーマを深掘りした鑑定文になります。"),
        (["旧暦", "太陰", "和暦変換"],
         "旧暦からの入力: 旧暦の生年月日しか分からない場合は、「鑑定実行」画面の「旧暦から入力」に年・月・日（必要なら閏月）を入れて「新暦に変換」を押すと、生年月日へ反映されます。"),
        (["PDF", "保存先", "保存", "出力", "鑑定書", "印刷", "フォルダ", "場所"],
         "PDF鑑定書: 左メニュー「PDF出力」で標準版/要約版/年運/相性を作成します。保存先は「作成」を押したときにフォルダを選べます。「作成のたびに保存先を選ぶ」のチェックを外すと既定フォルダへ直接保存され、「保存先を変更」で既定の保存先を設定できます。"),
        (["AI", "仕上げ", "自然", "文章"],
         "AI文章仕上げ: 「鑑定文」画面の「AI文章仕上げ」で、鑑定文をより自然な日本語へ整えられます。処理はこのPC内で完結し、外部送信はありません。"),
        (["流派", "ユーザー定義", "計算", "設定", "高尾"],
         "流派の変更: 左下「使用流派」で切り替えます。「流派・マスタ」画面で『ユーザー定義』流派の各項目（蔵干・人体星図配置・立運など）を選んで保存できます。"),
        (["冬至", "冬至説", "立春説", "年切替", "年柱"],
         "冬至説って何？立春説と何が違う？: 1年の切り替わりを立春（2月4日ごろ）でなく冬至（12月22日ごろ）とする考え方です。冬至〜立春生まれの人は年柱が1つ進み、大運の順逆や人体星図も変わることがあります。本ソフトでは流派設定で切り替えられます（既定は立春）。"),
        (["バックアップ", "復元"],
         "バックアップ: 「設定」→「バックアップ作成」で顧客データを暗号化して書き出します。保存先はドキュメント\\SanmeigakuPro\\Backups です。"),
        (["顧客", "登録", "予約", "売上"],
         "顧客・予約・売上: 「顧客管理」で顧客を登録、「予約・売上」で予約や売上を管理できます。"),
        (["ライセンス", "認証", "製品版", "認証キー", "体験版"],
         "ライセンス認証: 購入時にお渡しするライセンスキーを「手動認証」画面に貼り付けて「認証を実行」すると製品版になります。インターネット接続は不要です。"),
    ];

    // ---- 鑑定の根拠（用語集）----
    private static readonly string[] CoreGlossaryTerms =
        ["人体星図", "十大主星", "十二大従星", "天中殺", "元命", "陰占", "陽占", "位相法", "守護神", "大運", "エネルギー"];

    /// <summary>
    /// The alerts use the standard profile (高尾系標準), the same one the follow-up detector uses.
    /// </summary>
    private static readonly CalculationProfile AlertCalcProfile = SanmeigakuPro.Core.Services.FollowUpDetector.DefaultProfile;

    /// <summary>
    /// Each entry holds a body position, its direction and its meaning, in that order. For example,
    /// the entry for 頭 maps to 北 and 目上・精神世界.
    /// </summary>
    private static readonly (string Position, string Direction, string Meaning)[] RegionReadingMap =
    [
        ("頭", "北", "目上・精神世界"), ("腹", "南", "部下・現実生活"), ("左手", "東", "社会・仲間"),
        ("右手", "西", "配偶者・家庭"), ("胸", "中央", "本人の本質"),
    ];

    // 一生運の配慮ポイントの優先度（小さいほど先に出す）
    private static readonly Dictionary<string, int> LifetimeIsouPriority = new(StringComparer.Ordinal)
    {
        ["天剋地冲"] = 0,
        ["三合会局"] = 1,
        ["支冲"] = 2,
    };
}
