/*
 * Immutable records for one kit-generation call: the request carries every input, including the
 * output folder, and the result describes the file produced from it. Records compare by value, so
 * two requests with identical fields are equal.
 */
using FortuneKit.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// Profile and IsTrial default to null and false, so callers may leave them out.
/// </summary>
public sealed record LecturerKitPdfRequest(
    string MaterialLabel,
    DateOnly Birth,
    Gender Gender,
    LecturerKitScope Scope,
    LecturerKitLevel Level,
    IReadOnlyList<LecturerKitFieldDto> PillarFields,
    IReadOnlyList<LecturerKitFieldDto> JintaiFields,
    IReadOnlyList<LecturerKitFieldDto> JuseiFields,
    LecturerKitFieldDto? TenchusatsuField,
    IReadOnlyList<LecturerKitHintDto> HintSteps,
    IReadOnlyList<LecturerKitQuizDto> Quiz,
    string OutputDirectory,
    FortuneKit.Application.Operations.PractitionerProfile? Profile = null,
    bool IsTrial = false);

public sealed record LecturerKitPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int MaskedCellCount,
    DateTimeOffset CreatedAt,
    string Message);
