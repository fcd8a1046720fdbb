/*
 * Runs a spaced-repetition study session over one deck at a time. Load reads saved progress, or
 * starts empty, and then the deck's cards are ordered once with due cards first. Each answer
 * advances that card's repetition state and builds a new progress record with recomputed level and
 * badges. That record is saved when a path is set, and the cursor then moves on. Box counts and
 * the remaining count are refreshed after every load and answer, and NowProvider supplies the
 * single "today" used for both ordering and scheduling.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 用語フラッシュカード（間隔反復つき）の ViewModel。Core の <see cref="SpacedRepetition"/> へ
/// 橋渡しし、正誤は 進捗（<see cref="LearningViewModel.DefaultProgressFilePath"/>）へ保存される。
/// </summary>
public partial class FlashcardViewModel : ObservableObject
{
    /// <summary>
    /// Replacing this fixes the date seen by ordering, due checks and card advancement alike.
    /// </summary>
    public System.Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>null だと保存せず、読込も空から始める（テスト用）。</summary>
    public string? ProgressFilePath { get; set; } = LearningViewModel.DefaultProgressFilePath;

    /// <summary>
    /// Never mutated in place: each answer swaps in a new record built with `with`, so everything
    /// else reads the latest state from here.
    /// </summary>
    private LearningProgress _progress = new();
    private List<Flashcard> _orderedCards = new();
    /// <summary>
    /// Position in _orderedCards; it equals Count once every card has been answered.
    /// </summary>
    private int _cursor;

    [ObservableProperty] private string _selectedDeckId;
    [ObservableProperty] private Flashcard? _currentCard;
    [ObservableProperty] private bool _isFlipped;
    [ObservableProperty] private int _remainingCount;
    [ObservableProperty] private IReadOnlyDictionary<int, int> _boxDistribution = EmptyDistribution();
    [ObservableProperty] private IReadOnlyList<string> _newlyEarnedBadges = Array.Empty<string>();

    public FlashcardViewModel()
    {
        _selectedDeckId = FlashcardLibrary.Decks[0].DeckId;
    }

    public IReadOnlyList<FlashcardDeck> Decks => FlashcardLibrary.Decks;

    /// <summary>保存済みの進捗を読んでデッキを表示する。</summary>
    public void Load()
    {
        // A null path and a null result from the store both fall back to empty progress.
        _progress = (ProgressFilePath is not null ? LearningProgressStore.Load(ProgressFilePath) : null) ?? new LearningProgress();
        LoadDeckCards();
    }

    [RelayCommand]
    private void SelectDeck(string deckId)
    {
        SelectedDeckId = deckId;
        LoadDeckCards();
    }

    private void LoadDeckCards()
    {
        var today = NowProvider();
        // Due and never-answered cards sort first because true sorts above false when descending.
        // Within each group the earliest Due comes first, and cards with no state use MinValue so
        // they lead. Ordinal id breaks ties. The order is fixed until the next load, so a card
        // marked unsure is not shown again in this pass.
        _orderedCards = FlashcardLibrary.ByDeck(SelectedDeckId)
            .OrderByDescending(c => IsDue(c.Id, today))
            .ThenBy(c => _progress.Srs.GetValueOrDefault(c.Id)?.Due ?? DateOnly.MinValue)
            .ThenBy(c => c.Id, StringComparer.Ordinal)
            .ToList();
        _cursor = 0;
        RefreshBoxDistribution();
        ShowCurrent();
    }

    private bool IsDue(string cardId, DateOnly today)
    {
        // A card with no saved state counts as due.
        var card = _progress.Srs.GetValueOrDefault(cardId);
        return card is null || SpacedRepetition.IsDue(card, today);
    }

    private void ShowCurrent()
    {
        CurrentCard = _cursor < _orderedCards.Count ? _orderedCards[_cursor] : null;
        // The cursor only advances while a card is shown, so it never passes Count; Max keeps the
        // count from going negative regardless.
        RemainingCount = Math.Max(0, _orderedCards.Count - _cursor);
        // Each card is first shown front side up.
        IsFlipped = false;
    }

    [RelayCommand]
    private void Flip() => IsFlipped = !IsFlipped;
    [RelayCommand]
    private void MarkKnown() => Answer(true);
    [RelayCommand]
    private void MarkUnsure() => Answer(false);

    private void Answer(bool correct)
    {
        // After the last card there is nothing to grade, and the cursor stays put.
        if (CurrentCard is null)
        {
            return;
        }
        var today = NowProvider();
        // The file is read again first, so records the quiz and reading screens saved meanwhile
        // are kept.
        _progress = (ProgressFilePath is not null ? LearningProgressStore.Load(ProgressFilePath) : null) ?? _progress;
        // On a first answer, fresh state dated today is created before it is advanced.
        var card = _progress.Srs.GetValueOrDefault(CurrentCard.Id) ?? SpacedRepetition.NewCard(today);
        var newCard = SpacedRepetition.Advance(card, correct, today);
        // The dictionary is copied, so _progress keeps its old Srs until it is reassigned below.
        var srs = new Dictionary<string, SrsCard>(_progress.Srs) { [CurrentCard.Id] = newCard };
        // 新しい称号を見つけるために、採点前の称号と、採点を反映した進捗で判定した称号を比べる。
        var previousBadges = _progress.Badges;
        var next = _progress with { Srs = srs };
        var earnedBadges = LearningAchievements.DetermineBadges(next, FlashcardLibrary.AllIds);
        // Held badges are removed, so if the held list is [first-quiz] and the computed list is
        // [first-quiz, streak-3], only streak-3 is shown as new.
        NewlyEarnedBadges = earnedBadges.Except(previousBadges).ToList();
        _progress = next with { Level = LearningAchievements.DetermineLevel(next), Badges = earnedBadges.ToList() };
        if (ProgressFilePath is not null)
        {
            LearningProgressStore.Save(ProgressFilePath, _progress);
        }

        // The cursor advances on both correct and unsure answers.
        _cursor++;
        RefreshBoxDistribution();
        ShowCurrent();
    }

    private void RefreshBoxDistribution()
    {
        var counts = EmptyDistribution();
        foreach (var card in FlashcardLibrary.ByDeck(SelectedDeckId))
        {
            // Never-answered cards count as box 0 and are not tallied; only boxes 1 to 5 are
            // counted.
            var box = _progress.Srs.GetValueOrDefault(card.Id)?.Box ?? 0;
            if (box is >= SpacedRepetition.MinBox and <= SpacedRepetition.MaxBox)
            {
                counts[box]++;
            }
        }
        BoxDistribution = counts;
    }

    /// <summary>
    /// All five keys start at zero so the view always sees every box, even empty ones.
    /// </summary>
    private static Dictionary<int, int> EmptyDistribution() => Enumerable.Range(1, 5).ToDictionary(b => b, _ => 0);
}
