/*
 * Turns a sectioned reading into an ordered list of four script chapters. Build splits the text
 * into sections and drops blank ones. For each entry of Chapters it then collects the sections
 * whose heading contains one of that chapter's keywords. It attaches the chapter's minute target
 * for the chosen course length, and FirstSentence supplies each section's opening line.
 */
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 課題紙（鑑定文の章見出し）から鑑定対話の台本を組み立てる（純粋関数・VM 非依存）。
/// 課題紙のどの節を 1 節分として読み、どの順に並べるかを 1 か所に集約する単一の規約。
/// 章ごとの所要分はここから取り出す。
/// </summary>
public static class PresentationScriptBuilder
{
    /// <summary>章の順序。</summary>
    private static readonly (ScriptChapterKind Kind, string Title, string[] Keywords)[] Chapters =
    {
        (ScriptChapterKind.Shukumei, "宿命", new[]
        {
            "総合所見", "陰占の構造", "人体星図", "中心星の活かし方",
            "陽占が示す人間関係", "十二大従星", "宿命中殺", "剋線",
            "異常干支", "三大主星・五本能のバランス", "六親法", "適職・才能",
            "健康・体質", "身強・身弱", "宿命のスケール", "宿命図の特殊パターン",
            "位相法", "守護神", "開運ナビ", "五行バランス"
        }),
        (ScriptChapterKind.UnkiNoNagare, "運気の流れ", new[] { "大運", "年運", "運気の流れ", "いまの10年" }),
        (ScriptChapterKind.ThemeFukabori, "テーマ深掘り", new[] { "深掘り" }),
        (ScriptChapterKind.Matome, "まとめ", new[] { "開運の指針", "むすび", "本書の位置づけ・免責" })
    };

    /// <summary>
    /// 講座長ごとの章別目標分（30 分 / 60 分）。
    /// </summary>
    private static readonly Dictionary<int, Dictionary<ScriptChapterKind, int>> MinuteBudgets = new()
    {
        [30] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.Shukumei] = 8,
            [ScriptChapterKind.UnkiNoNagare] = 7,
            [ScriptChapterKind.ThemeFukabori] = 10,
            [ScriptChapterKind.Matome] = 5,
        },
        [60] = new Dictionary<ScriptChapterKind, int>
        {
            [ScriptChapterKind.Shukumei] = 15,
            [ScriptChapterKind.UnkiNoNagare] = 15,
            [ScriptChapterKind.ThemeFukabori] = 20,
            [ScriptChapterKind.Matome] = 10,
        },
    };

    /// <summary>UI に提示する講座長の選択肢（昇順）。</summary>
    public static IReadOnlyList<int> AvailableCourseMinutes { get; } = [.. MinuteBudgets.Keys.OrderBy(m => m)];

    /// <summary>
    /// 鑑定文と講座長から台本を組む。講座長は 30/60 分の章別目標分に解決し、未知値は 60 分に丸める。
    /// 深掘り節は課題紙の記述順で読み上げる（見出しに「深掘り」を含む節を拾う）。
    /// </summary>
    /// <param name="readingText">鑑定文（`## 章見出し` / `### 節見出し` 形式。narration 整形済みでも可）。</param>
    /// <param name="courseMinutes">講座長（分）。30 または 60。</param>
    /// <param name="voidLabel">宿命章の見出しキーワードに追加するラベル。空なら追加しない。</param>
    public static IReadOnlyList<ScriptChapter> Build(string readingText, int courseMinutes, string voidLabel)
    {
        // Sections whose body is empty or whitespace are dropped here, so they never reach any
        // chapter.
        var sections = ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // 講座長の章別目標分を解決。未知値は 60 分基準に丸める。
        var budgets = MinuteBudgets.TryGetValue(courseMinutes, out var b)
            ? b
            : MinuteBudgets[60];

        // Every chapter is added even when no section matches, so the result always has four
        // entries in Chapters order.
        var chapters = new List<ScriptChapter>(Chapters.Length);
        foreach (var (kind, title, keywords) in Chapters)
        {
            // 宿命章にだけ voidLabel を見出しキーワードに追加する（他の章は変わらない）。
            var effectiveKeywords = kind == ScriptChapterKind.Shukumei && !string.IsNullOrWhiteSpace(voidLabel)
                ? keywords.Append(voidLabel).ToArray()
                : keywords;

            // Matching is an ordinal substring test, and a section is not removed once matched. A
            // heading such as 大運の深掘り therefore lands in both the fortune-flow and deep-dive
            // chapters. Within a chapter, sections keep their order in the text.
            var chapterSections = sections
                .Where(s => effectiveKeywords.Any(k => s.Heading.Contains(k, StringComparison.Ordinal)))
                .Select(s => new ScriptSection(s.Heading, s.Body, FirstSentence(s.Body)))
                .ToList();
            // Both budget dictionaries list all four kinds, so the default of 0 is not reached; a
            // 30-minute course gives the destiny chapter 8.
            chapters.Add(new ScriptChapter(kind, title, budgets.GetValueOrDefault(kind), chapterSections));
        }
        return chapters;
    }

    private static string FirstSentence(string body)
    {
        // Cuts at the first 。 or newline, whichever comes first, and keeps that character:
        // "運が強い。次に" gives "運が強い。".
        var i = body.IndexOfAny(new[] { '。', '\n' });
        // With no terminator, or one at index 0, the whole body is returned.
        return i > 0 ? body[.. (i + 1)] : body;
    }
}
