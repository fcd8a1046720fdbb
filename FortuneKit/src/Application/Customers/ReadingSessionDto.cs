/*
 * One stored reading of a customer, as the reading history lists it (newest first).
 */
namespace FortuneKit.Application.Customers;

/// <summary>鑑定履歴1件。</summary>
public sealed record ReadingSessionDto(
    string ReadingSessionId,
    DateTimeOffset CreatedAt,
    string Theme,
    string RuleSetId,
    string ReadingText,
    string ChartSnapshotJson);
