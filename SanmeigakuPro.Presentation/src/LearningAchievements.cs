/*
 * Pure rules that turn a progress record into mastery stages, weak topics, an estimated level and
 * badges. Each topic's percent correct feeds StageFor, and StageFor feeds both DetermineLevel and
 * two of the badges. WeakTopics uses the same percent but its own threshold. Nothing is stored
 * here, and DetermineBadges returns every badge earned now, not only new ones.
 */
using SanmeigakuPro.Core;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>段階・称号・推定レベル の純粋な判定。</summary>
public static class LearningAchievements
{
    /// <summary>
    /// Below this many attempts a topic is NotStudied and never weak, whatever its percent.
    /// </summary>
    public const int MinAttemptsForStage = 3;

    private const double BeginnerThreshold = 50;
    private const double IntermediateThreshold = 70;
    private const double MasteredThreshold = 90;
    /// <summary>
    /// This lies between the Beginner and Intermediate cut-offs, so a topic at 55 percent is both
    /// Beginner and weak.
    /// </summary>
    private const double WeakThreshold = 60;
    private const int PointsPerLevel = 5;
    public const int StartingLevel = 10;
    public const int TopLevel = 1;

    public const string BadgeFirstQuiz = "first-quiz";
    public const string BadgePerfect = "perfect";
    public const string BadgeStreak3 = "streak-3";
    public const string BadgeStreak7 = "streak-7";
    public const string BadgeStreak30 = "streak-30";
    public const string BadgeCorrect100 = "correct-100";
    public const string BadgeAllBasics = "all-basics";
    public const string BadgeAllTopicsBeginner = "all-topics-beginner";
    public const string BadgeReadingFirst = "reading-first";
    public const string BadgeFlashcardMaster = "flashcard-master";

    private static readonly LearningTopic[] BasicTopics =
    [
        LearningTopic.Gogyo,
        LearningTopic.KanShi,
        LearningTopic.Zokan,
    ];

    /// <summary>
    /// Gives zero when there is no stat or no attempts, which avoids dividing by zero; 7 correct of
    /// 10 gives 70.
    /// </summary>
    public static double PercentFor(TopicStat? stat)
        => stat is not null && stat.Attempts > 0 ? (double)stat.Correct * 100 / stat.Attempts : 0;

    /// <summary>3問未満は無条件に「未習」。</summary>
    public static MasteryStage StageFor(TopicStat? stat)
    {
        if (stat is null || stat.Attempts < MinAttemptsForStage)
        {
            return MasteryStage.NotStudied;
        }
        // The cut-offs are checked from the highest down and each is inclusive. For example, 2 of
        // 3 is 66.7, which is Beginner. A percent under 50 falls back to NotStudied even with
        // enough attempts.
        var percent = PercentFor(stat);
        return percent >= MasteredThreshold ? MasteryStage.Mastered
            : percent >= IntermediateThreshold ? MasteryStage.Intermediate
            : percent >= BeginnerThreshold ? MasteryStage.Beginner
            : MasteryStage.NotStudied;
    }

    public static MasteryStage StageFor(LearningProgress progress, LearningTopic topic)
        => StageFor(progress.Topics.GetValueOrDefault(topic.ToString()));

    public static IReadOnlyList<LearningTopic> WeakTopics(LearningProgress progress)
        => LearningTopicCatalog.AllTopics
            .Where(topic =>
            {
                var stat = progress.Topics.GetValueOrDefault(topic.ToString());
                // Topics with too few attempts are left out, so an untouched topic is never listed
                // as weak.
                return stat is not null && stat.Attempts >= MinAttemptsForStage && PercentFor(stat) < WeakThreshold;
            })
            .ToList();

    /// <summary>10 から（習得済み数 + 修了済み数）5 ごとに -1（下限 1）。</summary>
    public static int DetermineLevel(LearningProgress progress)
    {
        // A Mastered topic counts in both tallies, so it is worth two points, while Intermediate
        // is worth one. For example, 3 Mastered and 4 Intermediate give 7 plus 3, which is 10
        // points; integer division by 5 drops 2 levels, to 8. The clamp stops the level at 1.
        var learned = 0;
        var completed = 0;
        foreach (var topic in LearningTopicCatalog.AllTopics)
        {
            var stage = StageFor(progress, topic);
            if (stage is MasteryStage.Intermediate or MasteryStage.Mastered)
            {
                learned++;
            }
            if (stage == MasteryStage.Mastered)
            {
                completed++;
            }
        }
        var drop = (learned + completed) / PointsPerLevel;
        return Math.Clamp(StartingLevel - drop, TopLevel, StartingLevel);
    }

    public static IReadOnlyList<string> DetermineBadges(LearningProgress progress, IReadOnlyList<string>? allFlashcardIds = null)
    {
        var badges = new List<string>();
        if (progress.TotalAnswered > 0)
        {
            badges.Add(BadgeFirstQuiz);
        }
        // Requiring BestTotal above zero keeps an empty 0 of 0 best from counting as perfect.
        if (progress.BestTotal > 0 && progress.BestScore == progress.BestTotal)
        {
            badges.Add(BadgePerfect);
        }
        // The streak checks are cumulative, so a streak of 30 earns all three streak badges.
        if (progress.LongestStreak >= 3)
        {
            badges.Add(BadgeStreak3);
        }
        if (progress.LongestStreak >= 7)
        {
            badges.Add(BadgeStreak7);
        }
        if (progress.LongestStreak >= 30)
        {
            badges.Add(BadgeStreak30);
        }
        if (progress.TotalCorrect >= 100)
        {
            badges.Add(BadgeCorrect100);
        }
        if (BasicTopics.All(t => StageFor(progress, t) is MasteryStage.Intermediate or MasteryStage.Mastered))
        {
            badges.Add(BadgeAllBasics);
        }
        // Every topic must reach at least Beginner, which needs 3 or more attempts at 50 percent
        // or better.
        if (LearningTopicCatalog.AllTopics.All(t => StageFor(progress, t) != MasteryStage.NotStudied))
        {
            badges.Add(BadgeAllTopicsBeginner);
        }
        if (progress.ReadingPracticeBest.Count > 0)
        {
            badges.Add(BadgeReadingFirst);
        }
        // A null or empty id list never earns this badge. Any id with no saved state fails the
        // check, so every card must have been answered up to box 5.
        if (allFlashcardIds is { Count: > 0 } && allFlashcardIds.All(id =>
                progress.Srs.TryGetValue(id, out var card) && card.Box >= SpacedRepetition.MaxBox))
        {
            badges.Add(BadgeFlashcardMaster);
        }
        return badges;
    }
}

/// <summary>
/// As a positional record, equality and hashing compare all four strings.
/// </summary>
public sealed record LearningStep(string No, string Title, string Formula, string Explanation);

public sealed record JintaiExplanation(string Position, string Star, string SourceStem, string Relation, string Polarity);
