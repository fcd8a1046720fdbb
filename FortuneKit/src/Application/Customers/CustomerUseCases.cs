/*
 * The customer and reading-history use cases the shell and the command-line modes call. Each one
 * hands its request to the customer store; the store does the work.
 */
namespace FortuneKit.Application.Customers;

/// <summary>
/// Every use case in this group keeps one store reference, set in its constructor and never
/// replaced.
/// </summary>
public sealed class InitializeCustomerStoreUseCase
{
    private readonly ICustomerRepository _repository;

    public InitializeCustomerStoreUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// Returns the store's own task, so any failure of InitializeAsync reaches whoever awaits
    /// ExecuteAsync.
    /// </summary>
    public Task ExecuteAsync(CancellationToken ct = default) => _repository.InitializeAsync(ct);
}

public sealed class SearchCustomersUseCase
{
    private readonly ICustomerRepository _repository;

    public SearchCustomersUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// No defaults or trimming are added here, so the query reaches the store as given. For
    /// example, ("", 50, 100) is the third page of 50 over all customers.
    /// </summary>
    public Task<IReadOnlyList<CustomerListItemDto>> ExecuteAsync(CustomerSearchQuery query, CancellationToken ct = default)
        => _repository.SearchAsync(query, ct);
}

public sealed class CreateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// The request carries no id. The returned detail is where the caller first learns the id the
    /// store handed out.
    /// </summary>
    public Task<CustomerDetailDto> ExecuteAsync(CreateCustomerRequest request, CancellationToken ct = default)
        => _repository.CreateAsync(request, ct);
}

public sealed class GetCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public GetCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// The result is null when no customer has that id, so callers must check it before reading any
    /// field.
    /// </summary>
    public Task<CustomerDetailDto?> ExecuteAsync(string customerId, CancellationToken ct = default)
        => _repository.GetAsync(customerId, ct);
}

public sealed class UpdateCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public UpdateCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// The request carries every field, not only the changed ones. Callers therefore pass unchanged
    /// values taken from the current detail.
    /// </summary>
    public Task<CustomerDetailDto> ExecuteAsync(UpdateCustomerRequest request, CancellationToken ct = default)
        => _repository.UpdateAsync(request, ct);
}

/// <summary>顧客を削除する。その顧客の鑑定履歴も削除される。</summary>
public sealed class DeleteCustomerUseCase
{
    private readonly ICustomerRepository _repository;

    public DeleteCustomerUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// Nothing further has to be cleared here, because under the store contract this one call also
    /// removes all of the customer's readings.
    /// </summary>
    public Task ExecuteAsync(string customerId, CancellationToken ct = default) => _repository.DeleteAsync(customerId, ct);
}

public sealed class CreateReadingSessionUseCase
{
    private readonly ICustomerRepository _repository;

    public CreateReadingSessionUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>
    /// The stored reading is later returned by ListReadingSessionsUseCase under the same
    /// CustomerId.
    /// </summary>
    public Task ExecuteAsync(CreateReadingSessionRequest request, CancellationToken ct = default)
        => _repository.AddReadingSessionAsync(request, ct);
}

/// <summary>顧客の鑑定履歴を新しい順に返す。</summary>
public sealed class ListReadingSessionsUseCase
{
    private readonly ICustomerRepository _repository;

    public ListReadingSessionsUseCase(ICustomerRepository repository) => _repository = repository;

    /// <summary>最新から pageSize 件。</summary>
    public Task<IReadOnlyList<ReadingSessionDto>> ExecuteAsync(string customerId, int pageSize, CancellationToken ct = default)
        => _repository.ListReadingSessionsAsync(customerId, pageSize, 0, ct);

    /// <summary>
    /// Offset counts from the newest reading. For example, limit 20 with offset 40 gives the 41st
    /// to 60th newest. ExecuteAsync is this call with offset 0.
    /// </summary>
    public Task<IReadOnlyList<ReadingSessionDto>> ExecutePageAsync(string customerId, int limit, int offset, CancellationToken ct = default)
        => _repository.ListReadingSessionsAsync(customerId, limit, offset, ct);
}
