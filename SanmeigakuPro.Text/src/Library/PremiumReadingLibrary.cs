/*
 * Gathers premium interpretation entries from several category libraries behind one static entry
 * point. Each Find method passes its key straight to one library and returns that library's
 * answer. AllEntries concatenates every library's entry collections into one shared list, built
 * lazily and only once. Enabled is read only by the two snippet builders, which look up an entry
 * and then trim or wrap its body; the Find methods and AllEntries answer whether or not it is set.
 */
using System;
using System.Collections.Generic;

namespace SanmeigakuPro.Text.Library;

/// <summary>
/// As a record, two entries with the same four strings compare equal, so identical entries from
/// different libraries cannot be told apart.
/// </summary>
public sealed record PremiumLibraryEntry(string Category, string Key, string Title, string Body);

/// <summary>
/// 占いの深化ライブラリ。各布置・星の能力・大運・四間星相性・種命等の
/// 解釈テキストをキー（星名・布置キー等）で引けるようにする集約。
/// </summary>
public static class PremiumReadingLibrary
{
    /// <summary>
    /// This is one mutable flag shared by all callers and it defaults to false, so both snippet
    /// builders return null until something sets it.
    /// </summary>
    public static bool Enabled { get; set; }

    /// <summary>
    /// With Lazy's default thread-safety mode, BuildAllEntries runs at most once, on the first
    /// AllEntries call, and every later call receives that same list.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumLibraryEntry>> AllEntriesLazy = new Lazy<IReadOnlyList<PremiumLibraryEntry>>(BuildAllEntries);

    public static IEnumerable<PremiumLibraryEntry> AllEntries()
    {
        // The list copies the libraries' collections as they stood at first access, so anything
        // added to them afterwards does not appear here.
        return AllEntriesLazy.Value;
    }

    public static PremiumLibraryEntry? FindShuseiPosition(string star, string position)
    {
        return ShuseiPositionLibrary.Find(star, position);
    }

    public static PremiumLibraryEntry? FindShuseiDomain(string star, string domain)
    {
        return ShuseiDomainLibrary.Find(star, domain);
    }

    public static PremiumLibraryEntry? FindJuseiPhase(string star, string period)
    {
        return JuseiPhaseLibrary.FindPhase(star, period);
    }

    public static PremiumLibraryEntry? FindJuseiDecadeTheme(string star)
    {
        return JuseiPhaseLibrary.FindDecadeTheme(star);
    }

    public static PremiumLibraryEntry? FindCompatibilityPair(string starA, string starB)
    {
        // Argument order is passed through unchanged; CompatibilityPairLibrary alone decides
        // whether A×B and B×A match.
        return CompatibilityPairLibrary.Find(starA, starB);
    }

    public static PremiumLibraryEntry? FindIsouCombo(string technique, string scope)
    {
        return IsouComboLibrary.Find(technique, scope);
    }

    public static PremiumLibraryEntry? FindTenchusatsuDomain(string branches, string domain)
    {
        return TenchusatsuDomainLibrary.Find(branches, domain);
    }

    public static PremiumLibraryEntry? FindAbnormalKanshiDeep(string kanji)
    {
        return SpecialPatternLibrary.FindAbnormalKanshi(kanji);
    }

    public static PremiumLibraryEntry? FindSpecialChusatsuDeep(string kind)
    {
        return SpecialPatternLibrary.FindSpecialChusatsu(kind);
    }

    public static PremiumLibraryEntry? FindAnnualShusei(string star)
    {
        return FortuneFlowLibrary.FindAnnualShusei(star);
    }

    public static PremiumLibraryEntry? FindAnnualJusei(string star)
    {
        return FortuneFlowLibrary.FindAnnualJusei(star);
    }

    public static PremiumLibraryEntry? FindShuseiDecadeTheme(string star)
    {
        return FortuneFlowLibrary.FindShuseiDecadeTheme(star);
    }

    public static PremiumLibraryEntry? FindShugojinStem(string stem)
    {
        return FortuneFlowLibrary.FindShugojinStem(stem);
    }

    public static PremiumLibraryEntry? FindShenStrengthDeep(string verdict)
    {
        return DestinyProfileLibrary.FindShenStrength(verdict);
    }

