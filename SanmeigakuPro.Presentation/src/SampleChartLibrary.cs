/*
 * Holds a fixed catalog of sample charts for study, exposed as read-only, plus a lookup by id. All
 * is built once when the type is first used, so every caller shares the same instances. Find scans
 * All in list order and returns the first entry whose Id matches, or null when none does.
 */
using FortuneKit.Domain;

namespace SanmeigakuPro.Presentation.ViewModels;

public static class SampleChartLibrary
{
    /// <summary>
    /// The comparison is ordinal and case-sensitive, so an id must match exactly as written below;
    /// any id not in the list yields null.
    /// </summary>
    public static SampleChart? Find(string id) => All.FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// Ids must stay distinct because Find returns only the first match. Callers receive the
    /// entries in the order listed, and each entry carries its title, learning note, birth date and
    /// gender.
    /// </summary>
    public static IReadOnlyList<SampleChart> All { get; } =
    [
        new SampleChart("tenchusatsu-neushi", "子丑天中殺の例", "天中殺（空亡）が「子丑」グループになる命式です。日柱の旬から、子と丑の2支が欠けていることを確認しましょう。", new DateOnly(1955, 2, 22), Gender.Male),
        new SampleChart("tenchusatsu-inbou", "寅卯天中殺の例", "天中殺が「寅卯」グループになる命式です。母・兄弟・友人など横のつながりが課題になりやすく、配偶者・家庭の縁に恵まれやすいとされるグループです。", new DateOnly(1955, 4, 13), Gender.Female),
        new SampleChart("tenchusatsu-shinshi", "辰巳天中殺の例", "天中殺が「辰巳」グループになる命式です。精神面・心の分かち合いが課題になりやすく、現実面の実行力に恵まれやすいとされるグループです。", new DateOnly(1955, 2, 4), Gender.Male),
        new SampleChart("tenchusatsu-gomi", "午未天中殺の例", "天中殺が「午未」グループになる命式です。子供・部下など目下との縁が課題になりやすく、目上の引き立てに恵まれやすいとされるグループです。", new DateOnly(1956, 3, 18), Gender.Female),
        new SampleChart("tenchusatsu-shinyu", "申酉天中殺の例", "天中殺が「申酉」グループになる命式です。配偶者・家庭の縁が課題になりやすく、母・兄弟・友人など横のつながりに恵まれやすいとされるグループです。", new DateOnly(1955, 3, 14), Gender.Male),
        new SampleChart("tenchusatsu-jutsugai", "戌亥天中殺の例", "天中殺が「戌亥」グループになる命式です。現実面の実行力が課題になりやすく、精神性・心の世界に恵まれやすいとされるグループです。", new DateOnly(1955, 3, 4), Gender.Female),
        new SampleChart("abnormal-kanshi", "異常干支ありの例", "年柱が「甲午」となり、異常干支（本ソフトは朱学院系の7干支で確定）に該当する命式です。人と違うスケール・感性を宿すとされます。", new DateOnly(1955, 1, 5), Gender.Male),
        new SampleChart("shukumei-niju", "宿命中殺（二中殺）の例", "年柱・月柱の両方が天中殺の支にあたる「二中殺」の命式です。特に強い宿命的パターンとされます。", new DateOnly(1955, 7, 24), Gender.Female),
        new SampleChart("shukumei-year", "宿命中殺（生年中殺・単独）の例", "年柱だけが天中殺の支にあたる「生年中殺」の命式です。親・目上・家系との縁が宿命的なテーマになります。", new DateOnly(1955, 3, 24), Gender.Male),
        new SampleChart("shukumei-month", "宿命中殺（生月中殺・単独）の例", "月柱だけが天中殺の支にあたる「生月中殺」の命式です。社会・仕事・中年期が宿命的なテーマになります。", new DateOnly(1955, 2, 12), Gender.Female),
        new SampleChart("shen-strong", "身強の例", "三つの従星に身強の星（天将星・天禄星・天南星）を持つ「身強」の命式です。", new DateOnly(1955, 2, 23), Gender.Male),
        new SampleChart("shen-weak", "身弱の例", "身強の星を持たず、身弱の星（天胡星・天報星・天極星・天馳星）を二つ以上持つ「身弱」の命式です。", new DateOnly(1955, 2, 10), Gender.Female),
        new SampleChart("kokusen-many", "剋線が多い例", "人体星図の5位置に配置された十大主星のあいだで、剋線（相剋の関係）が多く成立する命式です。", new DateOnly(1955, 2, 27), Gender.Male),
        new SampleChart("kokusen-few", "剋線が少ない例", "人体星図の5位置のあいだに剋線が1本も成立しない命式です。多いパターンと見比べてみましょう。", new DateOnly(1952, 3, 10), Gender.Female),
        new SampleChart("touji-boundary", "冬至境界の例", "冬至（12月22日ごろ）の直後に生まれた命式です。標準（立春基準）では年柱は変わりませんが、冬至説で計算すると年柱が翌年扱いに変わります。年切替の流派差を体感できます。", new DateOnly(1956, 12, 23), Gender.Male),
    ];
}
