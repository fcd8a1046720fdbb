/*
 * Turns a generated reading into hidden, self-graded sections and records the result once every
 * section is graded. Load asks the generator for draft text, splits it at heading lines and
 * replaces Sections. The commands open or grade one section, and each grade recounts all sections
 * so that the last grade triggers scoring. Scoring loads saved progress, raises the per-theme
 * best, recomputes badges and level, writes it back, and exposes only the badges that were not
 * held before.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>読解演習の1セクション。<see cref="Revealed"/> は開いた時点でtrueにする。
/// <see cref="Assessment"/> は自己採点（できた／まだ）。</summary>
public partial class ReadingSectionVm(string heading, string body) : ObservableObject
{
    public string Heading { get; } = heading;
    public string Body { get; } = body;

    /// <summary>
    /// Set by Reveal and also by grading, so a section graded without being opened still counts as
    /// opened.
    /// </summary>
    [ObservableProperty] private bool _revealed;
    [ObservableProperty] private ReadingSelfAssessment _assessment;
}

/// <summary>軽量読解演習。
/// 命式に合わせた想定鑑定文を、見出しごとに伏せたまま並べる。読み手が読み進めて自己採点し、
/// 結果はテーマごとの最高記録と達成バッジに反映される。</summary>
public partial class ReadingPracticeViewModel : ObservableObject
{
    private readonly IProfessionalReadingTextGenerator _generator;
    private ChartResult? _chart;
    /// <summary>
    /// The key under which the best score is kept; every Load replaces it.
    /// </summary>
    private string _theme = "総合鑑定";

    public ReadingPracticeViewModel(IProfessionalReadingTextGenerator generator)
    {
        _generator = generator;
    }

    public ObservableCollection<ReadingSectionVm> Sections { get; } = [];
    public int TotalSections => Sections.Count;

    [ObservableProperty] private bool _hasChart;
    [ObservableProperty] private string _headerLine = "命式を選ぶと、読解演習が始まります。";
    [ObservableProperty] private bool _allAssessed;
    [ObservableProperty] private string _scoreText = "";

    /// <summary>全セクションの採点が済んだあとに判明した、新規で獲得したバッジ。</summary>
    [ObservableProperty] private IReadOnlyList<string> _newlyEarnedBadges = [];

    /// <summary>進捗保存先（null の場合は保存しない）。既定は <see cref="LearningViewModel"/> と同じ保存先。</summary>
    public string? ProgressFilePath { get; set; } = LearningViewModel.DefaultProgressFilePath;

    /// <summary>現在日付の供給元。</summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>命式を受け取り、想定鑑定文をセクションに分けて伏せた状態で並べる。</summary>
    public void Load(ChartResult chart, string theme = "総合鑑定")
    {
        _chart = chart;
        _theme = theme;
        HasChart = true;
        HeaderLine = $"{chart.Input.DisplayName} 様の命式を、自分の言葉で読んでみましょう（テーマ：{theme}）。";

        var result = _generator.Generate(chart, theme);
        Sections.Clear();
        foreach (var (heading, body) in ReadingTextSections.Split(result.DraftText))
            Sections.Add(new ReadingSectionVm(heading, body));

        ScoreText = "";
        AllAssessed = false;
        NewlyEarnedBadges = [];
        // TotalSections is computed from Sections, so its change has to be raised by hand after
        // the list is rebuilt.
        OnPropertyChanged(nameof(TotalSections));
    }

    /// <summary>見出しのセクションを1つ開く。</summary>
    [RelayCommand]
    private void Reveal(ReadingSectionVm section) => section.Revealed = true;

    /// <summary>「自分もここまで読めた」を選ぶ。</summary>
    [RelayCommand]
    private void MarkGot(ReadingSectionVm section) => Assess(section, ReadingSelfAssessment.Got);

    /// <summary>「まだ難しかった」を選ぶ。</summary>
    [RelayCommand]
    private void MarkNotYet(ReadingSectionVm section) => Assess(section, ReadingSelfAssessment.NotYet);

    private void Assess(ReadingSectionVm section, ReadingSelfAssessment result)
    {
        section.Revealed = true;
        section.Assessment = result;

        // All sections are recounted on each grade, so regrading a section never counts it twice;
        // once all are graded, every later regrade runs scoring and saving again.
        var done = Sections.Count(s => s.Assessment != ReadingSelfAssessment.NotAssessed);
        // An empty list is never complete, so a reading with no headings never scores or saves.
        AllAssessed = Sections.Count > 0 && done == Sections.Count;
        if (AllAssessed) FinishAndSaveProgress();
    }

    private void FinishAndSaveProgress()
    {
        var solved = Sections.Count(s => s.Assessment == ReadingSelfAssessment.Got);
        ScoreText = $"できた {solved}/{Sections.Count}";
        // Without a path, the score is shown but nothing is loaded, saved or announced.
        if (ProgressFilePath is null) return;

        var progress = LearningProgressStore.Load(ProgressFilePath) ?? new LearningProgress();
        // A theme with no record starts at 0; a stored best of 3 and a new score of 2 keeps 3.
        var bestSoFar = progress.ReadingPracticeBest.GetValueOrDefault(_theme, 0);
        var newBest = Math.Max(bestSoFar, solved);
        // The loaded dictionary is copied so the new best goes only into the record built by the
        // with-expression.
        var bests = new Dictionary<string, int>(progress.ReadingPracticeBest) { [_theme] = newBest };

        // Captured before the badges are recomputed, so the difference holds only badges earned by
        // this run.
        var earnedBefore = progress.Badges;
        progress = progress with { ReadingPracticeBest = bests };
        var earnedNow = LearningAchievements.DetermineBadges(progress, FlashcardLibrary.AllIds);
        NewlyEarnedBadges = earnedNow.Except(earnedBefore).ToList();

        progress = progress with { Level = LearningAchievements.DetermineLevel(progress), Badges = earnedNow.ToList() };
        LearningProgressStore.Save(ProgressFilePath, progress);
    }
}

/// <summary>読解文を見出し単位（【】で始まる行を起点）に分ける。</summary>
public static class ReadingTextSections
{
    public static IEnumerable<(string Heading, string Body)> Split(string text)
    {
        var lines = text.Replace("\r\n", "\n").Split('\n');
        string? currentHeading = null;
        var body = new System.Text.StringBuilder();

        foreach (var line in lines)
        {
            if (line.StartsWith('【') && line.Contains('】'))
            {
                // Text before the first heading has no heading yet and is dropped when the buffer
                // is cleared here.
                if (currentHeading is not null)
                    yield return (currentHeading, body.ToString().Trim());
                currentHeading = line.Trim();
                body.Clear();
            }
            else
            {
                body.AppendLine(line);
            }
        }

        // Emits the last section, which no later heading closes; text without any heading yields
        // no sections.
        if (currentHeading is not null)
            yield return (currentHeading, body.ToString().Trim());
    }
}
