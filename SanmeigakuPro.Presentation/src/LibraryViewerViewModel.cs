/*
 * Builds a browsable list of paid library entries that can be filtered by category, by keyword
 * and, once a chart is given, by entries tied to that chart. The constructor loads every entry,
 * counts them by category and shows the full list. SetChart recomputes the related set whenever
 * the chart changes. Changing the category, the search text or the related-only flag calls
 * RefreshEntries, which rebuilds Entries from _allEntries. It then keeps the current selection if
 * that entry is still in the list, or else moves to the first result.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Presentation.ViewModels;

public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>資料庫カテゴリの内部キー（「すべて」を表すセンチネル）。</summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>
    /// Never changes after construction and is empty outside the Premium edition. Every filter
    /// starts from it, so an empty library gives zero counts and no selection.
    /// </summary>
    private readonly IReadOnlyList<PremiumLibraryEntry> _allEntries;
    /// <summary>
    /// Null when there is no chart or the edition is not Premium. In that case the related-only
    /// filter is skipped, not applied as an empty set.
    /// </summary>
    private HashSet<PremiumLibraryEntry>? _relatedEntries;

    public int TotalCount { get; }
    public int TotalCharCount { get; }
    public string HeaderStats { get; }
    public IReadOnlyList<LibraryCategoryItem> Categories { get; }
    public ObservableCollection<PremiumLibraryEntry> Entries { get; }

    [ObservableProperty] private LibraryCategoryItem _selectedCategory = null!;
    [ObservableProperty] private PremiumLibraryEntry? _selectedEntry;
    [ObservableProperty] private bool _hasChart;
    [ObservableProperty] private bool _relatedOnly;
    [ObservableProperty] private int _relatedCount;
    [ObservableProperty] private int _hitCount;
    [ObservableProperty] private string _searchText = "";

    public LibraryViewerViewModel()
    {
        // 「資料庫」ページは有償（Premium）編集のみの機能：体験版では中身を持たない。
        _allEntries = AppEdition.IsPremium ? PremiumReadingLibrary.AllEntries().ToList() : new List<PremiumLibraryEntry>();
        TotalCount = _allEntries.Count;
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        // N0 adds group separators in the current culture, so 12345 characters shows as 12,345.
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        var cats = new List<LibraryCategoryItem>
        {
            new(AllCategoryKey, "すべて", TotalCount),
        };
        // Categories missing from CategoryOrder get int.MaxValue and sort after the known ones.
        // OrderBy is stable, so those keep the order in which their groups first appear.
        cats.AddRange(_allEntries.GroupBy(e => e.Category, StringComparer.Ordinal)
            .Select(g => new LibraryCategoryItem(g.Key, DisplayName(g.Key), g.Count()))
            .OrderBy(c => CategoryIndex(c.Name)));
        Categories = cats;
        Entries = new ObservableCollection<PremiumLibraryEntry>();

        // Assigns the backing field rather than the property, so OnSelectedCategoryChanged does
        // not fire. Entries is already created above, and the first refresh is made explicitly on
        // the next line.
        _selectedCategory = Categories[0];
        RefreshEntries();
    }

    public void SetChart(ChartResult? chart)
    {
        HasChart = chart is not null;
        // A chart in the trial edition still sets HasChart, but gives a null set and a
        // RelatedCount of 0.
        _relatedEntries = chart is not null && AppEdition.IsPremium ? BuildRelatedEntries(chart) : null;
        RelatedCount = _relatedEntries?.Count ?? 0;
        if (!HasChart)
        {
            RelatedOnly = false;
        }

        RefreshEntries();
    }

    partial void OnSelectedCategoryChanged(LibraryCategoryItem value) => RefreshEntries();

    partial void OnSearchTextChanged(string value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    private void RefreshEntries()
    {
        IEnumerable<PremiumLibraryEntry> q = _allEntries;
        // The null check lets a binding clear the selected category; a null category shows all
        // categories, the same as the sentinel key.
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
        {
            q = q.Where(e => e.Category == SelectedCategory.Name);
        }

        // If RelatedOnly is true but no set exists, the full list shows instead of an empty one.
        if (RelatedOnly && _relatedEntries is not null)
        {
            q = q.Where(e => _relatedEntries.Contains(e));
        }

        // A search text of only whitespace trims to an empty keyword, so no text filter is
        // applied.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            q = q.Where(e =>
                e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // The query is run once so that Entries and HitCount come from the same list.
        var list = q.ToList();
        Entries.Clear();
        foreach (var e in list)
        {
            Entries.Add(e);
        }

        HitCount = list.Count;
        // Keeps the selected entry if it survives the filter. Otherwise the first result is
        // selected, or null when nothing matches.
        if (SelectedEntry is null || !list.Contains(SelectedEntry))
        {
            SelectedEntry = list.FirstOrDefault();
        }
    }

    /// <summary>
    /// Every key maps to itself. DisplayName also falls back to the key itself, so an unlisted
    /// category shows under its raw name.
    /// </summary>
    private static readonly Dictionary<string, string> CategoryDisplayNames = new(StringComparer.Ordinal)
    {
        ["十大主星×人体星図"] = "十大主星×人体星図",
        ["十大主星×分野別"] = "十大主星×分野別",
        ["十二大従星×人生三期"] = "十二大従星×人生三期",
        ["十二大従星×10年テーマ"] = "十二大従星×10年テーマ",
        ["十大主星×大運10年テーマ"] = "十大主星×大運10年テーマ",
        ["位相法の深読み"] = "位相法の深読み",
        ["天中殺×分野別"] = "天中殺×分野別",
        ["特殊命式の深読み"] = "特殊命式の深読み",
        ["宿命プロファイル×身強身弱"] = "宿命プロファイル×身強身弱",
        ["宿命プロファイル×宿命スケール"] = "宿命プロファイル×宿命スケール",
        ["宿命プロファイル×人生曲線"] = "宿命プロファイル×人生曲線",
        ["五行バランス×最強"] = "五行バランス×最強",
        ["五行バランス×最弱"] = "五行バランス×最弱",
        ["守護神×十干"] = "守護神×十干",
        ["年運×十大主星"] = "年運×十大主星",
        ["年運×十二大従星"] = "年運×十二大従星",
        ["中心星×中心星の相性"] = "中心星×中心星の相性",
    };

    private static readonly string[] CategoryOrder =
    {
        "十大主星×人体星図",
        "十大主星×分野別",
        "十二大従星×人生三期",
        "十二大従星×10年テーマ",
        "十大主星×大運10年テーマ",
        "位相法の深読み",
        "天中殺×分野別",
        "特殊命式の深読み",
        "宿命プロファイル×身強身弱",
        "宿命プロファイル×宿命スケール",
        "宿命プロファイル×人生曲線",
        "五行バランス×最強",
        "五行バランス×最弱",
        "守護神×十干",
        "年運×十大主星",
        "年運×十二大従星",
        "中心星×中心星の相性",
    };

    private static string DisplayName(string category)
        => CategoryDisplayNames.TryGetValue(category, out var name) ? name : category;

    private static int CategoryIndex(string category)
    {
        // Array.IndexOf compares with default string equality and returns -1 for an unknown
        // category.
        var i = Array.IndexOf(CategoryOrder, category);
        return i >= 0 ? i : int.MaxValue;
    }

    private static HashSet<PremiumLibraryEntry> BuildRelatedEntries(ChartResult chart)
    {
        var set = new HashSet<PremiumLibraryEntry>();
        // Lookups may return null for combinations that have no entry; those are skipped. The
        // HashSet removes entries that several lookups return more than once.
        static void Add(PremiumLibraryEntry? e, HashSet<PremiumLibraryEntry> dest)
        {
            if (e is not null)
            {
                dest.Add(e);
            }
        }

        // Stars are made distinct so that the per-domain and decade lookups run once per star.
        // Position lookups below still use every star and position pair.
        var jintaiStars = chart.JintaiStars.Select(j => j.Star).Distinct(StringComparer.Ordinal).ToList();

        foreach (var ji in chart.JintaiStars)
        {
            Add(PremiumReadingLibrary.FindShuseiPosition(ji.Star, ji.Position), set);
        }

        foreach (var star in jintaiStars)
        {
            foreach (var domain in ShuseiDomainLibrary.Domains)
            {
                Add(PremiumReadingLibrary.FindShuseiDomain(star, domain), set);
            }

            Add(PremiumReadingLibrary.FindShuseiDecadeTheme(star), set);
        }

        foreach (var ju in chart.JuseiEntries)
        {
            Add(PremiumReadingLibrary.FindJuseiPhase(ju.Star, ju.Period), set);
            Add(PremiumReadingLibrary.FindJuseiDecadeTheme(ju.Star), set);
        }

        foreach (var domain in TenchusatsuDomainLibrary.Domains)
        {
            Add(PremiumReadingLibrary.FindTenchusatsuDomain(chart.Tenchusatsu.GroupBranches, domain), set);
        }

        foreach (var hit in chart.AbnormalKanshi)
        {
            Add(PremiumReadingLibrary.FindAbnormalKanshiDeep(hit.Kanji), set);
        }

        foreach (var entry in chart.ShukumeiChusatsu.Entries)
        {
            Add(PremiumReadingLibrary.FindSpecialChusatsuDeep(entry.Label), set);
        }

        // These flag-based labels are added alongside the labels from Entries above; any
        // duplicates collapse in the set.
        if (chart.ShukumeiChusatsu.IsNijuChusatsu)
        {
            Add(PremiumReadingLibrary.FindSpecialChusatsuDeep("二中殺"), set);
        }

        if (chart.ShukumeiChusatsu.HasNichizaChusatsu)
        {
            Add(PremiumReadingLibrary.FindSpecialChusatsuDeep("日座天中殺"), set);
        }

        if (chart.ShukumeiChusatsu.HasSeijitsuChusatsu)
        {
            Add(PremiumReadingLibrary.FindSpecialChusatsuDeep("生日中殺"), set);
        }

        if (chart.ShukumeiChusatsu.HasNikkyoChusatsu)
        {
            Add(PremiumReadingLibrary.FindSpecialChusatsuDeep("日居中殺"), set);
        }

        foreach (var technique in IsouComboLibrary.ResolveNatalTechniques(chart.IsouHits, chart.NayinRichin))
        {
            Add(PremiumReadingLibrary.FindIsouCombo(technique, "命式内"), set);
        }

        Add(PremiumReadingLibrary.FindShenStrengthDeep(chart.ShenStrength.Verdict), set);
        Add(PremiumReadingLibrary.FindDestinyScaleDeep(chart.DestinyScale.TenshoCount), set);
        Add(PremiumReadingLibrary.FindLifeCurveDeep(chart.DestinyScale.CurveType), set);

        if (chart.ElementScores.Count > 0)
        {
            // OrderByDescending is stable, so tied scores keep the dictionary's order. With a
            // single element, the strongest and the weakest are the same key. For {X:5, Y:2, Z:2},
            // the strongest is X and the weakest is Z.
            var ordered = chart.ElementScores.OrderByDescending(kv => kv.Value).ToList();
            Add(PremiumReadingLibrary.FindElementStrongDeep(ordered[0].Key), set);
            Add(PremiumReadingLibrary.FindElementWeakDeep(ordered[^1].Key), set);
        }

        if (chart.Shugojin is not null && chart.Shugojin.PrimaryStems.Length > 0)
        {
            // The range ..1 keeps only the first item of PrimaryStems. The Length check above
            // guarantees that such an item exists.
            Add(PremiumReadingLibrary.FindShugojinStem(chart.Shugojin.PrimaryStems[..1]), set);
        }

        return set;
    }
}

/// <summary>
/// 深読みカードの1セクション（見出し＋本文）。
/// </summary>
public sealed record CockpitReadingSection(string Heading, string Body);
