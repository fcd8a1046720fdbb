/*
 * Holds the data for a family comparison PDF: the family name, each member's chart, the output
 * folder and options going in, and the written file's path, size, page and pair counts coming out.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>家族マトリクス PDF に入れる 1 名分のチャート情報。</summary>
public sealed record FamilyMatrixMember(string DisplayName, ChartResult Chart);

public sealed record FamilyMatrixPdfRequest(
    string FamilyName,
    IReadOnlyList<FamilyMatrixMember> Members,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

public sealed record FamilyMatrixPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    int PairCount,
    DateTimeOffset CreatedAt,
    string? Message);
