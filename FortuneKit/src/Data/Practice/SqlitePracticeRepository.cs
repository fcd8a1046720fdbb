/*
 * The appointment book in the SQLite database: table appointments, key column appointment_id (the
 * command-line mode --test-delete-appointment deletes from it with its own SQL). Ids are new GUIDs
 * in "N" form; the scheduled time is stored as UTC text, so text order is time order. Revenue
 * counts only 完了 appointments, by the calendar month of their local scheduled time.
 */
using System.Globalization;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Sqlite;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Practice;

public sealed class SqlitePracticeRepository : IPracticeRepository
{
    private const string Booked = "予約";
    private const string Completed = "完了";
    private readonly ISqliteConnectionFactory _connectionFactory;

    public SqlitePracticeRepository(ISqliteConnectionFactory connectionFactory) => _connectionFactory = connectionFactory;

    public async Task InitializeAsync(CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS appointments (
                appointment_id TEXT PRIMARY KEY,
                customer_name TEXT NOT NULL,
                scheduled_at TEXT NOT NULL,
                fee INTEGER NOT NULL,
                theme TEXT NOT NULL,
                status TEXT NOT NULL,
                memo TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_appointments_scheduled_at ON appointments (scheduled_at);
            """;
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<AppointmentDto> CreateAsync(CreateAppointmentRequest request, CancellationToken ct)
    {
        var appointment = new AppointmentDto(Guid.NewGuid().ToString("N"), request.CustomerName, request.ScheduledAt, request.Fee,
            request.Theme, request.Status, request.Memo);
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO appointments (appointment_id, customer_name, scheduled_at, fee, theme, status, memo)
            VALUES (@id, @name, @at, @fee, @theme, @status, @memo);
            """;
        AddAppointmentParameters(command, appointment);
        await command.ExecuteNonQueryAsync(ct);
        return appointment;
    }

    public async Task<IReadOnlyList<AppointmentDto>> SearchAsync(AppointmentSearchQuery query, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT appointment_id, customer_name, scheduled_at, fee, theme, status, memo FROM appointments
            WHERE (@status = '' OR status = @status)
              AND (@text = '' OR customer_name LIKE '%' || @text || '%' OR theme LIKE '%' || @text || '%'
                   OR memo LIKE '%' || @text || '%')
            ORDER BY scheduled_at DESC, appointment_id
            LIMIT @limit OFFSET @offset;
            """;
        command.Parameters.AddWithValue("@status", query.Status);
        command.Parameters.AddWithValue("@text", query.Text);
        command.Parameters.AddWithValue("@limit", query.Limit);
        command.Parameters.AddWithValue("@offset", query.Offset);
        var results = new List<AppointmentDto>();
        using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            results.Add(new AppointmentDto(reader.GetString(0), reader.GetString(1), SqliteText.ToTime(reader.GetString(2)),
                reader.GetInt32(3), reader.GetString(4), reader.GetString(5), reader.GetString(6)));
        }
        return results;
    }

    public async Task UpdateAsync(UpdateAppointmentRequest request, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            UPDATE appointments SET customer_name = @name, scheduled_at = @at, fee = @fee, theme = @theme, status = @status,
                memo = @memo
            WHERE appointment_id = @id;
            """;
        AddAppointmentParameters(command, new AppointmentDto(request.AppointmentId, request.CustomerName, request.ScheduledAt,
            request.Fee, request.Theme, request.Status, request.Memo));
        if (await command.ExecuteNonQueryAsync(ct) == 0)
        {
            throw new InvalidOperationException("更新対象の予約が見つかりません。");
        }
    }

    public async Task DeleteAsync(string appointmentId, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM appointments WHERE appointment_id = @id;";
        command.Parameters.AddWithValue("@id", appointmentId);
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<RevenueSummaryDto> GetRevenueSummaryAsync(DateTimeOffset now, CancellationToken ct)
    {
        var monthStart = LocalMonthStart(now);
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT
                COUNT(CASE WHEN status = @done AND scheduled_at >= @monthStart AND scheduled_at < @nextMonth THEN 1 END),
                COALESCE(SUM(CASE WHEN status = @done AND scheduled_at >= @monthStart AND scheduled_at < @nextMonth THEN fee END), 0),
                COUNT(CASE WHEN status = @done THEN 1 END),
                COALESCE(SUM(CASE WHEN status = @done THEN fee END), 0),
                COUNT(CASE WHEN status = @booked AND scheduled_at >= @now THEN 1 END)
            FROM appointments;
            """;
        command.Parameters.AddWithValue("@done", Completed);
        command.Parameters.AddWithValue("@booked", Booked);
        command.Parameters.AddWithValue("@monthStart", SqliteText.FromTime(monthStart));
        command.Parameters.AddWithValue("@nextMonth", SqliteText.FromTime(LocalMonthStart(now, 1)));
        command.Parameters.AddWithValue("@now", SqliteText.FromTime(now));
        using var reader = await command.ExecuteReaderAsync(ct);
        await reader.ReadAsync(ct);
        return new RevenueSummaryDto(reader.GetInt32(0), reader.GetInt64(1), reader.GetInt32(2), reader.GetInt64(3), reader.GetInt32(4));
    }

    public async Task<IReadOnlyList<MonthlyRevenueDto>> GetMonthlyRevenueAsync(DateTimeOffset now, int months, CancellationToken ct)
    {
        var first = LocalMonthStart(now, 1 - months);
        var totals = new Dictionary<(int Year, int Month), (int Count, long Revenue)>();
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT scheduled_at, fee FROM appointments WHERE status = @done AND scheduled_at >= @from;";
        command.Parameters.AddWithValue("@done", Completed);
        command.Parameters.AddWithValue("@from", SqliteText.FromTime(first));
        using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            var at = SqliteText.ToTime(reader.GetString(0));
            var total = totals.GetValueOrDefault((at.Year, at.Month));
            totals[(at.Year, at.Month)] = (total.Count + 1, total.Revenue + reader.GetInt64(1));
        }
        return Enumerable.Range(0, months)
            .Select(i => first.AddMonths(i))
            .Select(m =>
            {
                var total = totals.GetValueOrDefault((m.Year, m.Month));
                return new MonthlyRevenueDto(m.ToString("yyyy/MM", CultureInfo.InvariantCulture), total.Count, total.Revenue);
            })
            .ToList();
    }

    /// <summary>now の現地時刻の月初から monthsAhead か月ずらした月初。</summary>
    private static DateTimeOffset LocalMonthStart(DateTimeOffset now, int monthsAhead = 0)
    {
        var local = now.ToLocalTime();
        return new DateTimeOffset(new DateTime(local.Year, local.Month, 1, 0, 0, 0, DateTimeKind.Local).AddMonths(monthsAhead));
    }

    private static void AddAppointmentParameters(SqliteCommand command, AppointmentDto appointment)
    {
        command.Parameters.AddWithValue("@id", appointment.AppointmentId);
        command.Parameters.AddWithValue("@name", appointment.CustomerName);
        command.Parameters.AddWithValue("@at", SqliteText.FromTime(appointment.ScheduledAt));
        command.Parameters.AddWithValue("@fee", appointment.Fee);
        command.Parameters.AddWithValue("@theme", appointment.Theme);
        command.Parameters.AddWithValue("@status", appointment.Status);
        command.Parameters.AddWithValue("@memo", appointment.Memo);
    }
}
