/*
 * One row of the customer search result. A birth date left at its default value means the birth
 * date is missing; a blank LastReadingTheme means no reading has been stored yet.
 */
using FortuneKit.Domain;

namespace FortuneKit.Application.Customers;

/// <summary>顧客一覧の1行。</summary>
public sealed record CustomerListItemDto(
    string CustomerId,
    string DisplayName,
    string Kana,
    DateOnly BirthDate,
    TimeOnly? BirthTime,
    Gender Gender,
    string? LastReadingTheme);
