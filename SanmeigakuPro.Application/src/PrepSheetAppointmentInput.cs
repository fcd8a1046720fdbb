/*
 * A single immutable record bundles one appointment's details with its chart, snapshot, previous
 * summaries and recent changes.
 */
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Application.Operations;

public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string Memo,
    ChartResult? Chart,
    CockpitSnapshot? Snapshot,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<ChangeEvent> RecentChanges);
