/*
 * Serves the 位相法 passages: one per technique and scope ("命式内" for relations inside the natal
 * chart, "後天運" for relations the luck, year or month pillars make with it). The technique
 * meanings restate the notes IsouAnalyzer and NayinRichinAnalyzer attach to their hits.
 * ResolveTechnique turns one hit (kind and note) into a technique name: the kind itself for every
 * kind listed here, and for 刑 the kind of punishment named in the note. Unknown keys give null.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Text.Library;

/// <summary>位相法（合・冲・刑・害・破・律音・納音）の深読み。</summary>
public static class IsouComboLibrary
{
    private static readonly string[] Scopes = ["命式内", "後天運"];

    /// <summary>刑は注記に現れる刑の名前で細分する（IsouAnalyzer の注記どおり）。</summary>
    private static readonly string[] PunishmentKinds = ["生貴刑", "庫気刑", "旺気刑", "自刑"];

    private static readonly Dictionary<string, string> Meanings = new(StringComparer.Ordinal)
    {
        ["天剋地冲"] = "干が相剋し支が冲する、最も強い変動・刷新の関係です",
        ["三合会局"] = "三つの支がそろって一つの五行の局をつくる関係で、大きな結集と転機を示します",
        ["支冲"] = "支どうしが向かい合う対冲の関係で、変動・移動・別れ・刷新を示します",
        ["干合"] = "干どうしが結び合って五行が化す関係で、縁の結びつきと、相手に合わせて変わる柔らかさを示します",
        ["支合"] = "支どうしが結び合う関係で、結びつき・安定を示し、縁が深まりやすくなります",
        ["正気半会"] = "三合のうち中心の支を含む二支が結ぶ関係で、結びつきの強い半会です",
        ["雑気半会"] = "三合のうち中心の支を含まない二支が結ぶ関係で、正気半会よりやや弱い結びつきです",
        ["方三位"] = "同じ方位の三支がそろう関係で、一つの方向へ気がまとまる集中力を示します",
        ["生貴刑"] = "寅巳申の三刑で、目下との争い・出世や名誉をめぐる摩擦を示します",
        ["庫気刑"] = "丑戌未の三刑で、目上との争い・権力や財産をめぐる摩擦を示します",
        ["旺気刑"] = "子卯の刑で、他人との争い・礼儀を欠いた衝突を示します",
        ["自刑"] = "同じ支が重なる刑で、身内・自分自身との葛藤、自らを追い込みやすい関係を示します",
        ["害"] = "支合を妨げる関係で、小さな食い違いや足を引かれやすさを示します",
        ["破"] = "形を崩す関係で、計画の崩れ・やり直しを示します",
        ["律音"] = "同一干支が重なる関係で、同質の気が重なり一徹さが強まります",
        ["納音"] = "同じ干で支が対冲する関係で、家系・移動に関する宿命的な変動を示します",
    };

    private static readonly Dictionary<string, PremiumLibraryEntry> Table = Meanings
        .SelectMany(m => Scopes.Select(scope => new PremiumLibraryEntry(
            "位相法の深読み", m.Key + "|" + scope, $"{m.Key}（{scope}）",
            $"{m.Key}は、{m.Value}。" + (scope == "命式内"
                ? "命式の中にこの関係を持つ方は、それが生まれ持った気質や家族・仕事の場面の癖として、日常に繰り返し表れます。良し悪しではなく、力のかかり方の目安としてご覧ください。"
                : "大運・年運・月運の干支が命式とこの関係をつくる時期は、それが出来事や心境の変化として表れやすくなります。時期を先に知っておくと、備えや決断の目安になります。"))))
        .ToDictionary(e => e.Key, StringComparer.Ordinal);

    public static IReadOnlyCollection<PremiumLibraryEntry> Entries => Table.Values;

    public static PremiumLibraryEntry? Find(string technique, string scope) =>
        Table.TryGetValue(technique + "|" + scope, out var entry) ? entry : null;

    /// <summary>位相法・律音納音の1件（種類と注記）を技法名にする。該当が無ければ null。</summary>
    public static string? ResolveTechnique(string kind, string note) => kind == "刑"
        ? PunishmentKinds.FirstOrDefault(k => note.Contains(k, StringComparison.Ordinal))
        : Meanings.ContainsKey(kind) ? kind : null;

    /// <summary>両方のリストを順に技法名へ解決し、null を除いて重複を省く（最初の出現順）。</summary>
    public static IEnumerable<string> ResolveNatalTechniques(IReadOnlyList<IsouHit> isouHits, IReadOnlyList<NayinRichinHit> nayinHits) =>
        isouHits.Select(h => ResolveTechnique(h.Kind, h.Note))
            .Concat(nayinHits.Select(h => ResolveTechnique(h.Kind, h.Note)))
            .Where(t => t is not null)
            .Select(t => t!)
            .Distinct(StringComparer.Ordinal);
}
