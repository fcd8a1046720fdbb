/*
 * Immutable positional records hold quiz and lesson data, and each quiz item carries its choices
 * as a list of choice records.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record QuizChoice(string Label, string Text, bool IsCorrect);

/// <summary>
/// Record equality compares Choices by list reference, so two items built with separate but
/// identical choice lists are unequal.
/// </summary>
public sealed record QuizItem(
    string No,
    string Question,
    IReadOnlyList<QuizChoice> Choices,
    string AnswerText,
    string Explanation,
    LearningTopic Topic,
    QuizDifficulty Difficulty,
    string Key);

public sealed record LearningLesson(string No, string Title, string Body);
