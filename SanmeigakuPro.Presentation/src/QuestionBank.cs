/*
 * Deals quiz items for the filtered quiz, the weak-topic review and the due review. GenerateAll
 * builds one item per question kind from the chart: the ten of LearningContentBuilder.BuildQuiz,
 * then one or two for each remaining topic, so all 24 topics are covered. Every kind keeps its key
 * whatever the seed, because due review matches saved review cards by key; the seed only picks the
 * target, the distractors and the choice order. Take and ForTopics filter, mix by the seed and
 * number the picked items from 1.
 */
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>命式から全トピックの問題を作り、条件に合うものを選び出す。</summary>
public static class QuestionBank
{
    /// <summary>難易度・トピック（null は指定なし）で絞り、<paramref name="count"/> 件まで出す。</summary>
    public static IReadOnlyList<QuizItem> Take(ChartResult chart, int count, QuizDifficulty? difficulty, LearningTopic? topic, int seed)
        => Deal(GenerateAll(chart, seed).Where(i => (difficulty is null || i.Difficulty == difficulty) && (topic is null || i.Topic == topic)), count, seed);

    /// <summary>指定トピックの問題だけを <paramref name="count"/> 件まで出す。</summary>
    public static IReadOnlyList<QuizItem> ForTopics(ChartResult chart, IReadOnlyList<LearningTopic> topics, int count, int seed)
        => Deal(GenerateAll(chart, seed).Where(i => topics.Contains(i.Topic)), count, seed);

    /// <summary>
    /// Shared by Take and ForTopics after they filter. If count is larger than the number of
    /// matching items, every match is returned.
    /// </summary>
    private static IReadOnlyList<QuizItem> Deal(IEnumerable<QuizItem> items, int count, int seed)
    {
        // A new Random is built on each call, so the same seed and the same input list give the
        // same order every time.
        var rng = new Random(seed);
        // Each item gets a random sort key. After Take, `with` makes copies renumbered "1" to "n",
        // which replaces the numbers GenerateAll gave.
        return items.OrderBy(_ => rng.Next()).Take(count).Select((item, i) => item with { No = (i + 1).ToString() }).ToList();
    }

