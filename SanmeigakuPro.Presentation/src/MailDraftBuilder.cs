/*
 * Builds a draft reply email from reading text: the text is split into heading/body sections,
 * sections with blank bodies are dropped, sections whose headings match the chosen topic's
 * keywords are taken first, and the rest are filled in source order until the length reaches 85%
 * of the target, never passing 115% except for a lone first section. Chosen sections are output in
 * their original order. The static state is read-only. Categories must stay declared after
 * CoreFillerKeywords, because static initializers run in textual order and Prepend spreads that
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 結果「鑑定メールの叩き台」作成。
///
/// 方針: テーマに関連する章を優先して拾い、足りなければ原本順で補填し、
/// 指定した文字数（Target、下限〜上限の 15% で調整）に自然に収める。章は元の順に並べて出力する。
///
/// 本クラスは純粋関数の計算部のみで、画面状態（PropertyChanged）に依存しない。
/// </summary>
public static class MailDraftBuilder
{
    /// <summary>話題テーマ</summary>
    public sealed record CategoryOption(
        string Id,
        string Label,
        string ReadingTheme,
        IReadOnlyList<string> PriorityKeywords);

    /// <summary>文字数調整結果</summary>
    public sealed record MailDraftResult(
        string Text,
        int CharCount,
        int TargetChars,
        int LowerBound,
        int UpperBound,
        IReadOnlyList<string> UsedHeadings);

    /// <summary>目標文字数の既定値。</summary>
    public const int DefaultTargetChars = 1200;

    /// <summary>目標文字数の選択肢。</summary>
    public static IReadOnlyList<int> TargetCharOptions { get; } = [800, DefaultTargetChars, 1600, 2000];

    /// <summary>全テーマ共通で、関連章の後ろに拾う見出しキーワード</summary>
    private static readonly string[] CoreFillerKeywords =
    [
        "総合所見",
        "人体星図",
        "中心星の活かし方",
        "陽占が示す人間関係",
        "大運（",
        "年運（",
        "開運の指針",
        "むすび",
        "位相法",
        "五行バランス",
        "十二大従星",
        "守護神",
        "開運ナビ",
        "天中殺",
        "運気の流れ",
        "陰占の構造",
        "宿命のスケール",
    ];

    /// <summary>
    /// ID で話題を引く。
    /// 一致する ID が無ければ先頭（総合）に倒す。
    /// </summary>
    public static CategoryOption ResolveCategory(string categoryId)
        => Categories.FirstOrDefault(c => c.Id == categoryId) ?? Categories[0];

    /// <summary>
    /// 話題を自由入力で受け取った場合（例: "結婚" "転職"）、ID そのものが見つからなければ
    /// ラベル・読替テーマに含まれるかで最寄りの話題へ振り分ける。それでも決まらなければ先頭（総合）。
    /// </summary>
    public static CategoryOption ResolveCategoryFromLoose(string? text)
    {
        // Null, empty or whitespace-only input falls back to the first entry, the general topic.
        if (string.IsNullOrWhiteSpace(text))
            return Categories[0];
        var t = text.Trim();
        // ID そのもの
        var byId = Categories.FirstOrDefault(c => c.Id.Equals(t, StringComparison.OrdinalIgnoreCase));
        // ID matching ignores case, so "LOVE" resolves to the love topic.
        if (byId is not null) return byId;
        // ラベル・読替テーマに含まれる
        var byContained = Categories.FirstOrDefault(c =>
            c.Label.Contains(t, StringComparison.Ordinal)
            || t.Contains(c.Label, StringComparison.Ordinal)
            || c.ReadingTheme.Contains(t, StringComparison.Ordinal)
            || t.Contains(c.ReadingTheme, StringComparison.Ordinal));
        // Containment is checked in both directions with ordinal comparison, and the first topic
        // in list order wins; for example, "金運アップ" contains the reading theme "金運" and resolves to
        // money.
        if (byContained is not null) return byContained;
        // 代表例の補助マッピング
        return t switch
        {
            "結婚" => Categories.First(c => c.Id == "love"),
            "転職" => Categories.First(c => c.Id == "work"),
            _ => Categories[0],
        };
    }

    /// <summary>話題の一覧</summary>
    public static readonly IReadOnlyList<CategoryOption> Categories =
    [
        new(
            "general",
            "総合",
            "総合鑑定",
            Prepend(["総合の深掘り", "総合所見", "開運の指針", "むすび"], CoreFillerKeywords)),
        new(
            "love",
            "恋愛・結婚",
            "恋愛",
            Prepend(["恋愛の深掘り", "陽占が示す人間関係", "六親法"], CoreFillerKeywords)),
        new(
            "work",
            "仕事・転職",
            "仕事",
            Prepend(["仕事の深掘り", "適職・才能", "三大主星・五本能"], CoreFillerKeywords)),
        new(
            "health",
            "健康",
            "健康",
            Prepend(["健康の深掘り", "健康・体質", "身強・身弱"], CoreFillerKeywords)),
        new(
            "money",
            "金運",
            "金運",
            Prepend(["金運の深掘り", "五行バランス", "守護神", "開運ナビ"], CoreFillerKeywords)),
    ];

    /// <summary>静的なキーワード列を先頭に前置する小さな補助。</summary>
    private static string[] Prepend(string[] head, string[] tail) => [.. head, .. tail];

    /// <summary>
    /// An unknown categoryId falls back to the general topic through ResolveCategory.
    /// </summary>
    public static MailDraftResult Build(string readingText, string categoryId, int targetChars)
    {
        var preset = ResolveCategory(categoryId);
        // Indices used below refer to this filtered list, not to the raw split.
        var sections = ReadingTextSections.Split(readingText)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .ToList();

        // For a target of 1000, lower is 850 and upper is 1150; a target of 0 gives 0 for both, so
        // no section is picked and the text is empty.
        var lower = (int)Math.Floor(targetChars * 0.85);
        var upper = (int)Math.Ceiling(targetChars * 1.15);

        var usedIndex = new HashSet<int>();
        var total = 0;

        // A section is only ever added once, and the first section is accepted even if it alone
        // exceeds upper, so an oversized section still yields a draft.
        void AddSectionAt(int i)
        {
            if (usedIndex.Contains(i))
                return;
            var len = SectionLength(sections[i]);
            // A section that would overflow is skipped, but the loops go on and may still fit
            // shorter sections after it.
            if (total > 0 && total + len > upper)
                return;
            usedIndex.Add(i);
            total += len;
        }

        // 重点の章（見出しに重点キーワードを含む章）を先に拾う
        foreach (var keyword in preset.PriorityKeywords)
        {
            // The lower-bound check runs only between keywords, so every heading matching the
            // current keyword is tried, limited only by upper.
            if (total >= lower)
                break;
            for (var i = 0; i < sections.Count; i++)
            {
                if (usedIndex.Contains(i))
                    continue;
                // A heading matching several keywords is taken under the earliest keyword in the
                // list.
                if (!sections[i].Heading.Contains(keyword, StringComparison.Ordinal))
                    continue;
                AddSectionAt(i);
            }
        }

        // それでも足りなければ、見出し順（原本順）で補填する
        if (total < lower)
        {
            // Filling stops as soon as lower is reached, so the last section added can push the
            // total up to upper.
            for (var i = 0; i < sections.Count && total < lower; i++)
                AddSectionAt(i);
        }

        // 元の章順に戻す
        var ordered = sections
            .Where((s, i) => usedIndex.Contains(i))
            .ToList();
        // CharCount counts the two-character separators, which the tracked total does not, so
        // three sections come out 4 characters longer than total.
        var text = string.Join("\n\n", ordered.Select(s => s.Heading + "\n" + s.Body));
        return new MailDraftResult(
            text,
            text.Length,
            targetChars,
            lower,
            upper,
            ordered.Select(s => s.Heading).ToList());
    }

    /// <summary>
    /// The +1 is the newline placed between heading and body in the output.
    /// </summary>
    private static int SectionLength((string Heading, string Body) section)
        => section.Heading.Length + 1 + section.Body.Length;
}
