/*
 * Defines which chapters the standard and lifetime reports show, and in what order, and keeps that
 * choice in a JSON file. ReportLayoutCatalog.CreateDefault turns each catalog list into settings
 * in the same order. It enables every chapter except the free-text practitioner chapter, titles
 * that chapter 鑑定士より and leaves its body empty. JsonReportLayoutStore writes the whole record on
 * Save, reads it back on Load, and deletes the file on Reset; a missing or unreadable file makes
 * Load return null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SanmeigakuPro.Application.Operations;

/// <summary>記載ページ/節の採否1件。</summary>
public sealed record ReportChapterSetting(string Key, bool Enabled);

/// <summary>
/// Each list is in display order. As built by CreateDefault, the lifetime list has luck-overview
/// and luck-periods where the standard list has taiun, nenun and day-calendar. The two strings fill
/// the custom-message chapter.
/// </summary>
public sealed record ReportLayoutSettings(
    IReadOnlyList<ReportChapterSetting> StandardChapters,
    IReadOnlyList<ReportChapterSetting> LifetimeChapters,
    string CustomChapterTitle,
    string CustomChapterBody)
{
    /// <summary>記載内容が自由入力の鑑定士より章。</summary>
    public const string CustomChapterKey = "custom-message";
}

/// <summary>報告書構成設定のJSON保存実装。</summary>
public sealed class JsonReportLayoutStore : IReportLayoutStore
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively, and
    /// WriteIndented keeps the saved file multi-line. One static instance serves every store.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    /// <summary>
    /// Full path of the settings file, fixed at construction; Load, Save and Reset all act on it.
    /// </summary>
    private readonly string _path;

    public JsonReportLayoutStore(string path) => _path = path;

    public ReportLayoutSettings? Load()
    {
        try
        {
            // A missing file gives null, so a caller can tell settings that were never saved from
            // saved ones.
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<ReportLayoutSettings>(File.ReadAllText(_path), Options)
                : null;
        }
        catch
        {
            // Any read or parse failure, such as malformed JSON or a locked file, is reported the
            // same way as a missing file.
            return null;
        }
    }

    public void Save(ReportLayoutSettings settings)
    {
        // Creates the parent folder first so that the first save works in a new location; it does
        // nothing if the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Replaces the whole file. Exceptions from writing reach the caller, unlike in Load and
        // Reset.
        File.WriteAllText(_path, JsonSerializer.Serialize(settings, Options));
    }

    public void Reset()
    {
        try
        {
            // Deletion errors are swallowed, so Reset never throws; after a successful delete,
            // Load returns null.
            if (File.Exists(_path)) File.Delete(_path);
        }
        catch
        {
        }
    }
}

/// <summary>印刷や導入確認の選択肢に名称を使えるようにするための章情報。</summary>
public sealed record ReportChapterInfo(string Key, string DisplayName, string Description);

/// <summary>既定で表示する章の一覧。</summary>
public static class ReportLayoutCatalog
{
    /// <summary>記載内容が自由入力の鑑定士より章。</summary>
    public const string CustomChapterKey = "custom-message";

    /// <summary>既定の構成設定。「鑑定士より」以外の章を有効にする。</summary>
    public static ReportLayoutSettings CreateDefault() => new(
        StandardChapters.Select(c => new ReportChapterSetting(c.Key, c.Key != CustomChapterKey)).ToList(),
        LifetimeChapters.Select(c => new ReportChapterSetting(c.Key, c.Key != CustomChapterKey)).ToList(),
        "鑑定士より",
        "");

    /// <summary>標準報告書の既定並び順。「鑑定士より」は末尾に置く。</summary>
    public static IReadOnlyList<ReportChapterInfo> StandardChapters { get; } =
    [
        new("destiny-summary", "宿命サマリー", "命式の核をひと目で把握する導入ページ"),
        new("basic-info", "基本情報と計算条件", "鑑定に使用した情報と、計算の前提"),
        new("in-sen", "陰占（年月日の干支）", "干支・蔵干・天中殺"),
        new("you-sen", "陽占（人体星図）", "十大主星・十二大従星・エネルギー"),
        new("chart", "図解（人体星図・五行・大運曲線）", "命式を図であらためて確認する"),
        new("isohou", "位相法と判定", "干合・支合・三合・冲刑害破と、守護神・五行・立運"),
        new("cosmic-wheel", "宇宙盤", "十二支盤（命式の年月日支と成立している位相法を弦で示す図）と、六十干支盤（六十干支の円環上に年月日柱・現在の大運/年運の位置を示す図）"),
        new("advanced", "高度技法と開運ナビ", "異常干支・宿命中殺・五本能と、開運の指針"),
        new("shugojin-season", "守護神の季節論", "生まれ月の季節と日干から、なぜその調候守護神になるのかを解説"),
        new("kanmei", "看命法・宿命分析", "六親・適職・健康・運気の流れ、身強身弱とスケール"),
        new("region-reading", "人体星図の領域リーディング", "北・南・東・西・中央、5つの生活領域にどの本能が出るか"),
        new("narrative", "鑑定本文", "人体星図が物語る性質・才能・運気の読み解き"),
        new("taiun", "大運", "10年ごとの運勢の流れ"),
        new("nenun", "年運", "年ごとの運勢の流れ"),
        new("tenchusatsu-overview", "天中殺と運気の見取り図", "今後の天中殺と年運エネルギーを図で見渡す"),
        new("tenchusatsu-deep", "天中殺の完全ガイド", "ご本人の天中殺グループの詳解・大運天中殺・年運天中殺・過ごし方"),
        new("day-calendar", "日運カレンダー", "各日の干支と吉凶の目安"),
        new("glossary", "付録・星の早見表", "十大主星・十二大従星の名称と意味"),
        new(CustomChapterKey, "鑑定士より", "鑑定士からのお客様への一言（自由記入・未入力時は非掲載）"),
    ];

    /// <summary>生涯運命報告書の既定並び順。標準と異なり大運総覧と大運各期の章を含む。</summary>
    public static IReadOnlyList<ReportChapterInfo> LifetimeChapters { get; } =
    [
        new("destiny-summary", "宿命サマリー", "命式の核をひと目で把握する導入ページ"),
        new("basic-info", "基本情報と計算条件", "鑑定に使用した情報と、計算の前提"),
        new("in-sen", "陰占（年月日の干支）", "干支・蔵干・天中殺"),
        new("you-sen", "陽占（人体星図）", "十大主星・十二大従星・エネルギー"),
        new("chart", "図解（人体星図・五行・大運曲線）", "命式を図であらためて確認する"),
        new("isohou", "位相法と判定", "干合・支合・三合・冲刑害破と、守護神・五行・立運"),
        new("cosmic-wheel", "宇宙盤", "十二支盤（命式の年月日支と成立している位相法を弦で示す図）と、六十干支盤（六十干支の円環上に年月日柱・現在の大運/年運の位置を示す図）"),
        new("advanced", "高度技法と開運ナビ", "異常干支・宿命中殺・五本能と、開運の指針"),
        new("shugojin-season", "守護神の季節論", "生まれ月の季節と日干から、なぜその調候守護神になるのかを解説"),
        new("kanmei", "看命法・宿命分析", "六親・適職・健康・運気の流れ、身強身弱とスケール"),
        new("region-reading", "人体星図の領域リーディング", "北・南・東・西・中央、5つの生活領域にどの本能が出るか"),
        new("narrative", "鑑定本文", "人体星図が物語る性質・才能・運気の読み解き"),
        new("luck-overview", "大運総覧", "0〜100歳・大運10期の一覧とエネルギー曲線"),
        new("luck-periods", "大運各期（全10期）", "第1期〜第10期、各10年の詳しい読み解きと年運一覧"),
        new("tenchusatsu-overview", "天中殺と運気の見取り図", "今後の天中殺と年運エネルギーを図で見渡す"),
        new("tenchusatsu-deep", "天中殺の完全ガイド", "ご本人の天中殺グループの詳解・大運天中殺・年運天中殺・過ごし方"),
        new("glossary", "付録・星の早見表", "十大主星・十二大従星の名称と意味"),
        new(CustomChapterKey, "鑑定士より", "鑑定士からのお客様への一言（自由記入・未入力時は非掲載）"),
    ];
}
