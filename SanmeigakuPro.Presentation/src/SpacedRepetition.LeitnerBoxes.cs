/*
 * Schedules flashcards in five Leitner boxes. A correct answer moves a card up one box, capped at
 * 5, and a wrong one sends it back to box 1. The due date is today plus the new box's interval.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 間隔反復の最小アルゴリズム（Leitner 箱）。純粋関数のみ・UI 非依存。
/// ねらい: 正解 1/3/7/14/30 日、不正解は翌日に戻す。
/// </summary>
public static class SpacedRepetition
{
    public const int MinBox = 1;
    public const int MaxBox = 5;
    /// <summary>
    /// Box numbers outside 1–5 are clamped first, so box 0 gets 1 day and box 9 gets 30.
    /// </summary>
    public static int IntervalDays(int box) => IntervalDaysByBox[Math.Clamp(box, MinBox, MaxBox)];

    /// <summary>箱の次送り・期日は (箱、正解なら次に上がる／不正解なら1に戻る、本日の日付) → 更新後のカード。</summary>
    public static SrsCard Advance(SrsCard card, bool correct, DateOnly today)
    {
        int nextBox = correct ? Math.Min(MaxBox, card.Box + 1) : MinBox;
        return new SrsCard { Box = nextBox, Due = today.AddDays(IntervalDays(nextBox)) };
    }

    /// <summary>新規カード（箱1・期日は翌日）を作る。</summary>
    public static SrsCard NewCard(DateOnly today) => new() { Box = MinBox, Due = today.AddDays(IntervalDays(MinBox)) };

    /// <summary>期日が今日以前＝出題する。</summary>
    public static bool IsDue(SrsCard card, DateOnly today) => card.Due <= today;

    private static readonly IReadOnlyDictionary<int, int> IntervalDaysByBox = new Dictionary<int, int>
    {
        [1] = 1, [2] = 3, [3] = 7, [4] = 14, [5] = 30,
    };
}
