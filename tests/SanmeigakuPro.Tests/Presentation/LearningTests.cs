/*
 * Tests the learning screens' view models (quiz, flashcards, reading practice and dashboard)
 * against one progress file in a temp folder. The constructor points the static default progress
 * path at that file and Dispose clears it. Every view model built during a test therefore reads
 * and writes the same file, and tests can seed that file with LearningProgressStore.Save
 * beforehand. A fixed today is injected through NowProvider, which keeps streaks, due dates and
 * SRS intervals deterministic. The collection turns off parallel runs because the path is static.
 */
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Tests.Presentation;

/// <summary>The learning view models share learning-progress.json through the static default path, as App.xaml.cs sets it.
/// A shell built by another test picks that static path up too, so these run apart from the others.</summary>
[CollectionDefinition(nameof(LearningTests), DisableParallelization = true)]
public sealed class LearningTestsCollection;

[Collection(nameof(LearningTests))]
public sealed class LearningTests : IDisposable
{
    /// <summary>
    /// This fixed date is fed to every NowProvider, so streak and due-date results do not depend on
    /// the clock.
    /// </summary>
    private static readonly DateOnly Today = new(2026, 3, 10);
    private readonly string _dir = Directory.CreateTempSubdirectory("sanmei-learning-").FullName;
    private readonly SanmeigakuPro.Core.Domain.ChartResult _chart = PresentationSetup.Reading.Chart;
    private string ProgressPath => Path.Combine(_dir, "learning-progress.json");

    /// <summary>
    /// The static path must be set before any view model is created, because the view models read
    /// the default from here.
    /// </summary>
    public LearningTests() => LearningViewModel.DefaultProgressFilePath = ProgressPath;

    public void Dispose()
    {
        // The path is reset before the folder is deleted, so no later view model saves into a
        // missing directory.
        LearningViewModel.DefaultProgressFilePath = null;
        Directory.Delete(_dir, true);
    }

    private static LearningViewModel NewLearning() => new() { NowProvider = () => Today };

    /// <summary>
    /// Callers dereference the result, so a missing file fails the test with a null reference.
    /// </summary>
    private LearningProgress Saved() => LearningProgressStore.Load(ProgressPath)!;

    private static void AnswerAll(LearningViewModel vm, bool firstWrong = false)
    {
        // This iterates a snapshot of Questions. The predicate IsCorrect != flag picks the correct
        // choice, except for the first question when firstWrong is set; the flag then becomes true
        // and picks a wrong choice.
        foreach (var q in vm.Questions.ToList())
            q.AnswerCommand.Execute(q.Source.Choices.First(c => c.IsCorrect != (firstWrong && q == vm.Questions[0])));
    }

    [Fact]
    public void Quiz_AnsweredInFull_SavesStreakTotalsAndTopicStats()
    {
        // This seeds a two-day streak that ended yesterday, so studying today should raise it to
        // 3.
        LearningProgressStore.Save(ProgressPath, new LearningProgress { CurrentStreak = 2, LongestStreak = 2, LastStudyDate = Today.AddDays(-1) });
        var vm = NewLearning();
        vm.Load(_chart);
        Assert.Equal(10, vm.Total);
        AnswerAll(vm, firstWrong: true);

        Assert.True(vm.AllAnswered);
        var p = Saved();
        // The seeded streak of 2 plus today gives 3, and the longest streak follows it.
        Assert.Equal((3, 3, Today), (p.CurrentStreak, p.LongestStreak, p.LastStudyDate!.Value));
        // Ten answered with the first one wrong gives 9 correct, which becomes the best score out
        // of 10.
        Assert.Equal((10, 9, 9, 10), (p.TotalAnswered, p.TotalCorrect, p.BestScore, p.BestTotal));
        Assert.Equal(2, p.Topics["Gogyo"].Attempts);
        Assert.Contains(LearningAchievements.BadgeStreak3, p.Badges);
        // The wrong first question ends in box 1, while the correctly answered second question
        // ends in box 2.
        Assert.Equal((1, 2), (p.Srs[vm.Questions[0].Source.Key].Box, p.Srs[vm.Questions[1].Source.Key].Box));
        Assert.Equal("ベストスコア 9/10・累計 9問正解", vm.BestScoreText);
    }

