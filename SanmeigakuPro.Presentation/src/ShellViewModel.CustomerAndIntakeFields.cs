/*
 * Holds the bindable state of the main screen as private fields, which the CommunityToolkit.Mvvm
 * source generator turns into public properties that raise change notifications; the class is
 * partial so that generated half can join it. Inputs such as dates, times, gender and years are
 * kept as raw text, so these properties do no parsing or validation. Intake and batch fields start
 * with example values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Presentation.Models;

namespace SanmeigakuPro.Presentation.ViewModels;

// Shell の ViewModel。顧客入力 → 計算 → 本文プレビュー（Text 層）→ プラグイン解説（DomainRule）を統合する。
public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Defaults to 0 and nothing here bounds it, so the property itself accepts negative values.
    /// </summary>
    [ObservableProperty]
    private int customerPage;

    [ObservableProperty]
    private bool hasNextCustomerPage;

    /// <summary>
    /// The Edit fields are kept apart from the New fields so an edit in progress and a new entry
    /// never share text.
    /// </summary>
    [ObservableProperty]
    private string editCustomerName = "";

    [ObservableProperty]
    private string editCustomerKana = "";

    [ObservableProperty]
    private string editCustomerBirthDate = "";

    [ObservableProperty]
    private string editCustomerBirthTime = "";

    [ObservableProperty]
    private string editCustomerGender = "";

    [ObservableProperty]
    private string editCustomerBirthPlace = "";

    [ObservableProperty]
    private string editCustomerMemo = "";

    [ObservableProperty]
    private string newCustomerKana = "";

    [ObservableProperty]
    private string newCustomerBirthTime = "";

    [ObservableProperty]
    private string newCustomerBirthPlace = "";

    [ObservableProperty]
    private string newCustomerMemo = "";

    /// <summary>
    /// Null means no second customer is chosen for pairing.
    /// </summary>
    [ObservableProperty]
    private CustomerListItem? selectedCompatibilityCustomerB;

    [ObservableProperty]
    private string selectedRuleSetId = "walk-ss-v1";

    [ObservableProperty]
    private string intakeDisplayName = "佐藤花子";

    [ObservableProperty]
    private string intakeBirthDateText = "1990-06-15";

    [ObservableProperty]
    private string intakeGenderText = "F";

    [ObservableProperty]
    private string readingTheme = "全体";

    /// <summary>
    /// Nullable although it starts as "", so bindings must cope with null.
    /// </summary>
    [ObservableProperty]
    private string? previewText = "";

    [ObservableProperty]
    private string? readingEditorText = "";

    [ObservableProperty]
    private string? compatibilityPairInsight = "";

    [ObservableProperty]
    private string alertSummary = "";

    /// <summary>
    /// Kept as text, so "35" has to be parsed before use as a number.
    /// </summary>
    [ObservableProperty]
    private string longTermYears = "35";

    [ObservableProperty]
    private string longTermStatus = "";

    [ObservableProperty]
    private string readingHistoryStatus = "";

    /// <summary>
    /// Null when no history row is selected.
    /// </summary>
    [ObservableProperty]
    private ReadingHistoryRow? selectedReadingHistory;

    [ObservableProperty]
    private string readingHistoryDetail = "";

    [ObservableProperty]
    private int readingHistoryPage;

    [ObservableProperty]
    private bool hasNextReadingHistoryPage;

    /// <summary>
    /// This is a relative path, so .NET file APIs would resolve it against the process working
    /// directory.
    /// </summary>
    [ObservableProperty]
    private string batchCsvPath = "input/customers_onboarding_template.csv";

    [ObservableProperty]
    private string batchStatus = "";

    [ObservableProperty]
    private string dateJudgeText = "";
}
