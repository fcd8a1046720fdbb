/*
 * One booked session. Status is 予約, 完了 or 取消; the fee is a whole number of yen.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約1件。</summary>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);