    [Fact]
    public void FilteredQuiz_KeepsDifficultyAndTopic_AndEveryLevelQuizHasQuestions()
    {
        var vm = NewLearning();
        vm.Load(_chart);
        // A difficulty filter alone yields a quiz of the default size, with every question at that
        // difficulty.
        vm.SelectedDifficulty = QuizDifficulty.Intermediate;
        vm.StartFilteredQuizCommand.Execute(null);
        Assert.Equal(LearningViewModel.DefaultQuizCount, vm.Total);
        Assert.All(vm.Questions, q => Assert.Equal(QuizDifficulty.Intermediate, q.Source.Difficulty));

        // Clearing the difficulty and choosing a topic narrows the quiz to that topic's two items,
        // which are compared in key order.
        vm.SelectedDifficulty = null;
        vm.SelectedTopic = LearningTopic.Gogyo;
        vm.StartFilteredQuizCommand.Execute(null);
        Assert.Equal(["gogyo-sokoku", "gogyo-sousei"], vm.Questions.Select(q => q.Source.Key).Order());

        // The desktop LearningView starts a level quiz on the level's first topic.
        foreach (var level in CurriculumCatalog.Levels)
        {
            var items = QuestionBank.Take(_chart, 10, null, level.Topics[0], 7);
            Assert.NotEmpty(items);
            // Each item's single correct choice must equal its answer text up to the first
            // full-width parenthesis.
            Assert.All(items, i => Assert.Equal(i.AnswerText.Split('（')[0], Assert.Single(i.Choices, c => c.IsCorrect).Text));
        }
        // GenerateAll must produce at least one item for every topic in the catalog.
        Assert.Equal(LearningTopicCatalog.AllTopics.Order(), QuestionBank.GenerateAll(_chart, 3).Select(i => i.Topic).Distinct().Order());
    }

    [Fact]
    public void DueReview_DealsOnlyDueQuizItems_AndSkipsFlashcardCards()
    {
        // A box-2 card due yesterday is reused below with a later due date and under a
        // flashcard-style key.
        var due = new SrsCard { Box = 2, Due = Today.AddDays(-1) };
        LearningProgressStore.Save(ProgressPath, new LearningProgress
        {
            Srs = new Dictionary<string, SrsCard> { ["gai"] = due, ["shusei"] = due with { Due = Today.AddDays(5) }, ["shusei-貫索星"] = due },
        });
        var vm = NewLearning();
        vm.Load(_chart);
        // Only 'gai' counts: 'shusei' is due in five days, and the 'shusei-' key with a star name
        // belongs to a flashcard, not a quiz item.
        Assert.Equal(1, vm.DueReviewCount);

        vm.StartDueReviewCommand.Execute(null);
        Assert.Equal("gai", Assert.Single(vm.Questions).Source.Key);
        // Item keys do not change with GenerateAll's second argument, so saved SRS keys still
        // match the items when they are generated again.
        Assert.Equal(QuestionBank.GenerateAll(_chart, 1).Select(i => i.Key), QuestionBank.GenerateAll(_chart, 2).Select(i => i.Key));

        // Due cards that no item of this chart matches leave the current quiz as it is.
        LearningProgressStore.Save(ProgressPath, new LearningProgress { Srs = new Dictionary<string, SrsCard> { ["another-chart-item"] = due } });
        var other = NewLearning();
        other.Load(_chart);
        other.StartDueReviewCommand.Execute(null);
        // The review starts nothing, so the 10-question quiz that Load began is still in place.
        Assert.Equal(10, other.Total);
    }

