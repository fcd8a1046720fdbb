/*
 * Holds the shell view model's bindable state as CommunityToolkit.Mvvm observable partial
 * properties. The toolkit's source generator writes each property body. A setter compares the new
 * value with the old one using the default equality comparer. It raises PropertyChanging and
 * PropertyChanged and calls the generated OnXxxChanging/OnXxxChanged hooks only when the value
 * differs, so assigning an equal value notifies nothing. Text fields start as string.Empty, so
 * bound controls and string handling see an empty value rather than null until something is
 * assigned.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Abstractions;
using FortuneKit.Application.Backup;
using FortuneKit.Application.Practice;
using FortuneKit.Chasen;
using FortuneKit.Chasen.Kanji;
using FortuneKit.Core.Time;
using FortuneKit.Domain.Judgment.KanjiOmikuji;
using FortuneKit.Domain.Judgment.KomichiOmikuji;
using FortuneKit.Domain.Relation;
using FortuneKit.Diagnostics;
using FortuneKit.Diagnostics.Portability;
using FortuneKit.Domain.Shared;
using FortuneKit.Domain.Texts;
using FortuneKit.Domain.Time;
using FortuneKit.Licensing;
using FortuneKit.Ops;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Presentation.Features.Analysis;
using FortuneKit.Presentation.Features.Appointments;
using FortuneKit.Presentation.Features.Backup;
using FortuneKit.Presentation.Features.Compatibility;
using FortuneKit.Presentation.Features.Nonsecret;
using FortuneKit.Presentation.Features.Practice;
using FortuneKit.Presentation.Features.Shell;
using SanmeigakuPro.Application.UseCases;
using FortuneKit.Presentation.ViewModels.Primitives;
using SanmeigakuPro.Presentation.Features.Cycles;
using FortuneKit.Presentation.Features.Guests;
using FortuneKit.Presentation.Features.Setup;
using FortuneKit.Presentation.Features.Relations;
using FortuneKit.Presentation.Features.Reports;
using FortuneKit.Presentation.Features.Layout;
using FortuneKit.Presentation.Features.Ux;
using FortuneKit.Presentation.Support;
using SanmeigakuPro.Core.Judgment;
using SanmeigakuPro.Core.Judgment.Aspects;
using SanmeigakuPro.Core.Judgment.Roles;
using SanmeigakuPro.Core.Layout;
using SanmeigakuPro.Core.Relation;
using SanmeigakuPro.Core.Reports;
using SanmeigakuPro.Core.Time;
using SanmeigakuPro.Core.Chart;
using SanmeigakuPro.Core.Output;
using SanmeigakuPro.Core.EastAspect;
using SanmeigakuPro.Core.Constraints;
using SanmeigakuPro.Infrastructure.Fortune;
using SanmeigakuPro.Infrastructure.Persistence;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Starts empty, so a view bound to it shows nothing until a date judgment assigns a mark.
    /// </summary>
    [ObservableProperty]
    public partial string DateJudgeMark { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string DateJudgeResult { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string KanjiQuery { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string KanjiRange { get; set; } = string.Empty;

    /// <summary>
    /// Declared nullable yet initialized to empty, so null is a legal later value and readers must
    /// handle both null and empty.
    /// </summary>
    [ObservableProperty]
    public partial string? MailDraftText { get; set; } = string.Empty;

    /// <summary>
    /// Also nullable with an empty start; a null and an empty status are distinct values for the
    /// generated equality check, so switching between them raises a change notification.
    /// </summary>
    [ObservableProperty]
    public partial string? JsonExportStatus { get; set; } = string.Empty;

    /// <summary>
    /// Kept as an ordinary string property, so every change raises PropertyChanged carrying this
    /// property's name like any other field here.
    /// </summary>
    [ObservableProperty]
    public partial string BackupRecoveryPassword { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string BackupRestorePath { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string PortableBackupStatus { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string GroupSummary { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string FamilyMatrixName { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string RevenueSummaryText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string NewAppointmentName { get; set; } = string.Empty;

    /// <summary>
    /// Raw user text rather than a date type, so it must be parsed before use and may hold empty or
    /// malformed input.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentDate { get; set; } = string.Empty;

    /// <summary>
    /// Also raw text; a fee typed as "5000" is only the characters "5000" here and becomes a number
    /// only when something parses it.
    /// </summary>
    [ObservableProperty]
    public partial string NewAppointmentFee { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string NewAppointmentTheme { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string NewAppointmentMemo { get; set; } = string.Empty;

    /// <summary>
    /// Null means no appointment is selected, which is also the initial state.
    /// </summary>
    [ObservableProperty]
    public partial AppointmentDto? SelectedAppointment { get; set; }

    [ObservableProperty]
    public partial string AppointmentSearchText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string AppointmentStatusFilter { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string AppointmentLoadStatus { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to 0, so paging begins at page 0 until something assigns another value.
    /// </summary>
    [ObservableProperty]
    public partial int AppointmentPage { get; set; }

    /// <summary>
    /// Defaults to false, so no next page is reported before a load sets it.
    /// </summary>
    [ObservableProperty]
    public partial bool HasNextAppointmentPage { get; set; }

    [ObservableProperty]
    public partial string AuspiciousMonthText { get; set; } = string.Empty;

    /// <summary>
    /// Null until a presenter is assigned, so bindings through it resolve to nothing at first.
    /// </summary>
    [ObservableProperty]
    public partial ChartPresenter? Presenter { get; set; }

    /// <summary>
    /// Null means no navigation entry is selected.
    /// </summary>
    [ObservableProperty]
    public partial NavItem? SelectedNavItem { get; set; }

    /// <summary>
    /// Calculation preferences are held as strings, so an empty value is possible and consumers
    /// must interpret or validate the text themselves.
    /// </summary>
    [ObservableProperty]
    public partial string UserYearBoundary { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserMonthBoundary { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserHiddenStem { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserJintaiLayout { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserLuckDirection { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserLuckStart { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserShugojin { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string UserIsouScope { get; set; } = string.Empty;
}
