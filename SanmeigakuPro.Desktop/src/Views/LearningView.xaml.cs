/*
 * Code-behind for the tabbed learning screen. It fills the difficulty and topic filter combos,
 * attaches per-lesson quizzes once a ShellViewModel arrives as DataContext, and runs the
 * spring-start boundary demo. Dashboard and level buttons write filters into shell.Learning,
 * execute its commands, then switch to the practice tab. The shell is captured in
 * OnDataContextChanged, and every handler returns early while it is null, so the view does nothing
 * until it is bound.
 */
using System.Windows;
using System.Windows.Controls;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Views;

public partial class LearningView : UserControl
{
    /// <summary>ツールバーボタンから選択するためのタブインデックス定数。</summary>
    public const int DashboardTab = 0;
    public const int CurriculumTab = 1;
    public const int BasicsTab = 2;
    public const int StepsTab = 3;
    public const int PracticeTab = 4;
    public const int ReadingTab = 5;
    public const int FlashcardsTab = 6;
    public const int SampleTab = 7;
    /// <summary>
    /// SelectTab assigns these straight to SelectedIndex, so they must follow the order of the tabs
    /// in LearningTabs.
    /// </summary>
    public const int GlossaryTab = 8;

    private ShellViewModel? _shell;
    /// <summary>
    /// Ensures BuildLessonQuizzes runs only once, so the lesson list stays tied to the Learning of
    /// the first shell bound.
    /// </summary>
    private bool _lessonQuizzesBuilt;

    // 立春境界デモで表示する年と、2/4からの日数ずれ。
    private int _boundaryYear = 1985;
    /// <summary>
    /// The day buttons keep this between -3 and +3, so the demo date runs from 2/1 to 2/7.
    /// </summary>
    private int _boundaryOffset;

