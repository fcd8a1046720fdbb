/*
 * Holds the main window's bindable state. Each underscore field marked ObservableProperty gets a
 * generated public property that raises change notification (for example, _oldCalInputYear becomes
 * OldCalInputYear), which is why the class is partial. Inputs such as years, start dates and day
 * counts are kept as raw text, and a matching status string reports the outcome of each action.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FortuneKit.Presentation.ViewModels;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // ── プロフィール切り替え ──────────────────────────────────────────────
    [ObservableProperty] private string _userEnergyDisplay;
    [ObservableProperty] private string _userVoidDisplay;
    [ObservableProperty] private string _userRuleSetStatus;

    /// <summary>
    /// The lunar date is split into year, month and day plus a leap flag, because a lunar month can
    /// repeat as a leap month.
    /// </summary>
    [ObservableProperty] private string _birthOldCalendarText;
    [ObservableProperty] private string _oldCalInputYear;
    [ObservableProperty] private string _oldCalInputMonth;
    [ObservableProperty] private string _oldCalInputDay;
    [ObservableProperty] private bool _oldCalInputIsLeap;
    [ObservableProperty] private string _oldCalConvertStatus;

    [ObservableProperty] private bool _isPreviewBusy;
    /// <summary>
    /// Unlike the other status strings, this one is nullable, so the preview can have no message at
    /// all.
    /// </summary>
    [ObservableProperty] private string? _previewStatus;
    /// <summary>選択中テキストエクスポート形式の表示名。</summary>
    [ObservableProperty] private string _selectedTextExportFormatLabel;
    [ObservableProperty] private string _textExportStatus;
    /// <summary>
    /// The year inputs stay strings, so the binding accepts any typed text without a conversion
    /// error.
    /// </summary>
    [ObservableProperty] private string _perpetualCalendarPdfYearText;
    [ObservableProperty] private string _kaiunTechoYearText;
    [ObservableProperty] private string _snsStatusMessage;
    [ObservableProperty] private string _monthlyDeepReportYearText;
    [ObservableProperty] private string _monthlyDeepReportStatus;

    // ── 差分インテリジェンスレポート ──
    /// <summary>基準日上書き。</summary>
    [ObservableProperty] private DateTime? _diffReportFromDateOverride;
    /// <summary>比較基準の表示ラベル。</summary>
    [ObservableProperty] private string _diffReportBasisLabel;
    [ObservableProperty] private string _diffReportStatus;

    // ── ICS カレンダー出力 ──
    [ObservableProperty] private string _icsFromText;
    /// <summary>
    /// Start and length are stored as unparsed text.
    /// </summary>
    [ObservableProperty] private string _icsDaysText;
    [ObservableProperty] private string _icsExportStatus;

    // ── 卓実候補カレンダー ──
    /// <summary>選択中のライフイベント目的。</summary>
    [ObservableProperty] private string _takujitsuSelectedPurpose;
    /// <summary>
    /// This window is separate from the calendar export's start and day count.
    /// </summary>
    [ObservableProperty] private string _takujitsuFromText;
    [ObservableProperty] private string _takujitsuDaysText;
    [ObservableProperty] private string _takujitsuStatus;

    // ── 鑑定書文面（レターテンプレート）──
    [ObservableProperty] private string _followUpMonthsText;
    [ObservableProperty] private string _followUpKindFilter;
    [ObservableProperty] private string _followUpStatus;
    [ObservableProperty] private string _followUpLetterStatus;
    /// <summary>
    /// A plain flag for batch output, bound like the others.
    /// </summary>
    [ObservableProperty] private bool _batchIncludeTecho;
}
