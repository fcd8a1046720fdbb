/*
 * Immutable records that carry fortune-reading results: flagged unusual pillars, natal void-period
 * findings and instinct-group balance. Only ShukumeiChusatsuInfo derives values, and it builds
 * them from its own pillar list, entries and three extra day flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace SanmeigakuPro.Core.Domain
{
    /// <summary>
    /// 異常干支サイン 1件
    /// </summary>
    public sealed record AbnormalKanshiHit(
        string Position,
        string Kanji,
        string Meaning
    );

    /// <summary>
    /// 宿命中殺情報
    /// </summary>
    public sealed record ShukumeiChusatsuInfo(
        IReadOnlyList<string> Pillars,
        string Summary,
        IReadOnlyList<ShukumeiChusatsuEntry> Entries,
        bool IsNijuChusatsu,                    // 二重中殺
        string DayPillarNote,
        bool HasNichizaChusatsu,                // 日座天中殺
        string NichizaChusatsuNote,
        bool HasSeijitsuChusatsu = false,       // 生日中殺
        string SeijitsuChusatsuNote = "",
        bool HasNikkyoChusatsu = false,         // 日居中殺
        string NikkyoChusatsuNote = ""
    )
    {
        /// <summary>
        /// True when any pillar is listed or any of the three day flags is set; Entries is not
        /// consulted, so entries with no pillars and no flags still give false.
        /// </summary>
        public bool HasShukumeiChusatsu => Pillars.Count > 0 || HasNichizaChusatsu || HasSeijitsuChusatsu || HasNikkyoChusatsu;
        /// <summary>
        /// Recomputed on every read: entry labels in Entries order, then fixed labels for 生日中殺,
        /// 日座天中殺 and 日居中殺 in that order, with no duplicate removal; e.g. two entries plus
        /// HasNichizaChusatsu yields three labels.
        /// </summary>
        public IReadOnlyList<string> Labels => [
            .. Entries.Select(e => e.Label),
            .. (HasSeijitsuChusatsu ? new[] { "生日中殺" } : []),
            .. (HasNichizaChusatsu ? new[] { "日座天中殺" } : []),
            .. (HasNikkyoChusatsu ? new[] { "日居中殺" } : []),
        ];
    }

    /// <summary>
    /// 本能バランス 1行
    /// </summary>
    public sealed record HonnouRow(string Group, int Count);

    /// <summary>
    /// 本能バランスサマリ
    /// </summary>
    public sealed record HonnouBalance(
        IReadOnlyList<HonnouRow> Rows,
        IReadOnlyList<string> Strongest,  // 最強手段グループ名
        IReadOnlyList<string> Missing,    // 欠落手段グループ名
        string Summary
    );
}
