/*
 * The customer store as the use cases see it: customers with their birth data, and each
 * customer's reading history. Ids are strings the store hands out. A search matches the text
 * against the name and the kana; an empty text matches everyone. Limit and Offset page the result.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

public sealed record CustomerSearchQuery(string Text, int Limit, int Offset);

public sealed record CreateCustomerRequest(
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Memo);

public sealed record UpdateCustomerRequest(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Memo);

/// <summary>顧客1件の詳細。</summary>
public sealed record CustomerDetailDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string BirthPlace,
    string Memo);

/// <summary>鑑定履歴として保存する1件。生年月日は yyyy-MM-dd、性別は列挙名の文字列。</summary>
public sealed record CreateReadingSessionRequest(
    string CustomerId,
    string RuleSetId,
    string Theme,
    string DisplayName,
    string BirthDate,
    string Gender,
    string ReadingText,
    string ChartSnapshotJson);

public interface ICustomerRepository
{
    Task InitializeAsync(CancellationToken ct);

    Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery query, CancellationToken ct);

    Task<CustomerDetailDto?> GetAsync(string customerId, CancellationToken ct);

    Task<CustomerDetailDto> CreateAsync(CreateCustomerRequest request, CancellationToken ct);

    Task<CustomerDetailDto> UpdateAsync(UpdateCustomerRequest request, CancellationToken ct);

    /// <summary>顧客とその鑑定履歴をすべて削除する。</summary>
    Task DeleteAsync(string customerId, CancellationToken ct);

    Task AddReadingSessionAsync(CreateReadingSessionRequest request, CancellationToken ct);

    /// <summary>新しい順に、offset 件目から最大 limit 件。</summary>
    Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string customerId, int limit, int offset, CancellationToken ct);
}
