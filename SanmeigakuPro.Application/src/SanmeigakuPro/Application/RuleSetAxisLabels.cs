/*
 * Japanese labels for the ten calculation axes of a CalculationProfile, as the user rule-set
 * editor shows them. Each axis token carries its enum type, so LabelOf and Parse map one axis's
 * values and labels both ways; Labels gives the choices in enum order. A label that names no value
 * parses to the axis's first value (the 高尾系標準 choice).
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application;

/// <summary>計算条件の1軸（値と表示ラベルの対応）。</summary>
public sealed class RuleSetAxis<TEnum> where TEnum : struct, Enum
{
    private readonly (TEnum Value, string Label)[] _options;

    internal RuleSetAxis(params (TEnum Value, string Label)[] options) => _options = options;

    public IReadOnlyList<string> Labels => _options.Select(o => o.Label).ToList();

    internal string LabelOf(TEnum value) =>
        _options.FirstOrDefault(o => EqualityComparer<TEnum>.Default.Equals(o.Value, value)).Label ?? value.ToString();

    internal TEnum Parse(string label) => _options.FirstOrDefault(o => o.Label == label).Value;
}

/// <summary>ユーザー定義流派の各設定軸の表示ラベル。</summary>
public static class RuleSetAxisLabels
{
    public static readonly RuleSetAxis<YearBoundaryMode> YearBoundary = new(
        (YearBoundaryMode.Risshun, "立春切替"), (YearBoundaryMode.CalendarYear, "元日切替（暦年）"), (YearBoundaryMode.Touji, "冬至切替（冬至説）"));

    public static readonly RuleSetAxis<MonthBoundaryMode> MonthBoundary = new(
        (MonthBoundaryMode.SetsuDayNew, "節入り日から新しい月"), (MonthBoundaryMode.SetsuNoonStrict, "節入り時刻で判定（正午仮定）"));

    public static readonly RuleSetAxis<HiddenStemMode> HiddenStem = new(
        (HiddenStemMode.Nijuhachigen, "二十八元日数法"), (HiddenStemMode.HonkiOnly, "本気のみ"), (HiddenStemMode.NijuhachigenSeiou, "二十八元（四正は本元のみ）"));

    public static readonly RuleSetAxis<JintaiLayoutMode> JintaiLayout = new(
        (JintaiLayoutMode.TakaoStandard, "高尾系人体星図"), (JintaiLayoutMode.AltReference, "左右（東西）別法"));

    public static readonly RuleSetAxis<LuckDirectionMode> LuckDirection = new(
        (LuckDirectionMode.YangMaleForward, "陽男陰女順行"), (LuckDirectionMode.YinMaleForward, "陰男陽女順行"));

    public static readonly RuleSetAxis<LuckStartMode> LuckStart = new(
        (LuckStartMode.DaysDiv3Round, "日数÷3 四捨五入"), (LuckStartMode.DaysDiv3Ceil, "日数÷3 切り上げ"), (LuckStartMode.DaysDiv3Floor, "日数÷3 切り捨て（満年齢）"));

    public static readonly RuleSetAxis<ShugojinMode> Shugojin = new(
        (ShugojinMode.ChokoReference, "調候守護神を表示"), (ShugojinMode.None, "守護神を表示しない"));

    public static readonly RuleSetAxis<IsouScopeMode> IsouScope = new(
        (IsouScopeMode.NatalOnly, "命式内のみ"), (IsouScopeMode.WithLuck, "大運・年運との位相も注記"));

    public static readonly RuleSetAxis<EnergyDisplayMode> EnergyDisplay = new(
        (EnergyDisplayMode.Show, "点数を表示"), (EnergyDisplayMode.Hide, "点数を表示しない"));

    public static readonly RuleSetAxis<VoidLabelMode> VoidDisplay = new(
        (VoidLabelMode.Tenchusatsu, "天中殺"), (VoidLabelMode.Kubo, "空亡"));

    public static string LabelOf<TEnum>(RuleSetAxis<TEnum> axis, TEnum value) where TEnum : struct, Enum => axis.LabelOf(value);

    public static TEnum Parse<TEnum>(RuleSetAxis<TEnum> axis, string label) where TEnum : struct, Enum => axis.Parse(label);
}
