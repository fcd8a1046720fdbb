/*
 * Builds a fixed, ordered table of eleven calculation schools and serves it either as a whole list
 * or by exact id. Each entry is a descriptor that wraps a CalculationProfile. The table is filled
 * once, in the constructor. If a user store is given and its Load returns a profile, that profile
 * replaces the defaults of the USER_DEFINED entry before any lookup can happen. This class never
 * changes the list after construction, so GetAll and GetRequired always see the same entries. A
 * later Save through the store appears only in a catalog built after it.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Rulesets;

/// <summary>
/// Each entry's RuleSetId and DisplayName appear twice: once on the descriptor and once inside its
/// profile. The two copies are not checked against each other here, so editing an entry means
/// changing both. Only USER_DEFINED has Editable set to true.
/// </summary>
public sealed class DefaultRuleSetCatalog : IRuleSetCatalog
{
    /// <summary>
    /// Readonly fixes only the reference. The list is written in the constructor, once when built
    /// and at most once more for the user profile, and is only read afterwards. Entry order is the
    /// order GetAll hands to callers.
    /// </summary>
    private readonly List<RuleSetDescriptor> _ruleSets;

    /// <summary>
    /// The store is optional. With null, or with a store whose Load returns null, every entry keeps
    /// the profile written below. Load is called once, here, and never again for this instance.
    /// </summary>
    public DefaultRuleSetCatalog(IUserRuleSetStore? userStore = null)
    {
        // Every profile equals TAKAO_STANDARD except in the fields named here. SOKE_KEI uses
        // DaysDiv3Floor luck start. NAKAMORI_KEI uses the AltReference layout with
        // DaysDiv3Ceil. SHU_GAKUIN uses AltReference. NIJUHACHIGEN_SEIOU uses
        // NijuhachigenSeiou hidden stems, and HONKI_SIMPLE uses HonkiOnly. TOUJI_SETSU uses
        // Touji year boundaries. STRICT_RESEARCH uses SetsuNoonStrict months
        // with DaysDiv3Floor. ISOU_EXTENDED widens the isou scope. LIGHT_KANTEI uses HonkiOnly
        // and hides shugojin and energy. USER_DEFINED starts identical to the standard, and
        // LuckDirection and VoidDisplay are the same everywhere.
        _ruleSets =
        [
            new RuleSetDescriptor(
                "TAKAO_STANDARD",
                "高尾系標準",
                "標準",
                false,
                "高尾系標準プロファイル（本ソフトの既定）。立春切替・二十八元日数法・高尾系人体星図・陽男陰女順行・調候守護神。",
                new CalculationProfile(
                    RuleSetId: "TAKAO_STANDARD",
                    DisplayName: "高尾系標準",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "SOKE_KEI",
                "宗家系",
                "参考",
                false,
                "高尾宗家の正統系として、二十八元日数法・高尾系人体星図・守護神を採り、立運の端数は切り捨て（満年齢方式）で扱うプロファイル。標準との違いは立運の数え方に表れます。",
                new CalculationProfile(
                    RuleSetId: "SOKE_KEI",
                    DisplayName: "宗家系",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Floor,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "NAKAMORI_KEI",
                "中森系参考",
                "参考",
                false,
                "中森系の別法プロファイル。人体星図の左右（東西）の取り方が標準と異なります。",
                new CalculationProfile(
                    RuleSetId: "NAKAMORI_KEI",
                    DisplayName: "中森系参考",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.AltReference,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Ceil,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "SHU_GAKUIN",
                "朱学院系",
                "参考",
                false,
                "朱学院系プロファイル。人体星図の左右（東西）に別法を採り、立運は端数四捨五入・二十八元日数法・守護神ありとします。",
                new CalculationProfile(
                    RuleSetId: "SHU_GAKUIN",
                    DisplayName: "朱学院系",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.AltReference,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "NIJUHACHIGEN_SEIOU",
                "二十八元・四正専旺",
                "参考",
                false,
                "算命学の二十八元で、四正（子・卯・午・酉）を本元のみ（子=癸／卯=乙／午=丁／酉=辛）で取る流儀。高尾系標準との違いは午だけで、午に初元の己を入れず丁のみとします。四生・四庫（寅巳申亥・辰戌丑未）は日数法のまま。他の条件は高尾系標準と同じ。",
                new CalculationProfile(
                    RuleSetId: "NIJUHACHIGEN_SEIOU",
                    DisplayName: "二十八元・四正専旺",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.NijuhachigenSeiou,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "HONKI_SIMPLE",
                "本気のみ簡明",
                "簡明",
                false,
                "蔵干を本気のみで取る簡明法。節入りからの日数に左右されないため、初学者向けの説明に向く。",
                new CalculationProfile(
                    RuleSetId: "HONKI_SIMPLE",
                    DisplayName: "本気のみ簡明",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.HonkiOnly,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "TOUJI_SETSU",
                "冬至説",
                "参考",
                false,
                "冬至（12月22日ごろ）で年を切り替える冬至説プロファイル。冬至〜立春生まれの年柱（および大運の順逆・人体星図）が高尾系標準と変わります。月柱は立春基準の連続循環を維持します。他の条件は高尾系標準と同じ。",
                new CalculationProfile(
                    RuleSetId: "TOUJI_SETSU",
                    DisplayName: "冬至説",
                    YearBoundary: YearBoundaryMode.Touji,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "STRICT_RESEARCH",
                "厳密節入り研究",
                "研究",
                false,
                "節入りを時刻（正午仮定）で厳密判定する研究用。節入り当日生まれの差異検証に使う。",
                new CalculationProfile(
                    RuleSetId: "STRICT_RESEARCH",
                    DisplayName: "厳密節入り研究",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuNoonStrict,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Floor,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "ISOU_EXTENDED",
                "位相法拡張",
                "拡張",
                false,
                "大運・年運の支と命式の位相（支合・支冲）まで注記する拡張プロファイル。後天運の検討向け。",
                new CalculationProfile(
                    RuleSetId: "ISOU_EXTENDED",
                    DisplayName: "位相法拡張",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.WithLuck,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "LIGHT_KANTEI",
                "簡易鑑定",
                "簡明",
                false,
                "守護神・エネルギー点数を省いた簡易表示。スピード鑑定・体験セッション向け。",
                new CalculationProfile(
                    RuleSetId: "LIGHT_KANTEI",
                    DisplayName: "簡易鑑定",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.HonkiOnly,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.None,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Hide,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),

            new RuleSetDescriptor(
                "USER_DEFINED",
                "ユーザー定義",
                "カスタム",
                true,
                "各計算条件（年切替・節入り・蔵干・人体星図配置・大運・守護神・位相範囲・表記）を自分で組み合わせる流派。「流派・マスタ」画面で編集できます。",
                new CalculationProfile(
                    RuleSetId: "USER_DEFINED",
                    DisplayName: "ユーザー定義",
                    YearBoundary: YearBoundaryMode.Risshun,
                    MonthBoundary: MonthBoundaryMode.SetsuDayNew,
                    HiddenStem: HiddenStemMode.Nijuhachigen,
                    JintaiLayout: JintaiLayoutMode.TakaoStandard,
                    LuckDirection: LuckDirectionMode.YangMaleForward,
                    LuckStart: LuckStartMode.DaysDiv3Round,
                    Shugojin: ShugojinMode.ChokoReference,
                    IsouScope: IsouScopeMode.NatalOnly,
                    EnergyDisplay: EnergyDisplayMode.Show,
                    VoidDisplay: VoidLabelMode.Tenchusatsu)),
        ];

        // The null-conditional skips Load when no store was supplied, leaving user null. With
        // JsonUserRuleSetStore, Load also returns null for a missing, unreadable or unparsable
        // file. Any of these cases leaves the built-in default in place instead of failing
        // construction.
        var user = userStore?.Load();
        // Only a non-null profile reaches the replacement. A null result means no change and no
        // search for the USER_DEFINED slot.
        if (user is not null)
        {
            // The search uses the store's constant, which must equal the id literal of the last
            // entry in the table. If the two ever differ, FindIndex returns -1 and the indexer on
            // the next line throws ArgumentOutOfRangeException as soon as a saved profile exists.
            // Without a saved profile, the mismatch goes unnoticed.
            var idx = _ruleSets.FindIndex(r => r.RuleSetId == JsonUserRuleSetStore.RuleSetId);
            // The with-expression copies the descriptor and swaps only Profile, so Category,
            // Description and Editable stay as written above. The loaded profile's own fields
            // decide every mode. With the JSON store, its id and name have already been reset to
            // the USER_DEFINED constants, so they agree with the descriptor.
            _ruleSets[idx] = _ruleSets[idx] with { Profile = user };
        }
    }

    /// <summary>
    /// Returns the backing list itself, not a copy, in table order with TAKAO_STANDARD first.
    /// Callers see the user profile only if it was loaded during construction.
    /// </summary>
    public IReadOnlyList<RuleSetDescriptor> GetAll() => _ruleSets;

    /// <summary>
    /// Returns the first entry whose id equals the argument, using ordinal, case-sensitive
    /// comparison and scanning at most eleven entries. Ids are unique in the table, so the first
    /// match is the only one. An unknown id, a different case such as "takao_standard", or null
    /// matches nothing and throws InvalidOperationException with the id in the message.
    /// </summary>
    public RuleSetDescriptor GetRequired(string ruleSetId)
        => _ruleSets.FirstOrDefault(x => x.RuleSetId == ruleSetId)
            ?? throw new InvalidOperationException($"RuleSet not found: {ruleSetId}");
}