    public static PremiumLibraryEntry? FindDestinyScaleDeep(int tenshoCount)
    {
        // Unlike the other lookups, this one is keyed by an integer count rather than a string.
        return DestinyProfileLibrary.FindDestinyScale(tenshoCount);
    }

    public static PremiumLibraryEntry? FindLifeCurveDeep(string curveType)
    {
        return DestinyProfileLibrary.FindLifeCurve(curveType);
    }

    public static PremiumLibraryEntry? FindElementStrongDeep(string element)
    {
        return DestinyProfileLibrary.FindElementStrong(element);
    }

    public static PremiumLibraryEntry? FindElementWeakDeep(string element)
    {
        return DestinyProfileLibrary.FindElementWeak(element);
    }

    /// <summary>
    /// 本文を句点（。）区切りで先頭から<paramref name="sentenceCount"/>文までに切る。
    /// </summary>
    public static string LeadSentences(string body, int sentenceCount)
    {
        // A null or empty body, or a count of zero or less, yields an empty string rather than
        // null.
        if (string.IsNullOrEmpty(body) || sentenceCount <= 0)
        {
            return string.Empty;
        }

        int count = 0;
        // Only the full-width '。' ends a sentence; '！' and an ASCII '.' do not.
        for (int i = 0; i < body.Length; i++)
        {
            if (body[i] == '。')
            {
                count++;
                if (count == sentenceCount)
                {
                    // The cut keeps the terminator: for "A。B。C" with count 2, the second '。' is at
                    // index 3, so Substring(0, 4) returns "A。B。".
                    return body.Substring(0, i + 1);
                }
            }
        }

        // When there are fewer terminators than requested, the whole body comes back unchanged,
        // including text after the last '。': "A。B" with count 5 gives "A。B".
        return body;
    }

    /// <summary>年運の主星の先頭一文（<see cref="Enabled"/>時のみ）。</summary>
    public static string? AnnualShuseiLeadSentence(string star)
    {
        // Disabled content returns null, the same result as a missing entry, so callers cannot
        // tell the two apart.
        if (!Enabled)
        {
            return null;
        }

        PremiumLibraryEntry? entry = FindAnnualShusei(star);
        // A body with no '。' is returned whole.
        return entry == null ? null : LeadSentences(entry.Body, 1);
    }

    /// <summary>
    /// 中心星A×Bの相性本文を見出し付きで返す（<see cref="Enabled"/>かつ該当がある時のみ）。
    /// </summary>
    public static string? BuildCompatibilitySectionText(string starA, string starB)
    {
        if (!Enabled)
        {
            return null;
        }

        PremiumLibraryEntry? entry = FindCompatibilityPair(starA, starB);
        // The result puts a heading line before the body and ends with a newline.
        return entry == null ? null : "【中心星の相性】\n" + entry.Body + "\n";
    }

    private static IReadOnlyList<PremiumLibraryEntry> BuildAllEntries()
    {
        var list = new List<PremiumLibraryEntry>();
        // The order of these calls fixes the order AllEntries yields: grouped by library, each
        // library's order kept, with no de-duplication.
        list.AddRange(ShuseiPositionLibrary.Entries);
        list.AddRange(ShuseiDomainLibrary.Entries);
        list.AddRange(JuseiPhaseLibrary.PhaseEntries);
        list.AddRange(JuseiPhaseLibrary.DecadeEntries);
        list.AddRange(CompatibilityPairLibrary.Entries);
        list.AddRange(IsouComboLibrary.Entries);
        list.AddRange(TenchusatsuDomainLibrary.Entries);
        list.AddRange(SpecialPatternLibrary.Entries);
        list.AddRange(FortuneFlowLibrary.AnnualShuseiEntries);
        list.AddRange(FortuneFlowLibrary.AnnualJuseiEntries);
        list.AddRange(FortuneFlowLibrary.ShuseiDecadeEntries);
        list.AddRange(FortuneFlowLibrary.ShugojinStemEntries);
        list.AddRange(DestinyProfileLibrary.ShenEntries);
        list.AddRange(DestinyProfileLibrary.ScaleEntries);
        list.AddRange(DestinyProfileLibrary.CurveEntries);
        list.AddRange(DestinyProfileLibrary.ElementStrongEntries);
        list.AddRange(DestinyProfileLibrary.ElementWeakEntries);
        return list;
    }
}
