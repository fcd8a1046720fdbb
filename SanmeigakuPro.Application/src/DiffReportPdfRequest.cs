/*
 * Bundles a client's change events since the last reading and upcoming events, with a date range,
 * for the PDF.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Application.Operations;

public sealed record DiffReportPdfRequest(
    string CustomerName,
    DateOnly FromDate,
    DateOnly ToDate,
    bool HasPriorReading,
    IReadOnlyList<ChangeEvent> SinceLastEvents,
    IReadOnlyList<ChangeEvent> UpcomingEvents,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
