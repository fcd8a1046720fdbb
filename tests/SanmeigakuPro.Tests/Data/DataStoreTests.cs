/*
 * Runs the customer, reading-session and appointment use cases against SQLite repositories on a
 * new key-opened database file for each test instance. The constructor builds one connection
 * factory shared by both repositories and runs both initialize use cases first, so the tables
 * exist before any test. Dispose clears the connection pools before deleting the folder. The tests
 * cover create/read/update, paged search, removal of reading history with its customer,
 * appointment status filters, revenue totals, and that a different key cannot open the file.
 */
using FortuneKit.Application.Customers;
using FortuneKit.Application.Practice;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;
using Microsoft.Data.Sqlite;

namespace SanmeigakuPro.Tests.Data;

/// <summary>Customer, reading-history and appointment stores wired as App.ConfigureServices wires them, on a temp DB.</summary>
public sealed class DataStoreTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own folder, so tests never share a database.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "sanmei-data-" + Guid.NewGuid().ToString("N"));
    private readonly SqliteConnectionFactory _factory;
    private readonly SqliteCustomerRepository _customers;
    private readonly SqlitePracticeRepository _practice;

    public DataStoreTests()
    {
        // The key given here is required to open the file; the last test shows another key
        // failing.
        _factory = new SqliteConnectionFactory(new SqliteDataOptions(Path.Combine(_folder, "Data", "sanmeigaku-pro.db"), "test-key"));
        _customers = new SqliteCustomerRepository(_factory);
        _practice = new SqlitePracticeRepository(_factory);
        // Constructors cannot await, so initialization is run to completion synchronously before
        // any test body.
        new InitializeCustomerStoreUseCase(_customers).ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
        new InitializePracticeStoreUseCase(_practice).ExecuteAsync().GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        // Pooled connections can keep the database file open, so the pools are cleared before the
        // folder is deleted.
        SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }

    /// <summary>
    /// Test helper with a fixed birth date and gender, no birth time, and empty place and notes.
    /// </summary>
    private Task<CustomerDetailDto> CreateCustomer(string name, string kana = "") => new CreateCustomerUseCase(_customers)
        .ExecuteAsync(new CreateCustomerRequest(name, kana, new DateOnly(1985, 6, 15), null, Gender.Female, "", ""));

    [Fact]
    public async Task Customer_is_created_read_and_updated()
    {
        var created = await new CreateCustomerUseCase(_customers).ExecuteAsync(new CreateCustomerRequest(
            "山田花子", "やまだはなこ", new DateOnly(1985, 6, 15), new TimeOnly(9, 30), Gender.Female, "東京都", "初回"), CancellationToken.None);

        var read = await new GetCustomerUseCase(_customers).ExecuteAsync(created.CustomerId, CancellationToken.None);
        // The read DTO must equal the created one field by field (value equality).
        Assert.Equal(created, read);

        var updated = await new UpdateCustomerUseCase(_customers).ExecuteAsync(new UpdateCustomerRequest(
            created.CustomerId, "山田花", "やまだはな", new DateOnly(1986, 1, 2), null, Gender.Unknown, "大阪府", "再訪"));
        Assert.Equal(updated, await new GetCustomerUseCase(_customers).ExecuteAsync(created.CustomerId));
        Assert.Equal(("山田花", (TimeOnly?)null, Gender.Unknown, "大阪府"), (updated.DisplayName, updated.BirthTime, updated.Gender, updated.BirthPlace));
        // An unknown id yields null, not an exception.
        Assert.Null(await new GetCustomerUseCase(_customers).ExecuteAsync("no-such-id"));
    }

    [Fact]
    public async Task Customer_search_matches_name_or_kana_and_pages_with_the_101_row_probe()
    {
        // 103 customers whose names contain 顧客, plus one other below: 104 in total.
        for (var i = 0; i < 103; i++)
        {
            await CreateCustomer($"顧客{i:D3}");
        }
        await CreateCustomer("佐藤一郎", "さとういちろう");
        var search = new SearchCustomersUseCase(_customers);

        // The caller asks for 101 rows to learn whether more than 100 exist. Page 1 gets 101 rows;
        // page 2 at offset 100 gets the 3 remaining (rows 100 to 102). Only page 1's first 100 are
        // compared, since its 101st row is page 2's first.
        var page1 = await search.ExecuteAsync(new CustomerSearchQuery("顧客", 101, 0), CancellationToken.None);
        var page2 = await search.ExecuteAsync(new CustomerSearchQuery("顧客", 101, 100));
        Assert.Equal(101, page1.Count);
        Assert.Equal(3, page2.Count);
        Assert.Empty(page1.Take(100).Select(c => c.CustomerId).Intersect(page2.Select(c => c.CustomerId)));
        // Kana text matches too.
        Assert.Equal("佐藤一郎", Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("さとう", 101, 0))).DisplayName);
        // Empty text matches all 104 customers.
        Assert.Equal(104, (await search.ExecuteAsync(new CustomerSearchQuery("", 200, 0))).Count);
    }

    [Fact]
    public async Task Readings_are_listed_newest_first_and_paged()
    {
        var customer = await CreateCustomer("山田花子");
        var other = await CreateCustomer("佐藤一郎");
        var save = new CreateReadingSessionUseCase(_customers);
        foreach (var theme in new[] { "総合", "仕事", "恋愛" })
        {
            await save.ExecuteAsync(new CreateReadingSessionRequest(customer.CustomerId, "TAKAO_STANDARD", theme, "山田花子",
                "1985-06-15", "Female", theme + "の鑑定文", "{}"));
        }
        await save.ExecuteAsync(new CreateReadingSessionRequest(other.CustomerId, "TAKAO_STANDARD", "健康", "佐藤一郎", "1985-06-15", "Male", "", "{}"));
        var list = new ListReadingSessionsUseCase(_customers);

        // Newest first: 恋愛 was saved last, so a page of one returns it.
        var latest = Assert.Single(await list.ExecuteAsync(customer.CustomerId, pageSize: 1));
        Assert.Equal(("恋愛", "TAKAO_STANDARD", "恋愛の鑑定文", "{}"), (latest.Theme, latest.RuleSetId, latest.ReadingText, latest.ChartSnapshotJson));
        // Page size 51 at offset 1 skips the newest and gives the remaining two, newest first.
        Assert.Equal(["仕事", "総合"], (await list.ExecutePageAsync(customer.CustomerId, 51, 1)).Select(s => s.Theme));
        Assert.Equal(3, (await list.ExecuteAsync(customer.CustomerId, 50, CancellationToken.None)).Count);
        var listed = await new SearchCustomersUseCase(_customers).ExecuteAsync(new CustomerSearchQuery("山田", 101, 0));
        // The customer search row carries the latest reading's theme.
        Assert.Equal("恋愛", Assert.Single(listed).LastReadingTheme);
    }

    [Fact]
    public async Task Deleting_a_customer_deletes_their_reading_history()
    {
        var customer = await CreateCustomer("山田花子");
        var kept = await CreateCustomer("佐藤一郎");
        foreach (var c in new[] { customer, kept })
        {
            await new CreateReadingSessionUseCase(_customers).ExecuteAsync(new CreateReadingSessionRequest(
                c.CustomerId, "TAKAO_STANDARD", "総合", c.DisplayName, "1985-06-15", "Female", "本文", "{}"));
        }

        // Deleting the customer removes only that customer's sessions; the other customer's one
        // session remains.
        await new DeleteCustomerUseCase(_customers).ExecuteAsync(customer.CustomerId, CancellationToken.None);

        Assert.Null(await new GetCustomerUseCase(_customers).ExecuteAsync(customer.CustomerId));
        Assert.Empty(await new ListReadingSessionsUseCase(_customers).ExecuteAsync(customer.CustomerId, 10));
        Assert.Single(await new ListReadingSessionsUseCase(_customers).ExecuteAsync(kept.CustomerId, 10));
    }

    [Fact]
    public async Task Appointments_are_added_searched_by_status_updated_and_deleted()
    {
        var create = new CreateAppointmentUseCase(_practice);
        var list = new ListAppointmentsUseCase(_practice);
        var update = new UpdateAppointmentUseCase(_practice);
        var at = new DateTime(2026, 5, 1, 14, 0, 0);
        var a = await create.ExecuteAsync(new CreateAppointmentRequest("山田花子", at, 10000, "総合鑑定", "予約", "初回"));
        var b = await create.ExecuteAsync(new CreateAppointmentRequest("佐藤一郎", at.AddDays(1), 8000, "相性", "予約", ""), CancellationToken.None);
        var c = await create.ExecuteAsync(new CreateAppointmentRequest("鈴木次郎", at.AddDays(2), 5000, "仕事", "予約", ""));

        Assert.Equal(a, Assert.Single(await list.SearchAsync(new AppointmentSearchQuery("山田", "", 51, 0))));
        await update.ExecuteAsync(new UpdateAppointmentRequest(a.AppointmentId, "山田花子", at.AddHours(1), 12000, "総合鑑定", "完了", "済"));
        await update.ExecuteAsync(new UpdateAppointmentRequest(b.AppointmentId, "佐藤一郎", at.AddDays(1), 8000, "相性", "取消", ""));
        Assert.Equal(new AppointmentDto(a.AppointmentId, "山田花子", at.AddHours(1), 12000, "総合鑑定", "完了", "済"),
            Assert.Single(await list.SearchAsync(new AppointmentSearchQuery("", "完了", 51, 0))));
        Assert.Equal(b.AppointmentId, Assert.Single(await list.SearchAsync(new AppointmentSearchQuery("", "取消", 51, 0))).AppointmentId);
        // Lists c, b, a: both latest scheduled and latest created first.
        Assert.Equal([c.AppointmentId, b.AppointmentId, a.AppointmentId], (await list.ExecuteAsync(2000, CancellationToken.None)).Select(x => x.AppointmentId));

        await new DeleteAppointmentUseCase(_practice).ExecuteAsync(a.AppointmentId);
        // Opens a raw connection from the same factory to run the delete outside the use cases;
        // exactly one row must be affected.
        using (var connection = _factory.Open())
        using (var command = connection.CreateCommand())
        {
            // App's --test-delete-appointment SQL.
            command.CommandText = "DELETE FROM appointments WHERE appointment_id = @id;";
            command.Parameters.AddWithValue("@id", b.AppointmentId);
            Assert.Equal(1, command.ExecuteNonQuery());
        }
        // With a and b gone, only c remains.
        Assert.Equal(c.AppointmentId, Assert.Single(await list.ExecuteAsync(50)).AppointmentId);
    }

    [Fact]
    public async Task Revenue_counts_completed_appointments_only()
    {
        // Amounts are bucketed around the real current month, so dates are built from DateTime.Now
        // instead of fixed values.
        var now = DateTime.Now;
        var monthStart = new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Local);
        var create = new CreateAppointmentUseCase(_practice);
        await create.ExecuteAsync(new CreateAppointmentRequest("A", monthStart, 10000, "", "完了", ""));
        await create.ExecuteAsync(new CreateAppointmentRequest("B", monthStart.AddMonths(-1), 8000, "", "完了", ""));
        await create.ExecuteAsync(new CreateAppointmentRequest("C", monthStart, 5000, "", "取消", ""));
        await create.ExecuteAsync(new CreateAppointmentRequest("D", now.AddDays(1), 7000, "", "予約", ""));
        await create.ExecuteAsync(new CreateAppointmentRequest("E", monthStart.AddMonths(-2), 6000, "", "予約", ""));

        // Only the 完了 rows add revenue: A this month (10000) and B last month (8000), giving 2 and
        // 18000 overall. The 取消 and 予約 rows add none.
        Assert.Equal(new RevenueSummaryDto(1, 10000, 2, 18000, 1), await new GetRevenueSummaryUseCase(_practice).ExecuteAsync());
        var months = (await new GetMonthlyRevenueUseCase(_practice).ExecuteAsync(12)).ToList();
        // All twelve months are returned, including empty ones.
        Assert.Equal(12, months.Count);
        Assert.Equal(new MonthlyRevenueDto(monthStart.ToString("yyyy/MM"), 1, 10000), months[^1]);
        Assert.Equal(new MonthlyRevenueDto(monthStart.AddMonths(-1).ToString("yyyy/MM"), 1, 8000), months[^2]);
        // The ten earlier months total zero; E is 予約, so its month stays at 0.
        Assert.Equal(0, months.Take(10).Sum(m => m.Revenue));
    }

    [Fact]
    public async Task Database_file_cannot_be_read_with_another_key()
    {
        await CreateCustomer("山田花子");
        var path = Path.Combine(_folder, "Data", "sanmeigaku-pro.db");

        var other = new SqliteCustomerRepository(new SqliteConnectionFactory(new SqliteDataOptions(path, "other-key")));
        // SQLite rejects the file under the wrong key with "file is not a database".
        var ex = await Assert.ThrowsAsync<SqliteException>(() => new SearchCustomersUseCase(other).ExecuteAsync(new CustomerSearchQuery("", 100, 0)));
        Assert.Contains("file is not a database", ex.Message);
        // The customer name does not appear as plain text in the raw file.
        Assert.DoesNotContain("山田花子", File.ReadAllText(path));
    }
}