    /// <summary>この命式で作れるすべての問題（トピックごとに固定のキー）。</summary>
    public static IEnumerable<QuizItem> GenerateAll(ChartResult chart, int seed)
    {
        // The items added below are numbered from quiz.Count + 1, after the base items. Deal
        // renumbers them later in any case.
        var quiz = LearningContentBuilder.BuildQuizFromSeed(chart, seed).ToList();
        // Each question passes its own salt, so one seed picks different targets for different
        // questions. For example, seed 0 with salt 14 over the four trines gives index 2, which is
        // 巳酉丑.
        int Pick(int salt, int count) => Sexagenary.Mod(seed + salt, count);
        void Add(string question, IReadOnlyList<QuizChoice> choices, string answer, string explanation, LearningTopic topic, QuizDifficulty difficulty, string key)
            => quiz.Add(new QuizItem((quiz.Count + 1).ToString(), question, choices, answer, explanation, topic, difficulty, key));
        // The salt is added to the seed again, so the choice order differs from question to
        // question. Most questions pass the same salt to Pick and to Choices.
        IReadOnlyList<QuizChoice> Choices(string answer, IReadOnlyList<string> pool, int salt) => LearningContentBuilder.MakeChoices(answer, pool, seed + salt);

        // 十干十二支 ― 日干の五行・陰陽、年支の五行
        string dayStem = chart.DayStem;
        string stemAnswer = StemNature(dayStem);
        // The pool holds the element-and-polarity text of all ten stems, so the distractors have
        // the same form as the answer.
        Add($"日干「{dayStem}」の五行と陰陽は？", Choices(stemAnswer, Sexagenary.Stems.Select(StemNature).ToList(), 11),
            stemAnswer, $"十干は五行を陽と陰に分けたもの。{dayStem}は{stemAnswer}です。", LearningTopic.KanShi, QuizDifficulty.Beginner, "kanshi-stem");
        string yearBranch = chart.YearPillar.Pillar.Branch;
        string branchElement = Sexagenary.BranchElement(yearBranch);
        Add($"年支「{yearBranch}」の五行は？", Choices(branchElement, Sexagenary.Elements, 12),
            branchElement, $"寅卯は木、巳午は火、申酉は金、亥子は水、辰戌丑未は土。{yearBranch}は{branchElement}です。", LearningTopic.KanShi, QuizDifficulty.Beginner, "kanshi-branch");

        // 蔵干 ― 月支の本気
        string monthBranch = chart.MonthPillar.Pillar.Branch;
        string honki = Sexagenary.MainHiddenStem(monthBranch);
        // The explanation lists every hidden stem of the month branch, with its Kind in front of
        // the stem, and then names the main one.
        Add($"月支「{monthBranch}」の本気（いちばん芯になる蔵干）は？", Choices(honki, Sexagenary.Stems, 13),
            honki, $"{monthBranch}の蔵干は{string.Join("・", Sexagenary.HiddenStems(monthBranch).Select(h => h.Kind + h.Stem))}。本気は{honki}です。", LearningTopic.Zokan, QuizDifficulty.Beginner, "zokan-honki");

        // 三合会局 ― 2支から残りの1支を引く
        var (trine, trineElement) = Trines[Pick(14, Trines.Length)];
        // missing is 0, 1 or 2. For 申子辰 with missing = 1, the question shows 申・辰 and the answer is
        // 子.
        int missing = Pick(15, 3);
        var shown = trine.Where((_, i) => i != missing).ToArray();
        Add($"三合会局で「{shown[0]}・{shown[1]}」と揃って{trineElement}をつくる支は？", Choices(trine[missing], Sexagenary.Branches, 14),
            trine[missing], $"三合会局は申子辰（水局）・寅午戌（火局）・巳酉丑（金局）・亥卯未（木局）。{string.Join("", trine)}で{trineElement}です。", LearningTopic.Sangou, QuizDifficulty.Intermediate, "sangou");

        // 刑 ― 刑にあたる2支の組
        string kei = Punishments[Pick(16, Punishments.Length)];
        // A pair is dropped when it or its reverse is a punishment. 巳・申 is dropped directly, and
        // 寅・申 is dropped because 申・寅 is listed, so no distractor is itself a 刑 pair.
        var keiPool = ShiGoAndClashPairs.Where(p => !Punishments.Contains(p) && !Punishments.Contains(Reverse(p))).ToList();
        Add("次のうち「刑」にあたる支の組み合わせは？", Choices(kei, keiPool, 16),
            kei, "刑は寅巳申（生貴刑）・丑戌未（庫気刑）・子卯（旺気刑）と、辰午酉亥の自刑。" + $"{kei}は刑にあたります。", LearningTopic.Kei, QuizDifficulty.Intermediate, "kei");

        // 害・破 ― 相手の支が1つに決まる組
        string gaiTarget = Sexagenary.Branches[Pick(17, 12)];
        // Harms has each of the twelve branch characters as a key exactly once. The lookup
        // therefore works for any entry of Sexagenary.Branches that uses those characters.
        Add($"地支「{gaiTarget}」と害になる支は？", Choices(Harms[gaiTarget], Sexagenary.Branches, 17),
            Harms[gaiTarget], $"害は子未・丑午・寅巳・卯辰・申亥・酉戌の6組。{gaiTarget}の害は{Harms[gaiTarget]}です。", LearningTopic.Gai, QuizDifficulty.Intermediate, "gai");
        string haTarget = Sexagenary.Branches[Pick(18, 12)];
        // Breaks covers the same twelve keys, so the target branch always has one partner.
        Add($"地支「{haTarget}」と破になる支は？", Choices(Breaks[haTarget], Sexagenary.Branches, 18),
            Breaks[haTarget], $"破は子酉・丑辰・寅亥・卯午・巳申・未戌の6組。{haTarget}の破は{Breaks[haTarget]}です。", LearningTopic.Ha, QuizDifficulty.Intermediate, "ha");

        // 納音 ― 日柱と同じ干で支が対冲の干支
        var day = chart.DayPillar.Pillar;
        // Indexes run from 1 to 60, and this moves 30 steps around the cycle. Index 1 gives 31,
        // and 31 gives 1.
        string nayin = Sexagenary.PillarFromIndex((day.Index + 29) % 60 + 1).Kanji;
        // The pool is every pillar with the same stem except the day pillar itself: five pillars,
        // one of which is the answer.
        var sameStem = Enumerable.Range(1, 60).Select(Sexagenary.PillarFromIndex).Where(p => p.Stem == day.Stem && p.Index != day.Index).Select(p => p.Kanji).ToList();
        Add($"日柱「{day.Kanji}」と納音（同じ干で支が対冲）になる干支は？", Choices(nayin, sameStem, 19),
            nayin, $"納音は干支番号が30離れた組。{day.Kanji}の納音は{nayin}です。同じ干支どうしは律音と呼びます。", LearningTopic.NayinRichin, QuizDifficulty.Intermediate, "nayin-richin");

        // 異常干支 ― 7干支のどれか
        string abnormal = AbnormalKanshi[Pick(20, AbnormalKanshi.Length)];
        // The distractors are the 60 pillar kanji with the abnormal ones removed.
        var normal = Enumerable.Range(1, 60).Select(i => Sexagenary.PillarFromIndex(i).Kanji).Except(AbnormalKanshi).ToList();
        Add("次のうち異常干支にあたる干支は？", Choices(abnormal, normal, 20),
            abnormal, $"本ソフトの異常干支は{string.Join("・", AbnormalKanshi)}の7干支。{abnormal}はその一つです。", LearningTopic.AbnormalKanshi, QuizDifficulty.Intermediate, "abnormal-kanshi");

        // 大運 ― この命式の立運
        if (chart.LuckCycles.Count > 0)
        {
            string startAge = $"{chart.LuckCycles[0].StartAge}歳";
            // The distractor pool is the ages 0歳 to 11歳.
            Add("この命式で、最初の大運が始まる年齢（立運）は？", Choices(startAge, Enumerable.Range(0, 12).Select(a => $"{a}歳").ToList(), 21),
                startAge, $"{chart.LuckStartNote}。大運はそこから10年ごとに巡ります。", LearningTopic.Daiun, QuizDifficulty.Intermediate, "daiun");
        }

        // 天剋地冲 ― 日柱と、干が同じ陰陽で相剋し支が冲する干支（2つのうち1つを正解にする）
        int stemIndex = Sexagenary.StemIndex(day.Stem);
        // Six steps round the twelve branches gives the opposite branch, so 子 gives 午.
        string clashBranch = Sexagenary.Branches[(Sexagenary.BranchIndex(day.Branch) + 6) % 12];
        // With stems in 甲乙丙丁… order, stemIndex / 2 is the element group and stemIndex % 2 is the
        // polarity. Steps of 2 and 3 give the elements this one controls and is controlled by. For
        // 甲 that is 戊 and 庚, so a 甲子 day gives 戊午 and 庚午.
        var killers = new[] { 2, 3 }.Select(step => Sexagenary.Stems[(stemIndex / 2 + step) % 5 * 2 + stemIndex % 2] + clashBranch).ToArray();
        string tenkoku = killers[Pick(22, 2)];
        // The pool is the same-polarity stems paired with the clash branch. The killer that was
        // not picked is removed, so the other correct answer never appears as a distractor.
        var clashPool = Sexagenary.Stems.Where((_, i) => i % 2 == stemIndex % 2).Select(s => s + clashBranch).Where(k => k == tenkoku || !killers.Contains(k)).ToList();
        Add($"日柱「{day.Kanji}」と天剋地冲（干が相剋し支が冲）になる干支は？", Choices(tenkoku, clashPool, 22),
            tenkoku, $"天剋地冲は、同じ陰陽で相剋する干と、対冲する支がそろう組。{day.Kanji}とは{string.Join("・", killers)}が天剋地冲です。", LearningTopic.TenkokuChichu, QuizDifficulty.Intermediate, "tenkoku-chichu");

        // 六親法 ― この命式で、ある縁を表す星
        if (chart.Rokushin.Entries.Count > 0)
        {
            // The chosen relative changes with the seed through salt 23.
            var entry = chart.Rokushin.Entries[Pick(23, chart.Rokushin.Entries.Count)];
            Add($"この命式で「{entry.Relative}」の縁を表す星は？", Choices(entry.Star, ShuseiCatalog.AllStars, 23),
                entry.Star, $"{entry.Relative}は人体星図の{entry.Position}で見ます。この命式では{entry.Star}です。", LearningTopic.Rokushin, QuizDifficulty.Intermediate, "rokushin");
        }

        // 適職 ― 働き方の目安になる最も強い従星
        string topJusei = chart.Aptitude.TopJusei;
        Add("この命式で、エネルギーが最も大きい十二大従星（働き方の目安）は？", Choices(topJusei, LearningContentBuilder.AllJusei, 24),
            topJusei, $"三つの従星のうち点数が最も大きいのは{topJusei}。{chart.Aptitude.WorkStyle}", LearningTopic.Aptitude, QuizDifficulty.Intermediate, "aptitude");

        // 健康 ― 最も不足する五行
        string weak = chart.Health.WeakElement;
        Add("この命式で、最も不足している五行は？", Choices(weak, Sexagenary.Elements, 25),
            weak, $"五行バランスで最も弱いのは{weak}の気（{chart.Health.WeakOrgan}）です。", LearningTopic.Health, QuizDifficulty.Intermediate, "health");

        // 身強・身弱
        string verdict = chart.ShenStrength.Verdict;
        // This question does not use MakeChoices. The three verdicts are shuffled directly, and
        // only the one equal to Verdict is marked correct.
        Add("この命式は、身強・身中・身弱のどれ？",
            LearningContentBuilder.Shuffle(new[] { "身強", "身中", "身弱" }.Select(v => (v, v == verdict)).ToList(), seed + 26),
            verdict, chart.ShenStrength.Summary, LearningTopic.ShenStrength, QuizDifficulty.Intermediate, "shen-strength");

        // 剋線 ― 人体星図の星の五行から、剋す相手の五行
        if (chart.JintaiStars.Count > 0)
        {
            var star = chart.JintaiStars[Pick(27, chart.JintaiStars.Count)];
            string element = ShuseiCatalog.StarElement(star.Star);
            // With elements in 木火土金水 order, two steps ahead gives the controlled element: 木 gives
            // 土, and 金 (index 3) wraps to 木.
            string target = Sexagenary.Elements[(Array.IndexOf(Sexagenary.Elements, element) + 2) % 5];
            Add($"人体星図の{star.Position}の{star.Star}（{element}）から剋線が向かうのは、どの五行の星？", Choices(target, Sexagenary.Elements, 27),
                target, $"剋線は相剋の関係を結ぶ線。{element}は{target}を剋します。", LearningTopic.Kokusen, QuizDifficulty.Intermediate, "kokusen");
        }

        // The 大運, 六親法 and 剋線 questions are added only when their data is not empty, so the number
        // of items can vary from chart to chart.
        return quiz;
    }

