/*
 * The appointment and revenue use cases the shell and the command-line modes call. Each one hands
 * its request to the appointment book; the revenue figures are taken as of the current time.
 */
namespace FortuneKit.Application.Practice;

public sealed class InitializePracticeStoreUseCase
{
    private readonly IPracticeRepository _repository;

    public InitializePracticeStoreUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>
    /// The store's own task is returned, so its failures surface to the caller that awaits it.
    /// </summary>
    public Task ExecuteAsync(CancellationToken ct = default) => _repository.InitializeAsync(ct);
}

public sealed class CreateAppointmentUseCase
{
    private readonly IPracticeRepository _repository;

    public CreateAppointmentUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>
    /// The request has no id. The returned AppointmentDto carries the id that later update and
    /// delete calls need.
    /// </summary>
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request, CancellationToken ct = default)
        => _repository.CreateAsync(request, ct);
}

public sealed class ListAppointmentsUseCase
{
    private readonly IPracticeRepository _repository;

    public ListAppointmentsUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>全ステータスの予約を新しい順に最大 limit 件。</summary>
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit, CancellationToken ct = default)
        => _repository.SearchAsync(new AppointmentSearchQuery("", "", limit, 0), ct);

    /// <summary>
    /// Unlike ExecuteAsync, which fixes empty text, every status and offset 0, this passes the
    /// caller's filters on. For example, Status 完了 with Limit 10 and Offset 10 gives the second ten
    /// completed bookings, newest first.
    /// </summary>
    public Task<IReadOnlyList<AppointmentDto>> SearchAsync(AppointmentSearchQuery query, CancellationToken ct = default)
        => _repository.SearchAsync(query, ct);
}

public sealed class UpdateAppointmentUseCase
{
    private readonly IPracticeRepository _repository;

    public UpdateAppointmentUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>
    /// Changing Status is what moves the fee into or out of revenue. 完了 counts, while 予約 and 取消 do
    /// not.
    /// </summary>
    public Task ExecuteAsync(UpdateAppointmentRequest request, CancellationToken ct = default) => _repository.UpdateAsync(request, ct);
}

public sealed class DeleteAppointmentUseCase
{
    private readonly IPracticeRepository _repository;

    public DeleteAppointmentUseCase(IPracticeRepository repository) => _repository = repository;

    public Task ExecuteAsync(string appointmentId, CancellationToken ct = default) => _repository.DeleteAsync(appointmentId, ct);
}

public sealed class GetRevenueSummaryUseCase
{
    private readonly IPracticeRepository _repository;

    public GetRevenueSummaryUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>
    /// The summary takes DateTimeOffset.Now, so "this month" is the local calendar month in which
    /// the call runs, and upcoming bookings are those after that moment.
    /// </summary>
    public Task<RevenueSummaryDto> ExecuteAsync(CancellationToken ct = default)
        => _repository.GetRevenueSummaryAsync(DateTimeOffset.Now, ct);
}

public sealed class GetMonthlyRevenueUseCase
{
    private readonly IPracticeRepository _repository;

    public GetMonthlyRevenueUseCase(IPracticeRepository repository) => _repository = repository;

    /// <summary>
    /// The months are counted back from the current one and returned oldest first. For example,
    /// months 3 called in March gives January, February and March, and a month without revenue
    /// gives a zero row.
    /// </summary>
    public Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months, CancellationToken ct = default)
        => _repository.GetMonthlyRevenueAsync(DateTimeOffset.Now, months, ct);
}
