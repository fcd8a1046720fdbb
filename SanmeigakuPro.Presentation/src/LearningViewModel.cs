/*
 * Turns one computed chart into study material: six fixed introductory lessons, nine derivation
 * steps filled with this chart's own values, and a ten-question quiz whose picks and choice orders
 * come from a seed built from the birth date. The steps and the public JintaiExplanations both get
 * each main star's reasoning from SourceStem and Explain, so the lesson text and any other caller
 * show the same relation for the same chart. Quiz questions draw distractors and shuffle their
 * choices only through MakeChoices and Shuffle, so the same chart and variant always give the same
 * quiz. TopicMasteryRow is a plain record that carries one topic's progress figures.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 学習コンテンツ（基礎レッスン・手順レッスン・クイズ）のビルダー。
/// </summary>
public static class LearningContentBuilder
{
    /// <summary>入門の基礎レッスン。用語の意味や
    /// 「合・冲・刑害破」「大運/年運」のような原理を一度しっかり読んでから、手順と実践へ進める。</summary>
    public static IReadOnlyList<LearningLesson> BuildBasicLessons()
    {
        // The lessons do not depend on any chart, and each call returns a new array in a fixed
        // order from 0-1 to 0-6.
        return new[]
        {
            new LearningLesson(
                "0-1",
                "陰陽五行とは",
                "算命学のすべての土台は、木・火・土・金・水の五行と、その陰陽の組み合わせです。五行には、木は火を、火は土を、土は金を、金は水を、水は木を生む「相生」の環があります。同時に、木は土を、土は水を、水は火を、火は金を、金は木を抑える「相剋」の関係もあります。相生は育てる流れ、相剋は抑える・律する関係と捉えると分かりやすいです。"),
            new LearningLesson(
                "0-2",
                "十干と十二支",
                "十干（甲・乙・丙・丁・戊・己・庚・辛・壬・癸）は、五行それぞれを陽と陰に分けたものです。甲乙は木、丙丁は火、戊己は土、庚辛は金、壬癸は水にあたり、並びの奇数番目（甲丙戊庚壬）が陽、偶数番目（乙丁己辛癸）が陰です。十二支（子丑寅卯辰巳午未申酉戌亥）にも五行が対応し、寅卯は木、巳午は火、申酉は金、亥子は水、辰戌丑未は土となります。十干・十二支ともに五行の性質を帯びているため、干支同士の関係を見るときは常に五行の相生・相剋が絡みます。"),
            new LearningLesson(
                "0-3",
                "蔵干（二十八元）とは",
                "十二支は単なる記号ではなく、内部に天干が隠れています。これを蔵干（二十八元）と呼びます。多くの支には初気・中気・本気という2〜3種類の蔵干があり、節入りからの経過日数によってどれを採用するかが決まります。経過日数が浅いうちは初気、時間が経つほど本気に近づくイメージです。月支の蔵干（多くは本気）は、後の元命（中心星）を導く重要な材料になります。"),
            new LearningLesson(
                "0-4",
                "陰占と陽占",
                "算命学の命式は、陰占と陽占という2つの見方で構成されます。陰占は、生年月日から出す年柱・月柱・日柱の干支そのもので、宿命の骨格・構造を表します。陽占は、その陰占をもとに導き出す人体星図で、日干を中心とした十大主星（5つ）と、十二運から求める十二大従星（3つ）から成ります。陰占が「素材」、陽占がそこから読み取る「性格・才能の地図」という関係です。"),
            new LearningLesson(
                "0-5",
                "位相法の全体像",
                "位相法は、命式の中の干支同士がどう影響し合うかを見る技法です。干合（干同士が結びつく）、支合・三合会局・半会（支同士が結びつく）は、物事を結び付けたり調和させたりする作用を表します。一方、支冲（正反対の支がぶつかる）、刑・害・破は、変動や摩擦、ズレを表す作用です。合は「結び」、冲は「動き・変化」とイメージすると、命式の中の力関係を捉えやすくなります。"),
            new LearningLesson(
                "0-6",
                "大運と年運",
                "大運は、10年ごとに巡ってくる後天的な運の流れです。生まれてから最初の節入りまでの日数をもとに立運（大運が始まる年齢）を求め、そこから男女・年干の陰陽によって月柱を順行または逆行させて10年ごとの大運を組み立てます。年運は、毎年変わる干支そのもので、暦と同じく立春を境に切り替わります。大運は人生の大きな季節、年運はその季節の中の1年と捉えると分かりやすいです。"),
        };
    }

    /// <summary>この命式に沿って、陰占・陽占を順に出す手順レッスンを作る。</summary>
    public static IReadOnlyList<LearningStep> BuildSteps(ChartResult chart)
    {
        // Short names for the pillars and the day stem. Steps below only read these values and
        // never compute a pillar themselves.
        var y = chart.YearPillar;
        var m = chart.MonthPillar;
        var d = chart.DayPillar;
        var dayStem = chart.DayStem;
        var steps = new List<LearningStep>();

        // 陰占：年柱・月柱・日柱を、一つずつ順番に出す
        steps.Add(new LearningStep("1", "年柱を出す",
            $"{chart.Input.BirthDate.Year}年 → {y.Pillar.Kanji}",
            "年の干支は立春（2月4日ごろ）で切り替わります。立春より前に生まれた人は、前の年の干支を使います。だから元日〜立春前の生まれは注意が必要です。"));

        // Only the month branch and the final month stem come from the chart. The 五虎遁 wording is
        // fixed text and is not worked out here.
        steps.Add(new LearningStep("2", "月柱を出す",
            $"月支 {m.Pillar.Branch}（節入り基準）＋五虎遁 → 月干 {m.Pillar.Stem}",
            "月は「節入り」（立春・啓蟄・清明…）で切り替わります。月の干は、年の干から決まった規則（五虎遁）で導きます。同じ月生まれでも節入り前後で月柱が変わります。"));

        steps.Add(new LearningStep("3", "日柱を出す",
            $"{chart.Input.BirthDate:yyyy/M/d} → {d.Pillar.Kanji}",
            "日の干支は、基準日からの通算日数で決まる60日周期です。カレンダーの繰り返しなので、生年月日が決まれば一意に決まります。"));

        // 蔵干の選択（月支から・二十八元）
        var hiddenInfo = string.Join(" / ", m.HiddenStems
            .Select(h => $"{h.Stem}（{h.Kind}{h.Days}日）"));
        // This flag changes only the explanation sentence. The adopted stem that is shown is
        // always chart.GenmeiStem, whatever mode the profile uses.
        bool honkiOnly = chart.Profile.HiddenStem == HiddenStemMode.HonkiOnly;
        steps.Add(new LearningStep("4", "蔵干（二十八元）を選ぶ",
            $"{m.Pillar.Branch} → {hiddenInfo} → 採用 {chart.GenmeiStem}",
            honkiOnly
                ? "地支の中には「蔵干」が隠れています。この流派（本気のみ簡明）では、いちばん芯となる本気の蔵干を採ります。月支から採った蔵干が、次の元命につながります。"
                : "地支の中には「蔵干」が隠れています。節入りからの経過日数で、初気→中気→本気のどれを採るかが決まります。月支から採った蔵干が、次の元命につながります。"));

        steps.Add(new LearningStep("5", "元命（中心星）を決める",
            $"月支の採用蔵干 {chart.GenmeiStem} → {chart.Genmei}",
            "元命は人体星図の胸に入る「中心星」。その人の本質・人生のテーマを表す、最も大事な星です。月支の蔵干から作ります。"));

        // 十大主星（陽占：人体星図）
        var jintaiPositions = JintaiExplanations(chart).Select(e => $"・{e.Position}＝{e.Star}（{e.Relation}／{e.Polarity}）");
        // The position lines are built by calling JintaiExplanations, so step 6 lists the same
        // stems, relations and polarities that the public method returns. They are joined after
        // the fixed explanation, one per line.
        steps.Add(new LearningStep("6", "十大主星を出す（人体星図）",
            $"日干 {dayStem} と、各所の干との『五行の関係＋陰陽』で決まる",
            "日干（自分）から相手の干を見て、①同じ・②生む・③生まれる・④剋す・⑤剋される のどれか、さらに陰陽が同じか違うかで10種の星が決まります。\n"
            + string.Join("\n", jintaiPositions)));

        // 十二大従星（陽占の二つ目：十二運を支に当てる）
        var juseiLines = chart.JuseiEntries.Select(j => $"・{j.Period}＝{j.SourceBranch}→{j.StageName}→{j.Star}（{j.Energy}点）");
        // The lines follow the order of chart.JuseiEntries. The stated total is chart.EnergyTotal
        // as given and is not summed from these lines.
        steps.Add(new LearningStep("7", "十二大従星を出す",
            $"日干 {dayStem} の十二運を、年支・月支・日支に当てて点数化",
            "十二大従星は、日干から見た十二運（長生〜養）を各支に当てたもの。若い順に初年（年支）・中年（月支）・晩年（日支）へ配し、1〜12点のエネルギーを持ちます。\n"
            + string.Join("\n", juseiLines) + $"\n合計 {chart.EnergyTotal} 点（エネルギー総量）"));

        // 天中殺
        steps.Add(new LearningStep("8", "天中殺を出す",
            $"日柱 {d.Pillar.Kanji} の旬 → 空亡 {chart.Tenchusatsu.GroupBranches}（{chart.Tenchusatsu.GroupName}）",
            "60干支を10ずつ6つの『旬』に分けると、各旬で十二支のうち2支が余ります。この欠けた2支が天中殺。日柱がどの旬かで決まります。"));

        // The summary is chart.LuckStartNote unchanged. The divide-by-three rule in the
        // explanation is descriptive text only and nothing here computes it.
        steps.Add(new LearningStep("9", "立運（大運の始まり）を出す",
            chart.LuckStartNote,
            "大運は10年ごとに巡る後天運。生まれた日から次（または前）の節入りまでの日数を3で割った数が、大運が始まる年齢のおおよそになります（丸め方は流派差あり）。"));

        // Nine steps numbered 1 to 9. The hidden-stem step always comes before the 元命 step because
        // the second uses the stem picked in the first.
        return steps;
    }

    /// <summary>この命式の十大主星ごとに、自分の日干から求めた根拠（五行関係＋陰陽）を返す。
    /// 教材ステップと同じ算出を公開する。十大主星の各位置につき1件を返す。</summary>
    public static IReadOnlyList<JintaiExplanation> JintaiExplanations(ChartResult chart)
    {
        // Produces one entry for each chart.JintaiStars item, in the same order. The star name is
        // copied from the chart and is not recomputed.
        string dayStem = chart.DayStem;
        var list = new List<JintaiExplanation>();
        foreach (JintaiStar j in chart.JintaiStars)
        {
            string stem = SourceStem(chart, j.Position);
            (string rel, string pol) = Explain(dayStem, stem);
            list.Add(new JintaiExplanation(j.Position, j.Star, stem, rel, pol));
        }
        return list;
    }

    /// <summary>
    /// Maps a body position to the stem compared with the day stem. Head uses the year stem, belly
    /// the month stem and chest the 元命 stem. The hands use the selected hidden stems of the year
    /// and day pillars, exchanged when the layout is anything other than TakaoStandard. Any other
    /// position falls back to the 元命 stem.
    /// </summary>
    private static string SourceStem(ChartResult chart, string position)
    {
        string yearHidden = chart.YearPillar.SelectedHiddenStem;
        string dayHidden = chart.DayPillar.SelectedHiddenStem;
        bool swapped = chart.Profile.JintaiLayout != JintaiLayoutMode.TakaoStandard;
        return position switch
        {
            "頭" => chart.YearPillar.Pillar.Stem,
            "腹" => chart.MonthPillar.Pillar.Stem,
            "胸" => chart.GenmeiStem,
            "左手" => swapped ? dayHidden : yearHidden,
            "右手" => swapped ? yearHidden : dayHidden,
            _ => chart.GenmeiStem
        };
    }

    /// <summary>この命式をもとにしたクイズを作る。十大主星・十二大従星・天中殺・元命の読み取り、
    /// 干支の記憶（干合・支合・支冲）、陰陽五行の関係（相生・相剋）を出す。</summary>
    public static IReadOnlyList<QuizItem> BuildQuiz(ChartResult chart, int variant = 0)
        // 「作り直す」で違う問題が出るようシードを変える。
        => BuildQuizFromSeed(chart, chart.Input.BirthDate.DayNumber * 31 + variant * 101);

    /// <summary>シードを直接与えて同じ10問を作る（QuestionBank も使う）。</summary>
    internal static IReadOnlyList<QuizItem> BuildQuizFromSeed(ChartResult chart, int seed)
    {
        // Question text draws on the day stem and the year and month pillars.
        string dayStem = chart.DayStem;
        var year = chart.YearPillar.Pillar;
        var month = chart.MonthPillar.Pillar;
        var quiz = new List<QuizItem>();

        // Fixed keys stored with each question to say which explanation it draws on. 9 and 10
        // share the Gogyo topic but keep separate keys.
        const string shuseiExplainSrc = "shusei";
        const string juseiExplainSrc = "jusei";
        const string tenchusatsuExplainSrc = "tenchusatsu";
        const string genmeiExplainSrc = "genmei";
        const string yearBoundaryExplainSrc = "year-boundary";
        const string gangoExplainSrc = "gango";
        const string shigoExplainSrc = "shigo";
        const string shichuExplainSrc = "shichu";
        const string gogyoSouseiExplainSrc = "gogyo-sousei";
        const string gogyoSokokuExplainSrc = "gogyo-sokoku";

        // 1) 十大主星 ― この命式の自分の星
        string shuseiTarget = FirstDistinctStem(dayStem, year.Stem, month.Stem, chart.GenmeiStem, chart.DayPillar.SelectedHiddenStem);
        // The target is the first of year stem, month stem, 元命 stem and day hidden stem that
        // differs from the day stem. If all four equal it, the year stem comes back and the
        // question asks about the day stem against itself.
        string shuseiAnswer = ShuseiCatalog.Star(dayStem, shuseiTarget);
        (string shuseiRel, string shuseiPol) = Explain(dayStem, shuseiTarget);
        quiz.Add(new QuizItem("1",
            $"日干「{dayStem}」から見て、天干「{shuseiTarget}」は十大主星のどれ？",
            MakeChoices(shuseiAnswer, ShuseiCatalog.AllStars, seed + 1),
            shuseiAnswer, $"{dayStem}から{shuseiTarget}は「{shuseiRel}・{shuseiPol}」の関係なので{shuseiAnswer}です。", LearningTopic.Shusei, QuizDifficulty.Beginner, shuseiExplainSrc));

        // 2) 十二大従星 ― 月支に当たる従星
        string monthBranch = month.Branch;
        (string juseiStar, int juseiEnergy, string juseiStage) = JuseiCatalog.Star(dayStem, monthBranch);
        // Choices are plain star names taken from AllJusei. The stored answer text adds the point
        // value, so the correct choice is identified by its Correct flag.
        quiz.Add(new QuizItem("2",
            $"日干「{dayStem}」で、地支「{monthBranch}」の十二大従星は？",
            MakeChoices(juseiStar, AllJusei, seed + 2),
            $"{juseiStar}（{juseiEnergy}点）", $"日干{dayStem}から見た{monthBranch}の十二運は「{juseiStage}」。これに対応する従星が{juseiStar}（{juseiEnergy}点）です。", LearningTopic.Jusei, QuizDifficulty.Beginner, juseiExplainSrc));

        // 3) 天中殺 ― この命式で空いている支
        quiz.Add(new QuizItem("3", "この命式の天中殺（空亡）はどれ？",
            MakeChoices(chart.Tenchusatsu.GroupBranches,
                new[] { "子丑", "寅卯", "辰巳", "午未", "申酉", "戌亥" }, seed + 3),
            chart.Tenchusatsu.GroupBranches, $"日柱の旬から欠ける2支が天中殺。この命式では{chart.Tenchusatsu.GroupBranches}（{chart.Tenchusatsu.GroupName}）です。", LearningTopic.Tenchusatsu, QuizDifficulty.Beginner, tenchusatsuExplainSrc));

        // 4) 元命 ― 中心星は月支の蔵干から
        quiz.Add(new QuizItem("4", "元命（中心星）は、どこの蔵干から作る？",
            Shuffle(new[] { ("年支の蔵干", false), ("月支の蔵干", true), ("日支の蔵干", false), ("時支の蔵干", false) }, seed + 4),
            "月支の蔵干", "元命は月支の蔵干から採る中心星。人体星図の胸に入り、その人の本質を表します。", LearningTopic.Genmei, QuizDifficulty.Beginner, genmeiExplainSrc));

        // 5) 年の始まり ― 立春より前の生まれなら前年の干支（算命学の年境界は立春）
        quiz.Add(new QuizItem("5", "立春より前に生まれた場合、年柱の『年』はどうなる？",
            Shuffle(new[] { ("前の年になる", true), ("生まれた年のまま", false), ("翌年になる", false) }, seed + 5),
            "前の年になる", "算命学の1年は立春（2月4日ごろ）始まり。立春より前は、暦の上ではまだ前年です。", LearningTopic.YearBoundary, QuizDifficulty.Beginner, yearBoundaryExplainSrc));

        // 6) 干合（学習内容 0-5 より）― 5組の「合」で結ばれる干合を暗記から引く
        string ganTarget = Sexagenary.Stems[Math.Abs(seed + 6) % Sexagenary.Stems.Length];
        // Takes a stem by seed position. GanGoPairs lists each of the five pairs in both
        // directions, so every one of the ten stems has a partner.
        string ganAnswer = GanGoPairs[ganTarget];
        quiz.Add(new QuizItem("6", "天干「" + ganTarget + "」と干合する干は？",
            MakeChoices(ganAnswer, Sexagenary.Stems, seed + 6),
            ganAnswer, $"干合は甲己・乙庚・丙辛・丁壬・戊癸の5組。{ganTarget}と結びつくのは{ganAnswer}です。", LearningTopic.GanGo, QuizDifficulty.Intermediate, gangoExplainSrc));

        // 7) 支合（学習内容 0-5 より）― 6組の「合」。子丑・寅亥・卯戌・辰酉・巳申・午未
        string shiGoTarget = Sexagenary.Branches[Math.Abs(seed + 7) % Sexagenary.Branches.Length];
        // Same pattern as question 6 over the twelve branches. ShiGoPairs holds all six pairs in
        // both directions.
        string shiGoAnswer = ShiGoPairs[shiGoTarget];
        quiz.Add(new QuizItem("7", "地支「" + shiGoTarget + "」と支合する支は？",
            MakeChoices(shiGoAnswer, Sexagenary.Branches, seed + 7),
            shiGoAnswer, $"支合は子丑・寅亥・卯戌・辰酉・巳申・午未の6組。{shiGoTarget}と結びつくのは{shiGoAnswer}です。", LearningTopic.ShiGo, QuizDifficulty.Intermediate, shigoExplainSrc));

        // 8) 支冲（対冲）― 十二支を円状に並べて正反対（6つ離れた）位置どうし
        int shichuIndex = Math.Abs(seed + 8) % Sexagenary.Branches.Length;
        string shichuTarget = Sexagenary.Branches[shichuIndex];
        // The opposite branch sits six places further round the twelve. Example: index 9 gives (9
        // + 6) % 12 = 3.
        string shichuAnswer = Sexagenary.Branches[(shichuIndex + 6) % 12];
        quiz.Add(new QuizItem("8", "地支「" + shichuTarget + "」と支冲（対冲）する支は？",
            MakeChoices(shichuAnswer, Sexagenary.Branches, seed + 8),
            shichuAnswer, $"支冲は十二支を円状に並べて正反対（6つ離れた）位置どうしの組。{shichuTarget}の対冲は{shichuAnswer}です。", LearningTopic.Shichu, QuizDifficulty.Intermediate, shichuExplainSrc));

        // 9) 相生（学習内容 0-1〜0-2 より）― 木→火→土→金→水→木 と一つ先を生む
        int souseiStart = Math.Abs(seed + 9) % Sexagenary.Elements.Length;
        string souseiTarget = Sexagenary.Elements[souseiStart];
        // The produced element is the next one round the five. Example: start 4 gives (4 + 1) % 5
        // = 0, which closes the cycle.
        string souseiAnswer = Sexagenary.Elements[(souseiStart + 1) % 5];
        quiz.Add(new QuizItem("9", "五行「" + souseiTarget + "」が生じる（生み出す）五行は？",
            MakeChoices(souseiAnswer, Sexagenary.Elements, seed + 9),
            souseiAnswer, $"相生の順は木→火→土→金→水→木。{souseiTarget}が生むのは{souseiAnswer}です。", LearningTopic.Gogyo, QuizDifficulty.Beginner, gogyoSouseiExplainSrc));

        // 10) 相剋 ― 木剋土・土剋水・水剋火・火剋金・金剋木。相生の2つ先が剋す関係
        int soKokuStart = Math.Abs(seed + 10) % Sexagenary.Elements.Length;
        string soKokuTarget = Sexagenary.Elements[soKokuStart];
        // The controlled element is two steps ahead. Example: start 3 gives (3 + 2) % 5 = 0.
        string soKokuAnswer = Sexagenary.Elements[(soKokuStart + 2) % 5];
        quiz.Add(new QuizItem("10", "五行「" + soKokuTarget + "」が剋す五行は？",
            MakeChoices(soKokuAnswer, Sexagenary.Elements, seed + 10),
            soKokuAnswer, $"相剋は木剋土・土剋水・水剋火・火剋金・金剋木。{soKokuTarget}が剋すのは{soKokuAnswer}です。", LearningTopic.Gogyo, QuizDifficulty.Beginner, gogyoSokokuExplainSrc));

        return quiz;
    }

    /// <summary>日干とは違う正解扱いの相手を返す。同じ干（比和）の問いを防ぐ。</summary>
    private static string FirstDistinctStem(string dayStem, params string[] candidates)
    {
        // Candidates are tried in the order passed.
        foreach (string candidate in candidates)
        {
            if (candidate != dayStem) { return candidate; }
        }
        // When every candidate equals the day stem, the first candidate is returned. With no
        // candidates at all, the day stem itself is returned.
        return candidates.Length > 0 ? candidates[0] : dayStem;
    }

    /// <summary>日干から見た天干の関係（五行関係と陰陽）。</summary>
    private static (string Relation, string Polarity) Explain(string dayStem, string targetStem)
    {
        int dayIndex = Sexagenary.StemIndex(dayStem);
        int targetIndex = Sexagenary.StemIndex(targetStem);
        // Stems are read in pairs: index / 2 gives the element, and index % 2 gives yin or yang.
        // Example: indices 4 and 5 share element 2 but differ in parity.
        int dayElement = dayIndex / 2;
        int targetElement = targetIndex / 2;
        bool sameParity = dayIndex % 2 == targetIndex % 2;

        // The checks run in order: same element, one step ahead (produced), two steps ahead
        // (controlled), target two steps ahead of the day (controls the day). The only case left
        // is the target one step behind, which nurtures the day. Example: day index 0 and target
        // index 5 give elements 0 and 2, so (0 + 2) % 5 == 2 yields 財, and parities 0 and 1
        // differ.
        string relation = dayElement == targetElement
            ? "同じ五行（比和）"
            : (dayElement + 1) % 5 == targetElement
                ? "自分が生み出す（漏らす）"
                : (dayElement + 2) % 5 == targetElement
                    ? "自分が手にする（財）"
                    : (targetElement + 2) % 5 == dayElement
                        ? "自分を律する（官）"
                        : "自分を育てる（印）";
        string polarity = sameParity ? "陰陽が同じ" : "陰陽が異なる";
        return (relation, polarity);
    }

    /// <summary>正解と、同じカテゴリから選んだ不正解（最大3つ）で選択肢を作り、①〜④の印付き選択肢にして混ぜる。</summary>
    internal static IReadOnlyList<QuizChoice> MakeChoices(string correct, IReadOnlyList<string> pool, int seed)
    {
        // The correct answer is always placed first. Distractors are read cyclically from the
        // pool, starting at a seed-based offset, skipping the answer and repeats, until four
        // choices exist or the pool runs out. Example: a 12-item pool with seed 14 starts at
        // offset 2.
        var picks = new List<(string Text, bool Correct)> { (correct, true) };
        // Math.Max keeps the modulo from dividing by zero when the pool is empty.
        int offset = Math.Abs(seed) % Math.Max(1, pool.Count);
        for (int i = 0; i < pool.Count && picks.Count < 4; i++)
        {
            string candidate = pool[(offset + i) % pool.Count];
            if (candidate != correct && picks.All(p => p.Text != candidate))
            {
                picks.Add((candidate, false));
            }
        }
        // The same seed drives the shuffle, so the order repeats for the same inputs.
        return Shuffle(picks, seed);
    }

    internal static IReadOnlyList<QuizChoice> Shuffle(IReadOnlyList<(string Text, bool Correct)> items, int seed)
    {
        // A Fisher–Yates shuffle using a Random seeded with the caller's seed. Labels are then
        // given by final position, ① first.
        var list = items.ToList();
        var rng = new Random(seed);
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = rng.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        // There are four labels, and every caller here passes at most four items.
        string[] labels = { "①", "②", "③", "④" };
        return list.Select((item, i) => new QuizChoice(labels[i], item.Text, item.Correct)).ToList();
    }

    /// <summary>
    /// The twelve star names used only as the distractor pool for question 2.
    /// </summary>
    internal static readonly string[] AllJusei =
        { "天報星", "天印星", "天貴星", "天恍星", "天南星", "天禄星", "天将星", "天堂星", "天胡星", "天極星", "天庫星", "天馳星" };

    // 干合（5組）。
    private static readonly Dictionary<string, string> GanGoPairs = new(StringComparer.Ordinal)
    {
        ["甲"] = "己", ["己"] = "甲",
        ["乙"] = "庚", ["庚"] = "乙",
        ["丙"] = "辛", ["辛"] = "丙",
        ["丁"] = "壬", ["壬"] = "丁",
        ["戊"] = "癸", ["癸"] = "戊",
    };

    // 支合（6組）。子丑・寅亥・卯戌・辰酉・巳申・午未。
    private static readonly Dictionary<string, string> ShiGoPairs = new(StringComparer.Ordinal)
    {
        ["子"] = "丑", ["丑"] = "子",
        ["寅"] = "亥", ["亥"] = "寅",
        ["卯"] = "戌", ["戌"] = "卯",
        ["辰"] = "酉", ["酉"] = "辰",
        ["巳"] = "申", ["申"] = "巳",
        ["午"] = "未", ["未"] = "午",
    };
}

/// <summary>分野ごとの習得状況の一行。</summary>
public sealed record TopicMasteryRow(
    LearningTopic Topic,
    string DisplayName,
    LearningTopicCategory Category,
    MasteryStage Stage,
    double PercentCorrect,
    int Attempts);
