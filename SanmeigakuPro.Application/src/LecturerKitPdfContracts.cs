/*
 * Immutable quiz records: each question holds labelled choices, each flagged correct or not, plus
 * an answer and an explanation.
 */
namespace SanmeigakuPro.Application.Operations;

public sealed record LecturerKitQuizChoiceDto(
    string Label,
    string Text,
    bool IsCorrect);

public sealed record LecturerKitQuizDto(
    string No,
    string Question,
    IReadOnlyList<LecturerKitQuizChoiceDto> Choices,
    string AnswerText,
    string Explanation);
