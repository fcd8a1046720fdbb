/*
 * Turns stored learning progress into display data for the dashboard: mastery rows grouped under
 * every topic category, the badge list with earned flags, and the number of flashcard reviews due
 * on a given day. BadgeCatalog fixes which badges exist and the order they appear in. The earned
 * badge ids come from LearningAchievements and are matched against that catalog. All methods are
 * static and only read the progress they are given.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record CategoryMasterySummary(
    LearningTopicCategory Category,
    string CategoryDisplayName,
    IReadOnlyList<TopicMasteryRow> Topics);

public sealed record BadgeInfo(
    string Id,
    string DisplayName,
    string Description,
    bool Earned);

public static class BadgeCatalog
{
    // (id, displayName, description)
    public static IReadOnlyList<(string Id, string DisplayName, string Description)> All { get; } =
    [
        ("first-quiz", "はじめの一歩", "はじめて練習問題に挑戦した"),
        ("perfect", "満点賞", "練習問題で満点を取った"),
        ("streak-3", "3日連続", "3日連続で学習した"),
        ("streak-7", "7日連続", "7日連続で学習した"),
        ("streak-30", "30日連続", "30日連続で学習した"),
        ("correct-100", "百問正解", "累計100問に正解した"),
        ("all-basics", "基礎マスター", "五行・十干十二支・蔵干の基礎3トピックで中級以上に到達した"),
        ("all-topics-beginner", "オールラウンダー", "全24トピックで初級以上に到達した"),
        ("reading-first", "読解デビュー", "読解演習にはじめて挑戦した"),
        ("flashcard-master", "暗記マスター", "全フラッシュカードを箱5まで育てた"),
    ];

    /// <summary>
    /// Searches All in order; an id not in the catalog comes back as its own display name with an
    /// empty description, so an unknown badge can still be shown.
    /// </summary>
    public static (string DisplayName, string Description) Describe(string badgeId)
    {
        foreach (var b in All)
            if (b.Id == badgeId) return (b.DisplayName, b.Description);
        return (badgeId, string.Empty);
    }
}

public static class LearningDashboard
{
    public static IReadOnlyList<CategoryMasterySummary> BuildMasterySummary(LearningProgress progress)
    {
        // Every category gets a summary, even one with no topics, which then carries an empty
        // Topics list.
        return Enum.GetValues<LearningTopicCategory>()
            .Select(category =>
            {
                var stages = LearningTopicCatalog.AllTopicInfos
                    .Where(info => info.Category == category)
                    .Select(info =>
                    {
                        // Stats are looked up by the topic's enum name; a topic with no stored
                        // entry gives a null stat, so its attempt count shows as 0.
                        var stat = progress.Topics.GetValueOrDefault(info.Topic.ToString());
                        return new TopicMasteryRow(
                            info.Topic,
                            info.DisplayName,
                            info.Category,
                            LearningAchievements.StageFor(stat),
                            LearningAchievements.PercentFor(stat),
                            stat?.Attempts ?? 0);
                    })
                    .ToList();
                return new CategoryMasterySummary(category, LearningTopicCatalog.CategoryDisplayName(category), stages);
            })
            .ToList();
    }

    public static IReadOnlyList<BadgeInfo> BuildBadgeList(LearningProgress progress, IReadOnlyList<string>? allFlashcardIds = null)
    {
        var earned = LearningAchievements.DetermineBadges(progress, allFlashcardIds).ToHashSet();
        // The result follows catalog order and length; earned ids missing from the catalog are
        // dropped, and the set makes repeated ids harmless.
        return BadgeCatalog.All
            .Select(b => new BadgeInfo(b.Id, b.DisplayName, b.Description, earned.Contains(b.Id)))
            .ToList();
    }

    public static int DueReviewCount(LearningProgress progress, DateOnly today)
    {
        // Only cards already stored in Srs are counted, each checked against the same day.
        return progress.Srs.Count(kv => SpacedRepetition.IsDue(kv.Value, today));
    }
}
