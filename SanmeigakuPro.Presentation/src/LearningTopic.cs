/*
 * The study topics and their catalog. LearningTopic lists the 24 topics in curriculum order (grade
 * 10 to grade 1, as CurriculumCatalog groups them); progress files key topic stats by the member
 * name, so the names are part of the saved format. Each topic sits in one of four categories that
 * the dashboard and the topic filter show.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>学習トピック（全24）。</summary>
public enum LearningTopic
{
    /// <summary>
    /// Each member's numeric value follows its place in this list, starting with Gogyo at 0, so
    /// inserting a member moves the numbers of every member after it; stats saved under member
    /// names are not affected.
    /// </summary>
    Gogyo, KanShi, Zokan, Genmei, YearBoundary, Shusei, Jusei, Tenchusatsu,
    GanGo, ShiGo, Sangou, Shichu, Kei, Gai, Ha, NayinRichin, AbnormalKanshi,
    Daiun, TenkokuChichu, Rokushin, Aptitude, Health, ShenStrength, Kokusen,
}

/// <summary>トピックの分野。</summary>
public enum LearningTopicCategory { Basics, Stars, Isou, Applied }

/// <summary>トピックの習得段階。</summary>
public enum MasteryStage { NotStudied, Beginner, Intermediate, Mastered }

/// <summary>問題の難易度。</summary>
public enum QuizDifficulty { Beginner, Intermediate }

public static class QuizDifficultyExtensions
{
    /// <summary>
    /// Only Beginner is matched, so Intermediate and any other value, including a number cast to
    /// the enum, show as 中級.
    /// </summary>
    public static string DisplayName(this QuizDifficulty difficulty) => difficulty switch
    {
        QuizDifficulty.Beginner => "初級",
        _ => "中級",
    };
}

/// <summary>トピックの表示名と分野。</summary>
public sealed record LearningTopicInfo(LearningTopic Topic, string DisplayName, LearningTopicCategory Category);

public static class LearningTopicCatalog
{
    /// <summary>
    /// Holds one entry per LearningTopic member, in the enum's order: 5 Basics, 3 Stars, 10 Isou
    /// and 6 Applied. Categories do not form contiguous runs, because TenkokuChichu is Isou but
    /// sits between Daiun and Rokushin, which are Applied.
    /// </summary>
    public static IReadOnlyList<LearningTopicInfo> AllTopicInfos { get; } =
    [
        new(LearningTopic.Gogyo, "陰陽五行", LearningTopicCategory.Basics),
        new(LearningTopic.KanShi, "十干十二支", LearningTopicCategory.Basics),
        new(LearningTopic.Zokan, "蔵干", LearningTopicCategory.Basics),
        new(LearningTopic.Genmei, "元命", LearningTopicCategory.Basics),
        new(LearningTopic.YearBoundary, "年の境目（立春）", LearningTopicCategory.Basics),
        new(LearningTopic.Shusei, "十大主星", LearningTopicCategory.Stars),
        new(LearningTopic.Jusei, "十二大従星", LearningTopicCategory.Stars),
        new(LearningTopic.Tenchusatsu, "天中殺", LearningTopicCategory.Stars),
        new(LearningTopic.GanGo, "干合", LearningTopicCategory.Isou),
        new(LearningTopic.ShiGo, "支合", LearningTopicCategory.Isou),
        new(LearningTopic.Sangou, "三合会局", LearningTopicCategory.Isou),
        new(LearningTopic.Shichu, "支冲", LearningTopicCategory.Isou),
        new(LearningTopic.Kei, "刑", LearningTopicCategory.Isou),
        new(LearningTopic.Gai, "害", LearningTopicCategory.Isou),
        new(LearningTopic.Ha, "破", LearningTopicCategory.Isou),
        new(LearningTopic.NayinRichin, "律音・納音", LearningTopicCategory.Isou),
        new(LearningTopic.AbnormalKanshi, "異常干支", LearningTopicCategory.Isou),
        new(LearningTopic.Daiun, "大運", LearningTopicCategory.Applied),
        new(LearningTopic.TenkokuChichu, "天剋地冲", LearningTopicCategory.Isou),
        new(LearningTopic.Rokushin, "六親法", LearningTopicCategory.Applied),
        new(LearningTopic.Aptitude, "適職", LearningTopicCategory.Applied),
        new(LearningTopic.Health, "健康", LearningTopicCategory.Applied),
        new(LearningTopic.ShenStrength, "身強・身弱", LearningTopicCategory.Applied),
        new(LearningTopic.Kokusen, "剋線", LearningTopicCategory.Applied),
    ];

    /// <summary>
    /// Built once from AllTopicInfos, so it keeps the same order. A LearningTopic member with no
    /// catalog entry never appears here, and so never appears in the view model's topic filter
    /// list.
    /// </summary>
    public static IReadOnlyList<LearningTopic> AllTopics { get; } = AllTopicInfos.Select(i => i.Topic).ToList();

    /// <summary>
    /// Applied is reached through the default arm, which also catches any value outside the four
    /// named categories.
    /// </summary>
    public static string CategoryDisplayName(LearningTopicCategory category) => category switch
    {
        LearningTopicCategory.Basics => "基礎",
        LearningTopicCategory.Stars => "星と天中殺",
        LearningTopicCategory.Isou => "位相法",
        _ => "運勢と応用",
    };
}
