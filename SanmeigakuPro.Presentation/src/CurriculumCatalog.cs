/*
 * Holds a fixed table of ten study grades, from grade 10 down to grade 1, each pairing a title, a
 * goal and the LearningTopic values taught at that grade, and offers two lookups over it. Both
 * lookups scan the table in order and return the first match. They give back the same record
 * instances held in Levels, or null when nothing matches: a grade outside 1 to 10, or a topic that
 * no grade lists.
 */
using System.Collections.Generic;
using System.Linq;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>段位ごとのカリキュラム（段位・タイトル・到達目標・学習トピック）。</summary>
public sealed record CurriculumLevel(int Grade, string Title, string Goal, IReadOnlyList<LearningTopic> Topics);

/// <summary>
/// 算命学の段位制度（10級〜1級）の学習カリキュラム。各段位で習得すべき <see cref="LearningTopic"/>。
/// 1級は<b>「身強身弱・剋線」を含めた総合的な命式分析が出来るようになること</b>を最終ゴールとする。
/// </summary>
public static class CurriculumCatalog
{
    /// <summary>
    /// Entries run in descending grade order, so enumeration starts at grade 10. Each grade number
    /// and each topic appears only once, so the first-match lookups never have to choose between
    /// candidates.
    /// </summary>
    public static IReadOnlyList<CurriculumLevel> Levels { get; } = new[]
    {
        new CurriculumLevel(10, "10級：陰陽五行のきほん",
            "五行の相生相剋と十干十二支の陰陽・五行を覚える",
            new[] { LearningTopic.Gogyo, LearningTopic.KanShi }),
        new CurriculumLevel(9, "9級：蔵干と命式の読み方",
            "蔵干（二十八元）の考え方と、命式（年月日の陰占）の基本を理解する",
            new[] { LearningTopic.Zokan, LearningTopic.Genmei, LearningTopic.YearBoundary }),
        new CurriculumLevel(8, "8級：十大主星",
            "日干と対象干の五行関係から十大主星を導けるようになる",
            new[] { LearningTopic.Shusei }),
        new CurriculumLevel(7, "7級：十二大従星と天中殺",
            "十二大従星とエネルギー点数、天中殺（空亡）の基本6グループを理解する",
            new[] { LearningTopic.Jusei, LearningTopic.Tenchusatsu }),
        new CurriculumLevel(6, "6級：位相法（結びの関係）",
            "干合・支合・三合会局・方三位・半会など、結びつきを表す位相法を理解する",
            new[] { LearningTopic.GanGo, LearningTopic.ShiGo, LearningTopic.Sangou }),
        new CurriculumLevel(5, "5級：位相法（変動の関係）",
            "支冲・刑・害・破など、変動や摩擦を表す位相法を理解する",
            new[] { LearningTopic.Shichu, LearningTopic.Kei, LearningTopic.Gai, LearningTopic.Ha }),
        new CurriculumLevel(4, "4級：律音・納音・異常干支",
            "律音・納音の判定と、異常干支（朱学院系7干支）の考え方を理解する",
            new[] { LearningTopic.NayinRichin, LearningTopic.AbnormalKanshi }),
        // 3級: 大運と天剋地冲。
        new CurriculumLevel(3, "3級：大運と天剋地冲",
            "立運・大運の順逆と10年ごとの巡り、天剋地冲（干支の複合変動）を理解する",
            new[] { LearningTopic.Daiun, LearningTopic.TenkokuChichu }),
        // 2級: 看命法（六親・適職・健康）。
        new CurriculumLevel(2, "2級：看命法（六親・適職・健康）",
            "六親法・適職診断・健康診断など、実占向けの応用技法を理解する",
            new[] { LearningTopic.Rokushin, LearningTopic.Aptitude, LearningTopic.Health }),
        // 1級: 総合（身強身弱・剋線）。
        new CurriculumLevel(1, "1級：身強身弱・剋線（総合）",
            "身強身弱と守護神、剋線（人体星図の相剋線）まで含めた総合的な命式分析ができる",
            new[] { LearningTopic.ShenStrength, LearningTopic.Kokusen }),
    };

    /// <summary>
    /// Returns null rather than throwing for an unknown grade, e.g. Find(0) or Find(11), while
    /// Find(3) yields the entry whose topics are Daiun and TenkokuChichu.
    /// </summary>
    public static CurriculumLevel? Find(int grade) => Levels.FirstOrDefault(l => l.Grade == grade);

    /// <summary>指定トピックが属する段位を引く。</summary>
    public static CurriculumLevel? LevelFor(LearningTopic topic) =>
        Levels.FirstOrDefault(l => l.Topics.Contains(topic));
}
