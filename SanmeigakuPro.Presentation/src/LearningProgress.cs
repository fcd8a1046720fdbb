/*
 * The learning record kept in learning-progress.json, and its store. The record is only changed
 * with `with`; the store writes it as indented camelCase JSON and reads back null for a missing or
 * unreadable file, like the other JSON stores.
 */
using System.Text.Json;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>学習の記録。</summary>
public sealed record LearningProgress
{
    public int CurrentStreak { get; init; }
    public int LongestStreak { get; init; }
    public DateOnly? LastStudyDate { get; init; }
    public DateTimeOffset? LastStudiedAt { get; init; }
    public int BestScore { get; init; }
    /// <summary>0 はまだベストがないことを表す。</summary>
    public int BestTotal { get; init; }
    public int TotalAnswered { get; init; }
    public int TotalCorrect { get; init; }
    public int Level { get; init; } = LearningAchievements.StartingLevel;
    public IReadOnlyList<string> Badges { get; init; } = [];
    /// <summary>トピック名（<see cref="LearningTopic"/> の名前）ごとの成績。</summary>
    public IReadOnlyDictionary<string, TopicStat> Topics { get; init; } = new Dictionary<string, TopicStat>();
    /// <summary>問題キー・暗記カード id ごとの復習カード。</summary>
    public IReadOnlyDictionary<string, SrsCard> Srs { get; init; } = new Dictionary<string, SrsCard>();
    /// <summary>読解演習のテーマごとの最高「できた」数。</summary>
    public IReadOnlyDictionary<string, int> ReadingPracticeBest { get; init; } = new Dictionary<string, int>();
}

/// <summary>学習の記録の JSON 保存。</summary>
public static class LearningProgressStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>ファイルがない・読めないときは null。</summary>
    public static LearningProgress? Load(string path)
    {
        try
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<LearningProgress>(File.ReadAllText(path), Options) : null;
        }
        catch
        {
            return null;
        }
    }

    public static void Save(string path, LearningProgress progress)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        File.WriteAllText(path, JsonSerializer.Serialize(progress, Options));
    }
}
