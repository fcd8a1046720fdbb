/*
 * Immutable record that gathers every computed part of one chart reading into a single value, with
 * two read-only shortcuts derived from the stored pillars.
 */
namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// As a positional record, equality compares each member, so two results with separate but
/// identical lists are not equal.
/// </summary>
public sealed record ChartResult(
    // 入力と計算条件
    BirthProfile Input,
    CalculationProfile Profile,

    // 年・月・日の三柱
    PillarDetail YearPillar,
    PillarDetail MonthPillar,
    PillarDetail DayPillar,

    // 中宮と人体図星
    string Genmei,
    string GenmeiStem,
    IReadOnlyList<JintaiStar> JintaiStars,

    // 十二大従星マップ
    IReadOnlyList<JuseiEntry> JuseiEntries,
    int EnergyTotal,

    // 天中殺
    TenchusatsuInfo Tenchusatsu,

    // 補助判定結果と五行バランス
    IReadOnlyList<IsouHit> IsouHits,
    IReadOnlyList<NayinRichinHit> NayinRichin,
    ShugojinResult? Shugojin,
    IReadOnlyDictionary<string, double> ElementScores,

    // 大運と年運
    IReadOnlyList<LuckCycle> LuckCycles,
    IReadOnlyList<AnnualFortune> AnnualFortunes,
    string LuckStartNote,

    // 警告と再現情報
    IReadOnlyList<string> Warnings,
    string MasterVersion,

    // 異常干支マッチ
    IReadOnlyList<AbnormalKanshiHit> AbnormalKanshi,

    // 宿命中殺
    ShukumeiChusatsuInfo ShukumeiChusatsu,

    // 本能バランス
    HonnouBalance Honnou,

    // 開運ガイド
    KaiunGuide KaiunGuide,

    // 後半生・晩年ヒント
    KounTimeline Koun,

    // 六親
    RokushinResult Rokushin,

    // 天職判定
    AptitudeResult Aptitude,

    // 持病リスク
    HealthResult Health,

    // 身強・身弱判定
    ShenStrength ShenStrength,

    // 運勢の格
    DestinyScale DestinyScale,

    // 格局
    SpecialPattern SpecialPattern,

    // 五黄殺
    IReadOnlyList<KokusenLine> Kokusen)
{
    /// <summary>
    /// Builds a new three-item list on every read, always in year, month, day order.
    /// </summary>
    public IReadOnlyList<PillarDetail> Pillars => [YearPillar, MonthPillar, DayPillar];

    /// <summary>
    /// Read through DayPillar on each access, so a with-copy that replaces DayPillar also changes
    /// this value.
    /// </summary>
    public string DayStem => DayPillar.Pillar.Stem;
}