    /// <summary>
    /// Produces the answer text in the form "&lt;element&gt;の&lt;polarity&gt;".
    /// </summary>
    private static string StemNature(string stem) => $"{Sexagenary.StemElement(stem)}の{Sexagenary.StemPolarity(stem)}";

    /// <summary>
    /// Expects a one-character branch, a separator and a second one-character branch, so "寅・巳"
    /// becomes "巳・寅".
    /// </summary>
    private static string Reverse(string pair) => $"{pair[2]}・{pair[0]}";

    private static readonly (string[] Members, string Element)[] Trines =
    [
        (["申", "子", "辰"], "水局"), (["寅", "午", "戌"], "火局"), (["巳", "酉", "丑"], "金局"), (["亥", "卯", "未"], "木局"),
    ];

    /// <summary>
    /// Each two-branch punishment is listed once, in one direction only. The self-punishments named
    /// in the explanation are not included here.
    /// </summary>
    private static readonly string[] Punishments = ["寅・巳", "巳・申", "申・寅", "丑・戌", "戌・未", "未・丑", "子・卯"];

    private static readonly string[] ShiGoAndClashPairs =
        ["子・丑", "寅・亥", "卯・戌", "辰・酉", "巳・申", "午・未", "子・午", "丑・未", "寅・申", "卯・酉", "辰・戌", "巳・亥"];

    private static readonly Dictionary<string, string> Harms = Pairs("子未", "丑午", "寅巳", "卯辰", "申亥", "酉戌");
    private static readonly Dictionary<string, string> Breaks = Pairs("子酉", "丑辰", "寅亥", "卯午", "巳申", "未戌");

    private static readonly string[] AbnormalKanshi = SpecialPatternLibrary.AbnormalKanshiList;

    /// <summary>
    /// Each two-character string maps its first character to its second and its second to its
    /// first. ToDictionary throws if a branch appears in two pairs of the same table.
    /// </summary>
    private static Dictionary<string, string> Pairs(params string[] pairs)
        => pairs.SelectMany(p => new[] { (p[..1], p[1..]), (p[1..], p[..1]) }).ToDictionary(x => x.Item1, x => x.Item2, StringComparer.Ordinal);
}
