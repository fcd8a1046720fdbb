/*
 * Immutable reading result: draft text, delivery text, and the quality warnings raised for it.
 */
namespace SanmeigakuPro.Application.Readings;

public sealed record ReadingTextDto(
    string DraftText,
    string DeliveryText,
    IReadOnlyList<string> QualityWarnings);
