using FortuneKit.Application.Practice;
namespace SanmeigakuPro.Application.Operations;

/// <summary>指定予約を iCalendar（.ics）に完全上書き出力するリクエスト。</summary>
public sealed record IcsExportRequest(
    IReadOnlyList<AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);
