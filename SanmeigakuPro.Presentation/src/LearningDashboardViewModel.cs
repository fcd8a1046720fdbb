/*
 * Backs the learning dashboard screen. Load reads progress from ProgressFilePath and falls back to
 * a fresh empty progress when the path is null or nothing is loaded. Refresh copies streaks,
 * level, title and totals into observable properties and rebuilds the mastery and badge lists.
 * Refresh can also be called directly with progress already in memory.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class LearningDashboardViewModel : ObservableObject
{
    [ObservableProperty]
    private int _currentStreak;

    [ObservableProperty]
    private int _longestStreak;

    [ObservableProperty]
    private int _level;

    [ObservableProperty]
    private string _levelTitle = "";

    [ObservableProperty]
    private int _totalCorrect;

    [ObservableProperty]
    private int _dueReviewCount;

    public IReadOnlyList<CategoryMasterySummary> MasterySummary { get; private set; } =
        Array.Empty<CategoryMasterySummary>();

    public IReadOnlyList<BadgeInfo> Badges { get; private set; } = Array.Empty<BadgeInfo>();

    /// <summary>
    /// Called once per Refresh to fix the day used for the due count; replace it to pin the date.
    /// </summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    public string? ProgressFilePath { get; set; } = LearningViewModel.DefaultProgressFilePath;

    public void Load()
    {
        var progress = ProgressFilePath is not null
            ? LearningProgressStore.Load(ProgressFilePath) ?? new LearningProgress()
            : new LearningProgress();

        Refresh(progress);
    }

    public void Refresh(LearningProgress progress)
    {
        var today = NowProvider();

        CurrentStreak = progress.CurrentStreak;
        LongestStreak = progress.LongestStreak;
        Level = progress.Level;
        // A level with no curriculum entry shows an empty title.
        LevelTitle = CurriculumCatalog.Find(progress.Level)?.Title ?? "";
        TotalCorrect = progress.TotalCorrect;
        DueReviewCount = LearningDashboard.DueReviewCount(progress, today);

        MasterySummary = LearningDashboard.BuildMasterySummary(progress);
        Badges = LearningDashboard.BuildBadgeList(progress, FlashcardLibrary.AllIds);

        // These two lists use plain private setters, so bindings only see the new lists through
        // these explicit notifications.
        OnPropertyChanged(nameof(MasterySummary));
        OnPropertyChanged(nameof(Badges));
    }
}