    [Fact]
    public void Flashcard_MarkedKnown_AdvancesBoxAndSaves()
    {
        var vm = new FlashcardViewModel { NowProvider = () => Today };
        vm.Load();
        var card = vm.CurrentCard!;
        int remaining = vm.RemainingCount;
        vm.MarkKnownCommand.Execute(null);

        var saved = Saved().Srs[card.Id];
        // Marking a card known moves it to box 2, due three days after today.
        Assert.Equal((2, Today.AddDays(3)), (saved.Box, saved.Due));
        Assert.Equal(remaining - 1, vm.RemainingCount);
        Assert.NotEqual(card, vm.CurrentCard);
        // BoxDistribution is indexed by box number, and exactly one card, the one just marked, is
        // in box 2.
        Assert.Equal(1, vm.BoxDistribution[2]);
    }

    [Fact]
    public void ReadingPractice_GradedInFull_SavesBestScoreAndBadge()
    {
        var vm = new ReadingPracticeViewModel(new ProfessionalReadingTextGenerator()) { NowProvider = () => Today };
        vm.Load(_chart);
        int n = vm.TotalSections;
        Assert.True(n > 3);
        // Each section is revealed before it is marked, and every section except the last is
        // marked as got, so the score is n-1 of n.
        foreach (var s in vm.Sections.ToList())
        {
            vm.RevealCommand.Execute(s);
            Assert.True(s.Revealed);
            (s == vm.Sections[^1] ? vm.MarkNotYetCommand : vm.MarkGotCommand).Execute(s);
        }

        Assert.Equal($"できた {n - 1}/{n}", vm.ScoreText);
        // The best score is stored under the reading category name.
        Assert.Equal(n - 1, Saved().ReadingPracticeBest["総合鑑定"]);
        Assert.Contains(LearningAchievements.BadgeReadingFirst, vm.NewlyEarnedBadges);
    }

    [Fact]
    public void Dashboard_ShowsLevelAndBadgesFromSavedProgress()
    {
        var mastered = new TopicStat { Attempts = 10, Correct = 10 };
        LearningProgressStore.Save(ProgressPath, new LearningProgress
        {
            Topics = new[] { "Gogyo", "KanShi", "Zokan", "Genmei", "YearBoundary" }.ToDictionary(t => t, _ => mastered),
        });
        var learning = NewLearning();
        learning.Load(_chart);
        AnswerAll(learning);
        var dashboard = new LearningDashboardViewModel { NowProvider = () => Today };
        // The dashboard reads the quiz's in-memory snapshot, not the file.
        dashboard.Refresh(learning.ProgressSnapshot);

        Assert.Equal((8, "8級：十大主星"), (dashboard.Level, dashboard.LevelTitle));
        Assert.Equal(["first-quiz", "perfect", "all-basics"], dashboard.Badges.Where(b => b.Earned).Select(b => b.Id));
        Assert.Equal(4, dashboard.MasterySummary.Count);
        Assert.All(dashboard.MasterySummary[0].Topics, t => Assert.Equal(MasteryStage.Mastered, t.Stage));
    }

    [Fact]
    public void LessonQuizAnswers_DoNotRefinishQuiz_AndFlashcardAnswersSurviveQuizSaves()
    {
        var learning = NewLearning();
        var flashcards = new FlashcardViewModel { NowProvider = () => Today };
        learning.Load(_chart);
        flashcards.Load();
        AnswerAll(learning);
        var card = flashcards.CurrentCard!;
        flashcards.MarkKnownCommand.Execute(null);

        // The lesson question is tied to the same learning view model. Answering it adds a Gogyo
        // attempt (from 2 to 3) but leaves the quiz total at 10.
        var lesson = new LearningQuizQuestionVm(learning, LessonQuizzes.For("0-1").First());
        lesson.AnswerCommand.Execute(lesson.Source.Choices.First(c => c.IsCorrect));
        Assert.Equal((10, 3), (Saved().TotalAnswered, Saved().Topics["Gogyo"].Attempts));

        // Retry starts a new quiz, and finishing it brings the saved total to 20.
        learning.RetryCommand.Execute(null);
        AnswerAll(learning);
        Assert.Equal(20, Saved().TotalAnswered);
        // The quiz saves must keep the box-2 entry that the flashcard screen wrote.
        Assert.Equal(2, Saved().Srs[card.Id].Box);
    }
}
