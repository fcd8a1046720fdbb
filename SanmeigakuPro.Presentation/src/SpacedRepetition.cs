/*
 * Immutable per-topic answer counts and per-card box and due date; new cards start in box 1.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record TopicStat
{
    public int Attempts { get; init; }
    public int Correct { get; init; }
}

public sealed record SrsCard
{
    public int Box { get; init; } = 1;
    public DateOnly Due { get; init; }
}
