/*
 * Records the export's request (appointment entries for one date, an output directory, and an
 * optional profile, trial flag and theme id) and its result (file path, bytes written, page count,
 * creation time and message).
 */
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record PrepSheetPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
