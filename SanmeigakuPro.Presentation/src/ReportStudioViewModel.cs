/*
 * Backs the report designer with one chapter list per report edition, built by merging the stored
 * layout with the chapter catalog. Each list is held between a fixed cover item and a fixed
 * closing item. Move keeps those two at the ends, and ToSettings drops them before storing.
 * ResetToDefault calls the store's Reset and then reruns Load, so both lists and the text fields
 * are rebuilt from whatever the store then returns.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;
public sealed partial class ReportStudioViewModel : ObservableObject
{
    private const string CoverKey = "__cover__";
    private const string ClosingKey = "__closing__";
    private readonly IReportLayoutStore _store;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        // Both collections are created once and afterwards only cleared and refilled, so bindings
        // to them survive Load and reset.
        StandardChapters = new ObservableCollection<ReportChapterItem>();
        LifetimeChapters = new ObservableCollection<ReportChapterItem>();
        Load();
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; }
    public ObservableCollection<ReportChapterItem> LifetimeChapters { get; }

    /// <summary>編集対象の切替（0=標準版、1=一生鑑定書）。</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsStandardTarget), nameof(ActiveChapters), nameof(ActiveTargetLabel))]
    private int _selectedTargetIndex;

    public bool IsStandardTarget => SelectedTargetIndex == 0;
    /// <summary>
    /// Returns one of the two existing collections, not a copy, so Move edits that edition
    /// directly; any index other than 0 selects the lifetime edition.
    /// </summary>
    public ObservableCollection<ReportChapterItem> ActiveChapters => IsStandardTarget ? StandardChapters : LifetimeChapters;
    public string ActiveTargetLabel => IsStandardTarget ? "標準版" : "一生鑑定書";

    [ObservableProperty] private string _customChapterTitle = "鑑定士より";
    [ObservableProperty] private string _customChapterBody = "";
    [ObservableProperty] private string? _statusMessage;

    private void Load()
    {
        var settings = _store.Load();
        // A null result from the store means the catalog defaults are used; a stored object with
        // only one null list falls back for that list alone.
        var std = settings?.StandardChapters ?? ReportLayoutCatalog.CreateDefault().StandardChapters;
        var lifetime = settings?.LifetimeChapters ?? ReportLayoutCatalog.CreateDefault().LifetimeChapters;
        Populate(StandardChapters, ReportLayoutCatalog.StandardChapters, std);
        Populate(LifetimeChapters, ReportLayoutCatalog.LifetimeChapters, lifetime);
        // A blank title becomes the default title here and again in Save.
        CustomChapterTitle = string.IsNullOrWhiteSpace(settings?.CustomChapterTitle) ? "鑑定士より" : settings!.CustomChapterTitle;
        CustomChapterBody = settings?.CustomChapterBody ?? "";
    }

    private static void Populate(ObservableCollection<ReportChapterItem> target, IReadOnlyList<ReportChapterInfo> catalog, IReadOnlyList<ReportChapterSetting> saved)
    {
        target.Clear();
        target.Add(new ReportChapterItem(CoverKey, "表紙", "商品名・お客様名・作成日（常に先頭・無効化不可）", true, true));

        // 保存順に並べたあと、保存に無いカタログ項目を末尾へ追加する（章の追加に備えた互換処理）
        var orderedKeys = saved.Select(s => s.Key).ToList();
        // Example: catalog a, b, c with saved c (on), x (off), a (off) gives the order c, a, b.
        // The key x is dropped because the catalog lacks it, b is appended, and b starts enabled
        // because it has no saved flag.
        var flags = saved.ToDictionary(s => s.Key, s => s.Enabled);
        var ordered = orderedKeys.Where(k => catalog.Any(c => c.Key == k)).ToList();
        foreach (var missing in catalog.Select(c => c.Key).Except(ordered)) ordered.Add(missing);

        foreach (var key in ordered)
        {
            var info = catalog.First(c => c.Key == key);
            var enabled = flags.TryGetValue(key, out var on) ? on : key != "custom-message"; // カスタムは既定オフ
            target.Add(new ReportChapterItem(key, info.DisplayName, info.Description, enabled, false));
        }

        target.Add(new ReportChapterItem(ClosingKey, "結び", "免責文を含む結びのページ（常に末尾・無効化不可）", true, true));
    }

    [RelayCommand]
    private void MoveChapterUp(ReportChapterItem item) => Move(item, -1);

    [RelayCommand]
    private void MoveChapterDown(ReportChapterItem item) => Move(item, 1);

    private void Move(ReportChapterItem item, int delta)
    {
        // An item that is not in the active list, such as one from the other edition, leaves the
        // list unchanged.
        if (item is null || item.IsFixed) return;
        var list = ActiveChapters;
        var index = list.IndexOf(item);
        if (index < 0) return;
        var target = index + delta;
        // With cover, A, B, C, closing (Count 5), A at index 1 cannot move to 0 and C at index 3
        // cannot move to 4.
        if (target <= 0 || target >= list.Count - 1) return; // 固定項目の前後へは動かさない
        list.Move(index, target);
    }

    [RelayCommand]
    private void Save()
    {
        if (!AppEdition.IsPremium) { StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。"; return; }
        // The stored lists keep the on-screen order, which Populate replays on the next Load.
        // Title and body are trimmed, and a null body is stored as empty.
        var settings = new ReportLayoutSettings(
            ToSettings(StandardChapters),
            ToSettings(LifetimeChapters),
            string.IsNullOrWhiteSpace(CustomChapterTitle) ? "鑑定士より" : CustomChapterTitle.Trim(),
            (CustomChapterBody ?? "").Trim());
        _store.Save(settings);
        StatusMessage = "鑑定書スタジオの設定を保存しました。次回のPDF出力から反映されます。";
    }

    private static IReadOnlyList<ReportChapterSetting> ToSettings(ObservableCollection<ReportChapterItem> items)
        => items.Where(i => !i.IsFixed).Select(i => new ReportChapterSetting(i.Key, i.IsEnabled)).ToList();

    [RelayCommand]
    private void ResetToDefault()
    {
        // The reset is gated like Save, and the reload discards unsaved edits.
        if (!AppEdition.IsPremium) { StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。"; return; }
        _store.Reset();
        Load();
        StatusMessage = "既定の章構成に戻しました。";
    }
}

/// <summary>
/// Record equality compares all five values; Id is the key SampleChartLibrary.Find matches on.
/// </summary>
public sealed record SampleChart(string Id, string Title, string LearningPoint, DateOnly BirthDate, FortuneKit.Domain.Gender Gender);
