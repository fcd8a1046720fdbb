/*
 * The appointment book as the use cases see it. Status is 予約 (booked), 完了 (done) or 取消
 * (cancelled): only 完了 counts as revenue, 取消 never does. A search matches the text against the
 * customer name, theme and memo; an empty Status matches every status.
 */
namespace FortuneKit.Application.Practice;

public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

public sealed record UpdateAppointmentRequest(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

public sealed record AppointmentSearchQuery(string Text, string Status, int Limit, int Offset);

/// <summary>売上サマリー。件数・売上は完了した予約のみ、今後の予約は日時が現在以降の「予約」。</summary>
public sealed record RevenueSummaryDto(int MonthCount, long MonthRevenue, int TotalCount, long TotalRevenue, int UpcomingCount);

/// <summary>1か月分の売上（Month は yyyy/MM）。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);

public interface IPracticeRepository
{
    Task InitializeAsync(CancellationToken ct);

    Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken ct);

    /// <summary>予約日時の新しい順。</summary>
    Task<IReadOnlyList<AppointmentDto>> SearchAsync(AppointmentSearchQuery query, CancellationToken ct);

    Task UpdateAsync(UpdateAppointmentRequest request, CancellationToken ct);

    Task DeleteAsync(string appointmentId, CancellationToken ct);

    /// <summary>今月は now の属する現地時刻の暦月。</summary>
    Task<RevenueSummaryDto> GetRevenueSummaryAsync(DateTimeOffset now, CancellationToken ct);

    /// <summary>now の月までの months か月を古い順に。売上のない月は0件。</summary>
    Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyRevenueAsync(DateTimeOffset now, int months, CancellationToken ct);
}
