/*
 * Filters appointments to a date window, sorts them by start time and writes them as a minimal
 * iCalendar text with one VEVENT each. It returns the text together with the number of events
 * written. Every free-text value goes through EscapeIcsText first.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Practice;
namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// 予約リストから iCalendar（RFC 5545）テキストを組み立てる小さなビルダー。Google/Outlook 双方で
/// インポートできる最小構成（VCALENDAR/VEVENT のみ）。終日予定は出力しない。
/// </summary>
public static class IcsCalendarBuilder
{
    private const string ProductId = "-//DaltaRio//SanmeigakuPro//JA";

    /// <summary>指定の予約（fromDate 以降 <paramref name="days" /> 日以内）から VCALENDAR テキストを組み立てる。</summary>
    public static BuildResult Build(IReadOnlyList<AppointmentDto> appointments, DateOnly fromDate, int days)
    {
        // The window is [fromDate, fromDate + days). With days 7 it covers fromDate through the
        // sixth day after it. Zero or negative days give a calendar with no events.
        var toDateExclusive = fromDate.AddDays(Math.Max(days, 0));
        var chosen = appointments
            .Where(a =>
            {
                // The day is taken after converting the appointment to this machine's local time.
                var d = DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime);
                return d >= fromDate && d < toDateExclusive;
            })
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var sb = new StringBuilder();
        void AppendLine(string text)
            => sb.Append(text).Append("\r\n");

        AppendLine("BEGIN:VCALENDAR");
        AppendLine("VERSION:2.0");
        AppendLine("PRODID:" + ProductId);
        AppendLine("CALSCALE:GREGORIAN");

        foreach (var a in chosen)
        {
            AppendLine("BEGIN:VEVENT");
            // The UID comes from the appointment id, so exporting the same appointment again
            // yields the same event identity.
            AppendLine("UID:" + EscapeIcsText(a.AppointmentId) + "@sanmeigaku-pro");
            AppendLine($"DTSTAMP:{DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}");
            // Written as the value's own clock time with no Z or TZID, which RFC 5545 reads as
            // floating local time.
            AppendLine("DTSTART:" + FormatLocal(a.ScheduledAt));
            // Every event gets a fixed length of 60 minutes.
            AppendLine("DTEND:" + FormatLocal(a.ScheduledAt.AddMinutes(60)));
            AppendLine("SUMMARY:" + EscapeIcsText((a.CustomerName + " " + a.Theme).Trim()));
            if (!string.IsNullOrWhiteSpace(a.Memo))
            {
                AppendLine("DESCRIPTION:" + EscapeIcsText(a.Memo));
            }
            AppendLine("END:VEVENT");
        }

        AppendLine("END:VCALENDAR");
        return new BuildResult(sb.ToString(), chosen.Count);
    }

    private static string FormatLocal(DateTimeOffset dt)
        => dt.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);

    /// <summary>RFC 5545 の TEXT 値エスケープ（バックスラッシュ・カンマ・セミコロン・改行）。</summary>
    public static string EscapeIcsText(string text)
        => text
            .Replace("\\", "\\\\")
            .Replace(";", "\\;")
            .Replace(",", "\\,")
            .Replace("\r\n", "\\n")
            .Replace("\n", "\\n");

    /// <summary>.ics 出力の組み立て結果。</summary>
    public sealed record BuildResult(string Content, int EventCount);
}
