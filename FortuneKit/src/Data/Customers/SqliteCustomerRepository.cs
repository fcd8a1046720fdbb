/*
 * Customers and their reading history in the SQLite database. Dates are stored as ISO text
 * (yyyy-MM-dd, HH:mm:ss), the gender as its enum name, and ids are new GUIDs in "N" form. A search
 * matches the text anywhere in the name or the kana and lists customers in kana, then name order,
 * each with the theme of their newest reading. Deleting a customer deletes their history in the
 * same transaction.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Customers;

/// <summary>
/// Keeps customers and their reading history in two SQLite tables. Each method opens its own
/// connection from the factory, runs one command and disposes both, so calls share no state;
/// InitializeAsync must have run once so the tables exist. AddCustomerParameters writes and
/// ReadCustomer reads the same text formats (invariant yyyy-MM-dd, HH:mm:ss, the enum name), so a
/// customer comes back with the values it was stored with. SearchAsync attaches each customer's
/// newest reading theme with a subquery. DeleteAsync removes a customer and their sessions in one
/// transaction.
/// </summary>
public sealed class SqliteCustomerRepository : ICustomerRepository
{
    /// <summary>
    /// ReadCustomer reads these columns by position 0 to 7, SearchAsync's theme subquery lands at
    /// position 8, and the INSERT VALUES list follows this order, so reordering or adding a column
    /// here breaks all three.
    /// </summary>
    private const string CustomerColumns = "customer_id, display_name, kana, birth_date, birth_time, gender, birth_place, memo";
    private readonly ISqliteConnectionFactory _connectionFactory;

    public SqliteCustomerRepository(ISqliteConnectionFactory connectionFactory) => _connectionFactory = connectionFactory;

    public async Task InitializeAsync(CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        // IF NOT EXISTS lets this run on every start without touching existing data; the
        // (customer_id, created_at) index serves the per-customer newest-first lookups in
        // SearchAsync and ListReadingSessionsAsync.
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS customers (
                customer_id TEXT PRIMARY KEY,
                display_name TEXT NOT NULL,
                kana TEXT NOT NULL,
                birth_date TEXT NOT NULL,
                birth_time TEXT NULL,
                gender TEXT NOT NULL,
                birth_place TEXT NOT NULL,
                memo TEXT NOT NULL);
            CREATE TABLE IF NOT EXISTS reading_sessions (
                reading_session_id TEXT PRIMARY KEY,
                customer_id TEXT NOT NULL,
                created_at TEXT NOT NULL,
                rule_set_id TEXT NOT NULL,
                theme TEXT NOT NULL,
                display_name TEXT NOT NULL,
                birth_date TEXT NOT NULL,
                gender TEXT NOT NULL,
                reading_text TEXT NOT NULL,
                chart_snapshot_json TEXT NOT NULL);
            CREATE INDEX IF NOT EXISTS ix_reading_sessions_customer ON reading_sessions (customer_id, created_at);
            """;
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        // The @text = '' test lets an empty text match every customer; otherwise the text must
        // appear anywhere in the name or kana. customer_id as the last sort key keeps pages stable
        // when kana and name tie, e.g. Limit 20, Offset 40 is always the same third page. rowid
        // DESC makes the most recently inserted session win when two share created_at.
        command.CommandText = $"""
            SELECT {CustomerColumns},
                (SELECT r.theme FROM reading_sessions r WHERE r.customer_id = c.customer_id
                 ORDER BY r.created_at DESC, r.rowid DESC LIMIT 1)
            FROM customers c
            WHERE @text = '' OR display_name LIKE '%' || @text || '%' OR kana LIKE '%' || @text || '%'
            ORDER BY kana, display_name, customer_id
            LIMIT @limit OFFSET @offset;
            """;
        command.Parameters.AddWithValue("@text", query.Text);
        command.Parameters.AddWithValue("@limit", query.Limit);
        command.Parameters.AddWithValue("@offset", query.Offset);
        var results = new List<CustomerListItemDto>();
        using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            var c = ReadCustomer(reader);
            // Position 8 is the subquery's theme, which is NULL for a customer with no stored
            // reading.
            results.Add(new CustomerListItemDto(c.CustomerId, c.DisplayName, c.Kana, c.BirthDate, c.BirthTime, c.Gender,
                reader.IsDBNull(8) ? null : reader.GetString(8)));
        }
        return results;
    }

    public async Task<CustomerDetailDto?> GetAsync(string customerId, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"SELECT {CustomerColumns} FROM customers WHERE customer_id = @id;";
        command.Parameters.AddWithValue("@id", customerId);
        using var reader = await command.ExecuteReaderAsync(ct);
        // customer_id is the primary key, so at most one row can match; no row gives null rather
        // than an exception.
        return await reader.ReadAsync(ct) ? ReadCustomer(reader) : null;
    }

    public async Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request, CancellationToken ct)
    {
        // The id is made here before the insert, as 32 hex digits without hyphens ("N" form).
        var customer = new CustomerDetailDto(Guid.NewGuid().ToString("N"), request.DisplayName, request.Kana, request.BirthDate,
            request.BirthTime, request.Gender, request.BirthPlace, request.Memo);
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = $"""
            INSERT INTO customers ({CustomerColumns})
            VALUES (@id, @name, @kana, @birthDate, @birthTime, @gender, @birthPlace, @memo);
            """;
        // This also binds @id, which the INSERT uses as customer_id.
        AddCustomerParameters(command, customer);
        await command.ExecuteNonQueryAsync(ct);
        return customer;
    }

    public async Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request, CancellationToken ct)
    {
        var customer = new CustomerDetailDto(request.CustomerId, request.DisplayName, request.Kana, request.BirthDate,
            request.BirthTime, request.Gender, request.BirthPlace, request.Memo);
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        // customer_id only selects the row and is never changed; the column list is written out
        // here, not taken from CustomerColumns.
        command.CommandText = """
            UPDATE customers SET display_name = @name, kana = @kana, birth_date = @birthDate, birth_time = @birthTime,
                gender = @gender, birth_place = @birthPlace, memo = @memo
            WHERE customer_id = @id;
            """;
        AddCustomerParameters(command, customer);
        // Zero affected rows means no customer has that id, so this throws instead of returning
        // values that were never saved; on success the returned DTO is built from the request, not
        // read back.
        if (await command.ExecuteNonQueryAsync(ct) == 0)
        {
            throw new InvalidOperationException("更新対象の顧客が見つかりません。");
        }
        return customer;
    }

    public async Task DeleteAsync(string customerId, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        // The two deletes commit together; if the command throws, Commit is not reached and
        // disposing the uncommitted transaction rolls both back. An unknown id deletes nothing and
        // does not throw.
        using var transaction = connection.BeginTransaction();
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = """
            DELETE FROM reading_sessions WHERE customer_id = @id;
            DELETE FROM customers WHERE customer_id = @id;
            """;
        command.Parameters.AddWithValue("@id", customerId);
        await command.ExecuteNonQueryAsync(ct);
        transaction.Commit();
    }

    public async Task AddReadingSessionAsync(CreateReadingSessionRequest request, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO reading_sessions (reading_session_id, customer_id, created_at, rule_set_id, theme, display_name,
                birth_date, gender, reading_text, chart_snapshot_json)
            VALUES (@id, @customerId, @createdAt, @ruleSetId, @theme, @name, @birthDate, @gender, @text, @snapshot);
            """;
        // The session id and creation time are set here, the time in UTC; the request has no field
        // for either.
        command.Parameters.AddWithValue("@id", Guid.NewGuid().ToString("N"));
        command.Parameters.AddWithValue("@customerId", request.CustomerId);
        command.Parameters.AddWithValue("@createdAt", SqliteText.FromTime(DateTimeOffset.UtcNow));
        command.Parameters.AddWithValue("@ruleSetId", request.RuleSetId);
        command.Parameters.AddWithValue("@theme", request.Theme);
        command.Parameters.AddWithValue("@name", request.DisplayName);
        // BirthDate and Gender are stored exactly as passed, with no reformatting, so the caller
        // must supply yyyy-MM-dd and the enum name as the request contract states.
        command.Parameters.AddWithValue("@birthDate", request.BirthDate);
        command.Parameters.AddWithValue("@gender", request.Gender);
        command.Parameters.AddWithValue("@text", request.ReadingText);
        command.Parameters.AddWithValue("@snapshot", request.ChartSnapshotJson);
        await command.ExecuteNonQueryAsync(ct);
    }

    public async Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, int offset, CancellationToken ct)
    {
        using var connection = _connectionFactory.Open();
        using var command = connection.CreateCommand();
        // This uses the same newest-first order as SearchAsync's subquery, so the first row at
        // offset 0 is the reading whose theme the customer list shows.
        command.CommandText = """
            SELECT reading_session_id, created_at, theme, rule_set_id, reading_text, chart_snapshot_json
            FROM reading_sessions WHERE customer_id = @customerId
            ORDER BY created_at DESC, rowid DESC
            LIMIT @limit OFFSET @offset;
            """;
        command.Parameters.AddWithValue("@customerId", customerId);
        command.Parameters.AddWithValue("@limit", limit);
        command.Parameters.AddWithValue("@offset", offset);
        var results = new List<ReadingSessionDto>();
        using var reader = await command.ExecuteReaderAsync(ct);
        while (await reader.ReadAsync(ct))
        {
            // The ordinals follow the SELECT list, which is in the same order as the
            // ReadingSessionDto parameters.
            results.Add(new ReadingSessionDto(reader.GetString(0), SqliteText.ToTime(reader.GetString(1)), reader.GetString(2),
                reader.GetString(3), reader.GetString(4), reader.GetString(5)));
        }
        return results;
    }

    private static void AddCustomerParameters(SqliteCommand command, CustomerDetailDto customer)
    {
        command.Parameters.AddWithValue("@id", customer.CustomerId);
        command.Parameters.AddWithValue("@name", customer.DisplayName);
        command.Parameters.AddWithValue("@kana", customer.Kana);
        // InvariantCulture keeps the stored text independent of the current culture and its
        // calendar, e.g. 15 June 1985 is written as 1985-06-15.
        command.Parameters.AddWithValue("@birthDate", customer.BirthDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        // A missing birth time is stored as NULL; the cast to object lets ?? pick between a string
        // and DBNull. 9:05 is written as 09:05:00.
        command.Parameters.AddWithValue("@birthTime",
            customer.BirthTime?.ToString("HH:mm:ss", CultureInfo.InvariantCulture) ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("@gender", customer.Gender.ToString());
        command.Parameters.AddWithValue("@birthPlace", customer.BirthPlace);
        command.Parameters.AddWithValue("@memo", customer.Memo);
    }

    /// <summary>
    /// ParseExact throws a FormatException on a stored date or time not in these formats, and
    /// Enum.Parse throws on a gender text that isn't a Gender name.
    /// </summary>
    private static CustomerDetailDto ReadCustomer(SqliteDataReader reader) => new(
        reader.GetString(0),
        reader.GetString(1),
        reader.GetString(2),
        DateOnly.ParseExact(reader.GetString(3), "yyyy-MM-dd", CultureInfo.InvariantCulture),
        reader.IsDBNull(4) ? null : TimeOnly.ParseExact(reader.GetString(4), "HH:mm:ss", CultureInfo.InvariantCulture),
        Enum.Parse<Gender>(reader.GetString(5)),
        reader.GetString(6),
        reader.GetString(7));
}