    public LearningView()
    {
        InitializeComponent();

        DifficultyCombo.DisplayMemberPath = "Label";
        DifficultyCombo.SelectedValuePath = "Value";
        // The leading entry has a null Value, which SelectedValuePath exposes as no difficulty
        // filter. It is followed by one entry per QuizDifficulty in enum order.
        DifficultyCombo.ItemsSource = new List<DifficultyOption> { new(null, "指定なし") }
            .Concat(Enum.GetValues<QuizDifficulty>().Select(d => new DifficultyOption(d, d.DisplayName())))
            .ToList();

        TopicCombo.DisplayMemberPath = "Label";
        TopicCombo.SelectedValuePath = "Value";
        // Labels join the category display name and the topic name with a full-width colon. The
        // null entry again means no topic filter.
        TopicCombo.ItemsSource = new List<TopicOption> { new(null, "指定なし") }
            .Concat(LearningTopicCatalog.AllTopicInfos.Select(i =>
                new TopicOption(i.Topic, LearningTopicCatalog.CategoryDisplayName(i.Category) + "：" + i.DisplayName)))
            .ToList();

        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>指定インデックスのタブを選択する。範囲外は端にクランプする。</summary>
    public void SelectTab(int index)
    {
        LearningTabs.SelectedIndex = Math.Clamp(index, 0, LearningTabs.Items.Count - 1);
    }

    /// <summary>
    /// タブ名（別名を含む）から<see cref="LearningView"/>のタブインデックスを解決する。
    /// 不明な名前はダッシュボードに解決する。
    /// </summary>
    public static int TabIndexFor(string? name)
    {
        // Null becomes empty, and names are trimmed and lower-cased, so " Steps " resolves to
        // StepsTab. Anything unmatched, including empty, resolves to DashboardTab.
        return (name ?? "").Trim().ToLowerInvariant() switch
        {
            "curriculum" or "level" or "grade" or "kyu" => CurriculumTab,
            "basic" or "basics" or "dialogue" => BasicsTab,
            "steps" or "why" or "calc" => StepsTab,
            "practice" or "quiz" => PracticeTab,
            "reading" => ReadingTab,
            "flashcards" or "cards" or "flashcard" => FlashcardsTab,
            "sample" or "samples" => SampleTab,
            "dictionary" or "glossary" => GlossaryTab,
            _ => DashboardTab,
        };
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Any other DataContext sets _shell to null, which turns the handlers below into no-ops.
        _shell = e.NewValue as ShellViewModel;
        if (_shell is null) return;

        if (!_lessonQuizzesBuilt)
        {
            BuildLessonQuizzes(_shell);
            _lessonQuizzesBuilt = true;
        }
        // The demo year follows the last chart's birth year when there is one, and otherwise keeps
        // its previous value (1985 at first). The day offset is left as it was.
        _boundaryYear = _shell.LastChart?.Input.BirthDate.Year ?? _boundaryYear;
        RefreshBoundaryDemo();
    }

    private void BuildLessonQuizzes(ShellViewModel shell)
    {
        var owner = shell.Learning;
        // Each basic lesson is paired with question view models built from
        // LessonQuizzes.For(lesson.No), all owned by shell.Learning.
        var withQuizzes = owner.BasicLessons.Select(lesson => new LessonWithQuiz(
            lesson,
            LessonQuizzes.For(lesson.No).Select(q => new LearningQuizQuestionVm(owner, q)).ToList()))
            .ToList();
        BasicLessonsList.ItemsSource = withQuizzes;
    }

    private void BoundaryYearPrev_Click(object sender, RoutedEventArgs e)
    {
        // The year buttons keep the year within 1901 to 2099. A year taken from the chart is not
        // bounded here.
        _boundaryYear = Math.Max(1901, _boundaryYear - 1);
        RefreshBoundaryDemo();
    }

    private void BoundaryYearNext_Click(object sender, RoutedEventArgs e)
    {
        _boundaryYear = Math.Min(2099, _boundaryYear + 1);
        RefreshBoundaryDemo();
    }

    private void BoundaryDayPrev_Click(object sender, RoutedEventArgs e)
    {
        _boundaryOffset = Math.Max(-3, _boundaryOffset - 1);
        RefreshBoundaryDemo();
    }

    private void BoundaryDayNext_Click(object sender, RoutedEventArgs e)
    {
        _boundaryOffset = Math.Min(3, _boundaryOffset + 1);
        RefreshBoundaryDemo();
    }

    private void RefreshBoundaryDemo()
    {
        if (_shell is null) return;
        BoundaryYearText.Text = $"{_boundaryYear}年";
        int year = _boundaryYear;
        // Example: year 1985 with offset -2 gives 1985-02-02, and offset +3 gives 1985-02-07.
        var date = new DateOnly(year, 2, 4).AddDays(_boundaryOffset);
        BoundaryDateText.Text = $"{date:M/d}";
        try
        {
            // January 1 of the same year is the reference. A different pillar for the chosen date
            // is reported as having crossed the boundary.
            string januaryFirstPillar = _shell.YearPillarKanjiFor(new DateOnly(year, 1, 1));
            string datePillar = _shell.YearPillarKanjiFor(date);
            bool crossed = datePillar != januaryFirstPillar;
            BoundaryResultText.Text = $"{date:yyyy年M月d日}生まれ → 年柱は「{datePillar}」。"
                + (crossed
                    ? "その年の1/1と年柱が違うため、立春を過ぎて年柱が切り替わっています。"
                    : "その年の1/1と年柱が同じで、まだ立春前のため前年の年柱のままです。");
        }
        catch (Exception ex)
        {
            // 計算できなかった場合は、黙らずに理由を案内する。
            BoundaryResultText.Text = $"この日付では計算できませんでした：{ex.Message}";
        }
    }


    private void StartDueReviewFromDashboard_Click(object sender, RoutedEventArgs e)
    {
        if (_shell is null) return;
        // The review is started first, and only then is the practice tab shown.
        _shell.Learning.StartDueReviewCommand.Execute(null);
        SelectTab(PracticeTab);
    }

    private void StartLevelQuiz_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons whose Tag holds a CurriculumLevel start a quiz. Other senders are ignored.
        if (_shell is not null
            && sender is Button { Tag: CurriculumLevel level })
        {
            // A level quiz filters on the level's first topic only, or on no topic if the level
            // has none. Any earlier difficulty choice is cleared.
            _shell.Learning.SelectedTopic = level.Topics.Count > 0 ? level.Topics[0] : null;
            _shell.Learning.SelectedDifficulty = null;
            _shell.Learning.StartFilteredQuizCommand.Execute(null);
            SelectTab(PracticeTab);
        }
    }

    /// <summary>
    /// フラッシュカードのカード面の左クリックで<see cref="ShellViewModel.Flashcards"/>の
    /// 「ひっくり返す」を実行する（未接続時は何もしない）。
    /// </summary>
    private void FlashcardFace_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _shell?.Flashcards.FlipCommand.Execute(null);
    }

    private sealed record DifficultyOption(QuizDifficulty? Value, string Label);

    private sealed record TopicOption(LearningTopic? Value, string Label);

    /// <summary>
    /// Item type for BasicLessonsList, pairing a lesson with its quiz questions.
    /// </summary>
    private sealed record LessonWithQuiz(LearningLesson Lesson, IReadOnlyList<LearningQuizQuestionVm> Quiz);
}
