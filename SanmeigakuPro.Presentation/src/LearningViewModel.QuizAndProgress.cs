/*
 * Drives the learning screen for one loaded birth chart: Load builds the calculation steps, reads
 * the local progress record and deals a first quiz. The quiz commands all feed BuildQuestions,
 * which either takes a prepared item list or builds one from the chart and the variation counter.
 * The question view models call back into OnAnswered, which updates per-topic stats and review
 * cards and saves them. When every question is answered, scores, totals, level and badges are added and
 * the record is written to ProgressFilePath, if one is set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// 「勉強しよう！／占って学ぶ」画面（<c>LearningView</c>）のViewModel。
///
/// 学習コンテンツの生成は <c>LearningContentBuilder</c> に、問題の選び出しは
/// <c>QuestionBank</c> に委ねている。本ビューモデルは画面状態（<c>Steps</c> /
/// <c>Questions</c> / スコア / 達成バッジ / 弱点トピック / 復習）を保持する。
/// </summary>
public partial class LearningViewModel : ObservableObject
{
    /// <summary>絞り込み出題・苦手トピック復習で出す問題の件数。</summary>
    public const int DefaultQuizCount = 10;

    /// <summary>用語集（<c>MasterCatalog.Glossary</c>）。</summary>
    private static readonly IReadOnlyList<GlossaryEntry> AllGlossary = MasterCatalog.Glossary;

    // 現在の命式と出題のバリエーション番号。
    private ChartResult? _chart;
    /// <summary>
    /// Counts how many times questions have been dealt for the current chart. Load resets it to 0
    /// and every re-deal command raises it before dealing, so each deal passes a new variant to
    /// BuildQuiz or a new seed from NextSeed.
    /// </summary>
    private int _variant;

    /// <summary>命式が読み込まれているか。</summary>
    [ObservableProperty] private bool _hasChart;

    /// <summary>正解数。</summary>
    [ObservableProperty] private int _score;

    /// <summary>解答済みの問題数。</summary>
    [ObservableProperty] private int _answeredCount;

    /// <summary>すべての問題に解答したか。</summary>
    [ObservableProperty] private bool _allAnswered;

    /// <summary>間違えた問題があるか。</summary>
    [ObservableProperty] private bool _hasWrong;

    /// <summary>絞り込み出題の難易度（null はすべて）。</summary>
    [ObservableProperty] private QuizDifficulty? _selectedDifficulty;

    /// <summary>絞り込み出題のトピック（null はすべて）。</summary>
    [ObservableProperty] private LearningTopic? _selectedTopic;

    /// <summary>選んでいる見本の命式。</summary>
    [ObservableProperty] private SampleChart? _selectedSample;

    // ----- 学習の記録（ローカル保存） -----

    private LearningProgress _progress = new LearningProgress();

    /// <summary>暗記カードの id（同じ Srs に入るが、クイズの復習には数えない）。</summary>
    private static readonly HashSet<string> FlashcardIds = FlashcardLibrary.AllIds.ToHashSet();

    /// <summary>新しいインスタンスが使う記録ファイルの既定の保存先。</summary>
    public static string? DefaultProgressFilePath { get; set; }

    /// <summary>学習の記録ファイルの保存先（null なら保存しない）。</summary>
    public string? ProgressFilePath { get; set; } = DefaultProgressFilePath;

    /// <summary>「今日」を返す差し替え可能な供給元。</summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>画面の見出し（Load で命式の名前・生年月日・性別から作る）。</summary>
    [ObservableProperty] private string _headerLine = "命式を入力すると、計算の過程と練習問題が作られます。";

    /// <summary>ベストスコアと累計正解数の表示。</summary>
    [ObservableProperty] private string _bestScoreText = "";

    /// <summary>計算の過程の一覧（命式を Load するたびに作り直す）。</summary>
    public IReadOnlyList<LearningStep> Steps { get; private set; } = Array.Empty<LearningStep>();

    /// <summary>基礎から学ぶレッスンの一覧。</summary>
    public IReadOnlyList<LearningLesson> BasicLessons { get; } = LearningContentBuilder.BuildBasicLessons();

    /// <summary>「3 / 12 問 正解 2」状態表示。</summary>
    [ObservableProperty] private string _progressText = "0 / 0 問　正解 0";

    /// <summary>全問解答後の講評。</summary>
    [ObservableProperty] private string _resultText = "";

    /// <summary>絞り込みに使えるトピックの一覧。</summary>
    public IReadOnlyList<LearningTopic> AllTopics { get; } = LearningTopicCatalog.AllTopics;

    /// <summary>絞り込みに使える難易度の一覧。</summary>
    public IReadOnlyList<QuizDifficulty> AllDifficulties { get; } = Enum.GetValues<QuizDifficulty>();

    /// <summary>苦手トピック復習の案内文。</summary>
    [ObservableProperty] private string _weakTopicsMessage = "";

    /// <summary>直前のクイズで新たに得たバッジ。</summary>
    [ObservableProperty] private IReadOnlyList<string> _newlyEarnedBadges = Array.Empty<string>();

    /// <summary>選んだ見本の説明。</summary>
    [ObservableProperty] private string _sampleInfoText = "";

    /// <summary>見本の命式の一覧。</summary>
    public IReadOnlyList<SampleChart> SampleCharts { get; } = SampleChartLibrary.All;

    /// <summary>用語集の検索語。</summary>
    [ObservableProperty] private string _glossaryFilter = "";

    public LearningViewModel()
    {
        // The collection is created once and later cleared and refilled, so views bound to
        // Questions keep the same instance.
        Questions = new ObservableCollection<LearningQuizQuestionVm>();
    }

    /// <summary>出題中の問題。</summary>
    public ObservableCollection<LearningQuizQuestionVm> Questions { get; }

    /// <summary>検索語で見出し・説明を絞り込んだ用語集。</summary>
    public IEnumerable<GlossaryEntry> FilteredGlossary =>
        string.IsNullOrWhiteSpace(GlossaryFilter)
            ? AllGlossary
            : AllGlossary.Where(g =>
                g.Label.Contains(GlossaryFilter, StringComparison.OrdinalIgnoreCase) ||
                g.Value.Contains(GlossaryFilter, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// FilteredGlossary is computed and has no backing field, so a change to the search term must
    /// raise its notification by hand.
    /// </summary>
    partial void OnGlossaryFilterChanged(string value) => OnPropertyChanged(nameof(FilteredGlossary));

    /// <summary>出題数。</summary>
    public int Total => Questions.Count;

    /// <summary>学習の記録の現在値。</summary>
    public LearningProgress ProgressSnapshot => _progress;

    /// <summary>
    /// 命式を読み込み、計算の過程と練習問題を作る。
    /// </summary>
    /// <param name="chart">学習に使う命式。</param>
    public void Load(ChartResult chart)
    {
        _chart   = chart;
        // Restarting at variant 0 means a chart's first quiz is always BuildQuiz(chart, 0), so
        // reloading the same chart deals the same first quiz again.
        _variant = 0;
        HasChart = true;

        // 見本を選んで入った時は Load を呼ぶ前にセットしているので、Load で消さないこと。

        HeaderLine = $"{chart.Input.DisplayName} 様（{chart.Input.BirthDate:yyyy/MM/dd}・{GenderLabel(chart.Input.Gender)}）の命式で学ぶ";
        Steps      = LearningContentBuilder.BuildSteps(chart);
        // Steps is a plain property, not a generated one, so the view is told about the new list
        // here.
        OnPropertyChanged(nameof(Steps));

        LoadProgressAndUpdateStreak();
        // Progress is loaded first, so BestScoreText and DueReviewCount are current by the time
        // the new quiz is shown.
        BuildQuestions();
    }

    /// <summary>見本の命式を選んで読み込む。</summary>
    /// <param name="sample">選んだ見本。</param>
    /// <param name="chart">見本から立てた命式。</param>
    public void LoadSample(SampleChart sample, ChartResult chart)
    {
        SelectedSample = sample;
        Load(chart);
        // Runs after Load, and Load does not touch SampleInfoText or SelectedSample, so the
        // sample's description stays on screen.
        SampleInfoText = sample.Title + "：" + sample.LearningPoint;
    }

    /// <summary>学習の記録を読み込み、保存先があれば連続学習日数を更新する。</summary>
    private void LoadProgressAndUpdateStreak()
    {
        // A missing or unreadable file, or no path at all, starts from an empty record. With no
        // path, answers still build up in memory but are replaced on the next Load.
        _progress = ProgressFilePath is { } path
            ? LearningProgressStore.Load(path) ?? new LearningProgress()
            : new LearningProgress();

        if (ProgressFilePath is not null)
        {
            var today = NowProvider();

            // 連続学習日数を更新する。
            int current = _progress.LastStudyDate == today.AddDays(-1)
                ? _progress.CurrentStreak + 1
                : (_progress.LastStudyDate == today ? _progress.CurrentStreak : 1);
            int longest = Math.Max(_progress.LongestStreak, current);

            _progress = _progress with
            {
                CurrentStreak = current,
                LongestStreak = longest,
                LastStudyDate = today
            };
            // The record is saved on every Load with a path, even if no question is answered
            // afterwards, so the streak counts the day as studied.
            LearningProgressStore.Save(ProgressFilePath, _progress);
        }

        RefreshBestScoreText();
        RefreshDueReviewCount();
    }

    /// <summary>表示用のベストと累計を整形する。</summary>
    private void RefreshBestScoreText()
    {
        // Blank when nothing is saved or no quiz has been finished yet. A BestTotal of 0 marks
        // that no best score exists.
        BestScoreText = ProgressFilePath is null || _progress.BestTotal <= 0
            ? ""
            : $"ベストスコア {_progress.BestScore}/{_progress.BestTotal}・累計 {_progress.TotalCorrect}問正解";
    }

    // ----- スペース・リピティション（間違えた問題の復習枠） -----

    /// <summary>復習期限が来ている問題の数。</summary>
    [ObservableProperty] private int _dueReviewCount;

    /// <summary>今日を起点として復習の件数を出す。</summary>
    private void RefreshDueReviewCount()
    {
        var today = NowProvider();
        // Counts every stored quiz review card, not only those for questions in the current quiz;
        // flashcard cards are reviewed on the flashcard tab.
        DueReviewCount = _progress.Srs.Count(kv => SpacedRepetition.IsDue(kv.Value, today) && !FlashcardIds.Contains(kv.Key));
    }

    /// <summary>
    /// <paramref name="source"/> があればそれを、なければ命式と現在のバリエーション番号から
    /// 作った問題を出題し直す。
    /// </summary>
    private void BuildQuestions(IReadOnlyList<QuizItem>? source = null)
    {
        Questions.Clear();
        // With no source and no chart the list is empty, so the screen shows 0 / 0.
        var list = source ?? (_chart is { } c ? LearningContentBuilder.BuildQuiz(c, _variant) : Array.Empty<QuizItem>());

        // Each question holds a reference to this view model so it can report its answer through
        // OnAnswered.
        foreach (var item in list) Questions.Add(new LearningQuizQuestionVm(this, item));

        Score        = 0;
        AnsweredCount = 0;
        AllAnswered  = false;
        HasWrong     = false;
        ResultText   = "";
        NewlyEarnedBadges = Array.Empty<string>();
        // Total is derived from Questions.Count, so its notification is raised after the
        // collection is refilled.
        OnPropertyChanged(nameof(Total));
        UpdateProgress();
    }


    /// <summary>
    /// 選んだ難易度・トピックで <see cref="DefaultQuizCount"/> 件の問題を出題する。
    /// </summary>
    [RelayCommand]
    private void StartFilteredQuiz()
    {
        if (_chart is null) return;

        _variant++;
        // Worked example of the seed: DayNumber * 31 + variant * 101. Variant 1 adds 101 and
        // variant 2 adds 202, so each deal differs, but the same chart and variant always give the
        // same questions. A null difficulty or topic means no filter on that part.
        var list = QuestionBank.Take(_chart, DefaultQuizCount, SelectedDifficulty, SelectedTopic, NextSeed());
        BuildQuestions(list);
    }

    /// <summary>
    /// 苦手なトピックから <see cref="DefaultQuizCount"/> 件を出題する。苦手がなければ案内文を出す。
    /// </summary>
    [RelayCommand]
    private void ReviewWeakTopics()
    {
        if (_chart is null) return;

        var topics = LearningAchievements.WeakTopics(_progress);
        // Only the message changes. The current questions and _variant are left as they are.
        if (topics.Count == 0)
        {
            WeakTopicsMessage = "苦手なトピックはまだありません。練習問題にもっと挑戦しましょう。";
            return;
        }

        WeakTopicsMessage = "";
        _variant++;
        var list = QuestionBank.ForTopics(_chart, topics, DefaultQuizCount, NextSeed());
        BuildQuestions(list);
    }

    // ----- 復習期限の来た問題の出題 -----

    /// <summary>
    /// 復習期限の来た問題だけを出題する。該当がなければ何もしない。
    /// </summary>
    [RelayCommand]
    private void StartDueReview()
    {
        if (_chart is null) return;

        var today   = NowProvider();
        // Keys go into a set because every generated item is checked against them. Items are
        // matched by QuizItem.Key, so only generated items whose key has a due card are asked.
        var dueKeys = _progress.Srs.Where(kv => SpacedRepetition.IsDue(kv.Value, today) && !FlashcardIds.Contains(kv.Key)).Select(kv => kv.Key).ToHashSet();
        DueReviewCount = dueKeys.Count;
        // Returning before the re-deal leaves the current quiz untouched, but the count on screen
        // is still refreshed.
        if (dueKeys.Count == 0) return;

        _variant++;
        var list = QuestionBank.GenerateAll(_chart, NextSeed()).Where(i => dueKeys.Contains(i.Key)).ToList();
        if (list.Count == 0) { _variant--; return; }
        BuildQuestions(list);
    }

    /// <summary>出題の乱数シード（命式の生年月日とバリエーション番号から決める）。</summary>
    private int NextSeed()
        => _chart is not null
            ? _chart.Input.BirthDate.DayNumber * 31 + _variant * 101
            : _variant * 101;

    /// <summary>問題に解答されたときに呼ばれ、記録と進捗を更新する。</summary>
    internal void OnAnswered(LearningQuizQuestionVm answered)
    {
        // Topic stats and review cards change on every answer and are saved at once.
        RecordAnswer(answered.Source, answered.Correct);
        // Lesson quizzes report here too; only a question dealt in Questions counts toward the
        // score and the finish.
        if (!Questions.Contains(answered)) return;

        // The counters are recounted from the questions on every call rather than added to, so
        // they always match the questions' own Answered and Correct flags.
        AnsweredCount = Questions.Count(q => q.Answered);
        Score         = Questions.Count(q => q.Answered && q.Correct);
        AllAnswered   = Questions.Count > 0 && AnsweredCount == Questions.Count;
        HasWrong      = Questions.Any(q => q.Answered && !q.Correct);

        if (AllAnswered)
        {
            // Integer division: 2 of 3 gives 66 and the middle message; 7 of 10 gives 70; 5 of 10
            // gives 50 and the last message. Only a full score reaches 100.
            int percent = Questions.Count == 0 ? 0 : Score * 100 / Questions.Count;
            ResultText = percent == 100
                ? $"全問正解！（{Score}/{Questions.Count}）よくできました。"
                : percent >= 60
                    ? $"{Score}/{Questions.Count} 正解。あと少し、間違えた問題を復習しましょう。"
                    : $"{Score}/{Questions.Count} 正解。計算のなぜを見直して、もう一度挑戦しましょう。";

            // Runs once per deal, because AllAnswered only becomes true when the last unanswered
            // question is answered.
            FinishQuizAndSaveProgress();
        }

        UpdateProgress();
    }

    /// <summary>解答をトピック別の成績と復習カードに記録する。</summary>
    private void RecordAnswer(QuizItem item, bool correct)
    {
        // Topic stats are keyed by the enum's name, so renaming a LearningTopic member starts a
        // new, empty entry in saved records.
        // The file is read again first, so records the flashcard and reading screens saved
        // meanwhile are kept.
        ReloadProgress();
        var topic = item.Topic.ToString();
        var stat  = _progress.Topics.GetValueOrDefault(topic);
        var updated = new TopicStat
        {
            Attempts = (stat?.Attempts ?? 0) + 1,
            Correct  = (stat?.Correct  ?? 0) + (correct ? 1 : 0)
        };
        // The dictionary is copied and the record replaced with 'with', so the old
        // LearningProgress instance is never changed in place.
        var topicStats = new Dictionary<string, TopicStat>(_progress.Topics) { [topic] = updated };

        var today    = NowProvider();
        // A question seen for the first time gets a new card dated today, which is then advanced
        // by this answer.
        var previous = _progress.Srs.GetValueOrDefault(item.Key) ?? SpacedRepetition.NewCard(today);
        var srsMap   = new Dictionary<string, SrsCard>(_progress.Srs) { [item.Key] = SpacedRepetition.Advance(previous, correct, today) };

        _progress = _progress with { Topics = topicStats, Srs = srsMap };
        if (ProgressFilePath is not null) LearningProgressStore.Save(ProgressFilePath, _progress);
    }

    /// <summary>保存先があれば、最新の記録を読み直す。</summary>
    private void ReloadProgress()
    {
        if (ProgressFilePath is not null) _progress = LearningProgressStore.Load(ProgressFilePath) ?? _progress;
    }

    /// <summary>全問解答時にベストスコア・累計・レベル・バッジを更新して保存する。</summary>
    private void FinishQuizAndSaveProgress()
    {
        int nextBestScore = _progress.BestScore;
        int nextBestTotal = _progress.BestTotal;
        // Raw correct counts are compared, not percentages. A best of 8/10 followed by 9/20 is
        // replaced by 9/20, while a later 8/10 does not replace it.
        if (nextBestTotal <= 0 || Score > _progress.BestScore)
        {
            nextBestScore = Score;
            nextBestTotal = Questions.Count;
        }

        // The old badge list is kept before _progress is replaced, so the set difference below
        // finds only the badges this quiz added.
        var previousBadges = _progress.Badges;
        var updated = _progress with
        {
            BestScore = nextBestScore,
            BestTotal = nextBestTotal,
            TotalAnswered = _progress.TotalAnswered + Questions.Count,
            TotalCorrect = _progress.TotalCorrect + Score,
            LastStudiedAt = DateTimeOffset.Now
        };

        // Badges and level are judged on the record that already includes this quiz's totals and
        // best score.
        var earnedBadges = LearningAchievements.DetermineBadges(updated, FlashcardLibrary.AllIds);
        NewlyEarnedBadges = earnedBadges.Except(previousBadges).ToList();

        _progress = updated with
        {
            Level = LearningAchievements.DetermineLevel(updated),
            Badges = earnedBadges.ToList()
        };

        // Without a path the updated record stays in memory only.
        if (ProgressFilePath is not null) LearningProgressStore.Save(ProgressFilePath, _progress);

        RefreshBestScoreText();
        RefreshDueReviewCount();
    }

    /// <summary>進捗表示を更新する。</summary>
    private void UpdateProgress() => ProgressText = $"{AnsweredCount} / {Questions.Count} 問　正解 {Score}";

    /// <summary>同じ命式でバリエーションを変えて出題し直す。</summary>
    [RelayCommand]
    private void Retry()
    {
        // Ignores the difficulty and topic filters and deals a fresh BuildQuiz set from the chart.
        _variant++;
        BuildQuestions();
    }

    /// <summary>間違えた問題だけで出題し直す。</summary>
    [RelayCommand]
    private void ReviewWrong()
    {
        // The same QuizItem objects are dealt again, so the retry asks exactly the questions that
        // were missed. Their answers are recorded again as new attempts.
        var wrong = Questions.Where(q => q.Answered && !q.Correct).Select(q => q.Source).ToList();
        if (wrong.Count == 0) return;
        _variant++;
        BuildQuestions(wrong);
    }

    /// <summary>性別の表示名を返す。</summary>
    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male   => "男性",
        Gender.Female => "女性",
        _             => "性別未指定"
    };
}
