/*
 * One dealt quiz question. Answer takes the chosen choice once and reports it to the owning
 * LearningViewModel, which records it; later answers to the same question are ignored.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>出題中の1問。</summary>
public sealed partial class LearningQuizQuestionVm(LearningViewModel owner, QuizItem source) : ObservableObject
{
    public QuizItem Source { get; } = source;

    [ObservableProperty] private bool _answered;
    [ObservableProperty] private bool _correct;

    /// <summary>選択肢を選んで解答する（1問1回）。</summary>
    [RelayCommand]
    private void Answer(QuizChoice choice)
    {
        if (Answered) return;
        Correct = choice.IsCorrect;
        Answered = true;
        owner.OnAnswered(this);
    }
}
