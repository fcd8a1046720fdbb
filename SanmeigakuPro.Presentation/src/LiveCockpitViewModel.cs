/*
 * Drives the live consultation screen by turning a chart and its reading text into summary lines,
 * theme-filtered reading sections and a per-customer note history. SetChart is the entry point: it
 * builds a snapshot for the date NowProvider returns, then refreshes the sections and reloads the
 * notes for that customer. Changing SelectedTheme re-filters the reading by matching heading
 * keywords. A Stopwatch backs the session timer, but the label only moves when Tick is called from
 * outside. Every note save, update or delete goes through the note store, clears the editor and
 * reloads the history, and premium checks gate the summary, sections and note operations.
 */
using System.Diagnostics;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.Services;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット(プロ/プレミアム)。
/// 左に鑑定メモ入力＋対面タイマー、右に鑑定文をテーマで抽出したフィルター表示。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    private readonly ISanmeigakuCalculationEngine _engine;
    private readonly ISolarTermProvider _solarTerms;
    private readonly ICockpitNoteStore _noteStore;
    /// <summary>
    /// Optional: when it is null, DeleteSelectedNote deletes without asking.
    /// </summary>
    private readonly IConfirmationDialog? _confirmationDialog;

    public IReadOnlyList<string> ThemeLabels { get; }

    /// <summary>
    /// A label not in ThemeFilters yields a default tuple whose Keywords is null, so the first
    /// entry's keywords are returned instead; for example KeywordsFor("x") gives the 総合 keywords.
    /// </summary>
    public static IReadOnlyList<string> KeywordsFor(string label)
        => ThemeFilters.FirstOrDefault(t => t.Label == label).Keywords
           ?? ThemeFilters[0].Keywords;

    /// <summary>
    /// True whenever a chart was passed, even in the non-premium edition where all summary lines
    /// are cleared.
    /// </summary>
    [ObservableProperty] private bool _hasChart;
    /// <summary>鑑定の基準日(既定は今日)。</summary>
    public System.Func<DateOnly> NowProvider { get; set; } =
        () => DateOnly.FromDateTime(DateTime.Now);

    [ObservableProperty] private string _customerName = "";
    [ObservableProperty] private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
    [ObservableProperty] private string _birthLine = "";
    [ObservableProperty] private string _pillarLine = "";
    [ObservableProperty] private string _genmeiLine = "";
    [ObservableProperty] private string _tenchusatsuLine = "";
    [ObservableProperty] private bool _isTenchusatsuNow;
    /// <summary>いまの大運(何期・何歳・どんな時期)。</summary>
    [ObservableProperty] private string _luckLine = "";
    [ObservableProperty] private string _thisYearLine = "";
    [ObservableProperty] private string _thisMonthLine = "";
    [ObservableProperty] private string _todayLine = "";

    /// <summary>
    /// Every change re-runs RefreshSections through OnSelectedThemeChanged, including the change
    /// made by BeginEditSelectedNote.
    /// </summary>
    [ObservableProperty] private string _selectedTheme;
    [ObservableProperty] private bool _hasNoSections;
    [ObservableProperty] private string _emptyThemeMessage = "";
    [ObservableProperty] private string _noteText = "";
    [ObservableProperty] private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";
    [ObservableProperty] private CockpitNoteListItem? _selectedNote;
    /// <summary>
    /// A non-empty value marks the history entry that UpdateSelectedNote will overwrite; an empty
    /// string means no edit is in progress.
    /// </summary>
    [ObservableProperty] private string _editingEntryId = "";

    // 対面タイマー(開始/停止/リセット。停止しても時間は保持)
    private readonly Stopwatch _stopwatch = new();
    [ObservableProperty] private bool _isTimerRunning;
    [ObservableProperty] private string _elapsedLabel = "00:00";

    private string _readingText = "";
    /// <summary>
    /// Compared ordinally in SetChart to detect a customer change; an empty value disables all note
    /// operations.
    /// </summary>
    private string _customerId = "";

    public LiveCockpitViewModel(
        ISanmeigakuCalculationEngine engine,
        ISolarTermProvider solarTerms,
        ICockpitNoteStore noteStore,
        IConfirmationDialog? confirmationDialog = null)
    {
        _engine = engine;
        _solarTerms = solarTerms;
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new ObservableCollection<CockpitReadingSection>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Assigning the backing field bypasses the generated setter, so no change notification and
        // no section refresh run during construction.
        _selectedTheme = ThemeLabels[0];
    }

    public ObservableCollection<CockpitReadingSection> Sections { get; }
    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    /// <summary>鑑定出力操作から新しい鑑定結果・鑑定文を受け取る。</summary>
    public void SetChart(ChartResult? chart, string customerId, string readingText)
    {
        // 顧客が変わったら対面タイマーとメモ欄を初期化
        if (!string.Equals(_customerId, customerId, StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }
        // The customer comparison above must read the previous _customerId, so these assignments
        // have to follow it; setting a chart again for the same id keeps the timer and the note
        // being typed.
        _chart = chart;
        _customerId = customerId;
        _readingText = readingText ?? "";
        HasChart = chart is not null;
        // In the non-premium edition the screen behaves as if no chart were set, while the reading
        // text is still stored.
        if (chart is null || !AppEdition.IsPremium)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            BirthLine = "";
            PillarLine = "";
            GenmeiLine = "";
            TenchusatsuLine = "";
            IsTenchusatsuNow = false;
            LuckLine = "";
            ThisYearLine = "";
            ThisMonthLine = "";
            TodayLine = "";
            Sections.Clear();
            UpdateEmptyState();
        }
        else
        {
            CustomerName = chart.Input.DisplayName;
            BirthLine = $"{chart.Input.BirthDate:yyyy年M月d日}生まれ・{GenderLabel(chart.Input.Gender)}";
            PillarLine = $"{chart.YearPillar.Pillar.Kanji}・{chart.MonthPillar.Pillar.Kanji}・{chart.DayPillar.Pillar.Kanji}（日干 {chart.DayStem}）";
            GenmeiLine = "元命：" + chart.Genmei;
            // The snapshot supplies this year's, this month's and today's fortune plus the current
            // luck period, all for NowProvider's date.
            var snap = LiveCockpitSnapshotBuilder.Build(_engine, _solarTerms, chart, NowProvider());
            IsTenchusatsuNow = snap.ThisYear.IsTenchusatsu;
            // IsTenchusatsuNow is assigned first because this line reads it; when the yearly luck
            // is void, the profile's VoidLabel is appended.
            TenchusatsuLine = IsTenchusatsuNow ? chart.Tenchusatsu.GroupName + "（年運が" + chart.Profile.VoidLabel + "中）" : chart.Tenchusatsu.GroupName;
            // When the snapshot has no current luck period, a fixed message is shown instead.
            LuckLine = snap.CurrentLuck is { } cur
                ? $"第{cur.Order}期　{cur.Pillar.Kanji}（{cur.StartAge}〜{cur.EndAge}歳・{cur.Shusei}・{cur.Jusei}）"
                  + (cur.IsTenchusatsu ? "・" + chart.Profile.VoidLabel + "の大運" : "")
                : "大運の情報がありません。";
            ThisYearLine = $"{snap.ThisYear.Year}年　{snap.ThisYear.Pillar.Kanji}（{snap.ThisYear.Shusei}・{snap.ThisYear.Jusei}）"
                           + (snap.ThisYear.IsTenchusatsu ? "・" + chart.Profile.VoidLabel : "");
            ThisMonthLine = $"{snap.ThisMonthTermName}　{snap.ThisMonthPillar.Kanji}（{snap.ThisMonthShusei}・{snap.ThisMonthJusei}）"
                            + (snap.ThisMonthIsTenchusatsu ? "・" + chart.Profile.VoidLabel : "");
            TodayLine = snap.Today.Mark + "　" + snap.Today.Headline;
            SummaryLine = CustomerName + " 様　" + PillarLine;
            RefreshSections();
        }
        // Runs in both branches, so a premium user still sees a customer's notes when the chart is
        // null.
        RefreshNoteHistory();
    }

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            UpdateEmptyState();
            return;
        }
        // This uses the same unknown-label fallback as KeywordsFor.
        var keywords = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Keywords
                       ?? ThemeFilters[0].Keywords;
        // A pair is kept only when its body is not blank and its heading contains any keyword as
        // an ordinal substring; for example, under 運気の流れ a heading containing 大運 matches.
        foreach (var (heading, text) in ReadingTextSections.Split(_readingText))
        {
            if (string.IsNullOrWhiteSpace(text)) continue;
            if (keywords.Any(k => heading.Contains(k, StringComparison.Ordinal)))
                Sections.Add(new CockpitReadingSection(heading, text));
        }
        UpdateEmptyState();
    }

    /// <summary>
    /// Distinguishes between having no reading text at all and a reading that has no section for
    /// the selected theme.
    /// </summary>
    private void UpdateEmptyState()
    {
        HasNoSections = Sections.Count == 0;
        if (!HasNoSections)
        {
            EmptyThemeMessage = "";
            return;
        }
        EmptyThemeMessage = string.IsNullOrWhiteSpace(_readingText)
            ? "鑑定を実行すると、生成された鑑定文からテーマ別に抽出して表示します。"
            : "表示中の鑑定文には「" + SelectedTheme + "」に該当するセクションが含まれていません。"
              + "テーマ別の深掘りは、鑑定実行時に選んだテーマの分だけ生成されます。"
              + "「鑑定実行」画面でテーマを" + SelectedTheme + "にして鑑定し直すと、ここに表示されます。";
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            // Shown newest first, with the save time converted to local time; if Load throws, the
            // list stays empty and only the status message reports the failure.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId, entry.SavedAt, entry.Theme, entry.ElapsedSeconds, entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // Starting again while running does nothing, so the accumulated time is never restarted.
        if (_stopwatch.IsRunning) return;
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stop keeps the elapsed time, so a later Start resumes adding to it.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        // The label is set directly because Tick skips a stopped stopwatch that has no elapsed
        // time.
        ElapsedLabel = FormatElapsed(0);
    }

    public void Tick()
    {
        // Whole seconds are truncated, so 59.9 seconds shows as 00:59; a stopped, reset stopwatch
        // leaves the label untouched.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > TimeSpan.Zero)
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            // Records the stopwatch time at the moment of saving, whether the timer is running or
            // stopped, along with the current theme and a new id of "N-" plus 32 hex digits.
            var entry = new CockpitNoteEntry(
                DateTimeOffset.Now, SelectedTheme,
                (int)_stopwatch.Elapsed.TotalSeconds, NoteText.Trim(),
                $"N-{Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            EditingEntryId = "";
            // The timer is reset after a save so the next note's duration starts from zero.
            ResetTimer();
            RefreshNoteHistory();
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{DateTime.Now:HH:mm}）。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }
        // Copying the theme changes SelectedTheme, which also re-filters the reading sections to
        // the note's theme; unlike the other note commands, this one has no premium check.
        EditingEntryId = SelectedNote.EntryId;
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }

        // The entry is looked up in the loaded history so its original SavedAt and ElapsedSeconds
        // are kept and only the theme and text change; it is not found when the history no longer
        // contains that id.
        var current = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (current is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }

        try
        {
            _noteStore.Update(_customerId, new CockpitNoteEntry(
                current.SavedAt, SelectedTheme, current.ElapsedSeconds, NoteText.Trim(), current.EntryId));
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // Declining the confirmation returns without changing NoteStatus.
        if (_confirmationDialog is not null
            && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
            return;

        try
        {
            // The entry is deleted under the current customer id, and any edit in progress is
            // dropped along with it.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Negative input is clamped to zero; times under an hour use mm:ss and longer ones use
    /// h:mm:ss, so 125 gives "02:05" and 3725 gives "1:02:05".
    /// </summary>
    private static string FormatElapsed(int totalSeconds)
    {
        var ts = TimeSpan.FromSeconds(Math.Max(0, totalSeconds));
        return ts.Hours > 0
            ? ts.ToString(@"h\:mm\:ss")
            : ts.ToString(@"mm\:ss");
    }

    private ChartResult? _chart;

    /// <summary>
    /// Any value other than Male or Female is labelled 性別不明.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別不明",
    };

    /// <summary>テーマ→抽出する見出しキーワード(いずれかを含む見出しを抽出)。</summary>
    private static readonly (string Label, string[] Keywords)[] ThemeFilters =
    {
        ("総合", new[] { "総合所見", "むすび", "開運の指針", "総合の深掘り", "位置づけ" }),
        ("恋愛・結婚", new[] { "人間関係", "六親法", "恋愛の深掘り", "結婚の深掘り" }),
        ("仕事・才能", new[] { "適職・才能", "五本能", "仕事の深掘り", "転職の深掘り" }),
        ("健康", new[] { "健康・体質", "身強・身弱", "健康の深掘り", "五行バランス" }),
        ("金運", new[] { "金運の深掘り", "禄存星", "司禄星", "四分野のバランス" }),
        ("運気の流れ", new[] { "大運", "年運", "運気の流れ", "いまの10年" }),
    };
}
