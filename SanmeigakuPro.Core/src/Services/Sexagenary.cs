/*
 * Holds the fixed tables of the sixty-day stem–branch cycle and converts between stem and branch
 * kanji, their array positions and the 1-based cycle number. Every lookup goes through IndexOf on
 * the shared Stems and Branches arrays, so an unknown kanji always ends in an ArgumentException.
 * The derived answers (element, polarity, month stem, twelve stage, void branches) are arithmetic
 * on those positions. Hidden stems come from one of two day-count tables chosen by HiddenStemMode,
 * which share every row but 午. All state is static and is only read after type initialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

public static class Sexagenary
{
    /// <summary>
    /// Order matters: position n pairs with StemElements[n] and LongLifeBranchIndex[n], and even
    /// positions are the yang stems.
    /// </summary>
    public static readonly string[] Stems =
    {
        "甲", "乙", "丙", "丁", "戊", "己", "庚", "辛", "壬", "癸",
    };

    /// <summary>
    /// Positions 0..11 also index BranchElements and are the units that TwelveStage,
    /// TenchusatsuBranches and LongLifeBranchIndex count in.
    /// </summary>
    public static readonly string[] Branches =
    {
        "子", "丑", "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥",
    };

    public static readonly string[] Elements = { "木", "火", "土", "金", "水" };

    /// <summary>
    /// Indexed by the step count TwelveStage computes, so 長生 must stay at position 0.
    /// </summary>
    public static readonly string[] TwelveStages =
    {
        "長生", "沐浴", "冠帯", "建禄", "帝旺", "衰", "病", "死", "墓", "絶", "胎", "養",
    };

    /// <summary>
    /// Two stems per element in Elements order, so the yang/yin pair at positions 2k and 2k+1 share
    /// one element.
    /// </summary>
    private static readonly string[] StemElements =
    {
        "木", "木", "火", "火", "土", "土", "金", "金", "水", "水",
    };

    private static readonly string[] BranchElements =
    {
        "水", "土", "木", "木", "土", "火", "火", "土", "金", "金", "土", "水",
    };

    /// <summary>
    /// For each stem position, the Branches position where that stem's 長生 falls; for example, 甲
    /// maps to 11 (亥) and 乙 to 6 (午).
    /// </summary>
    private static readonly int[] LongLifeBranchIndex =
    {
        11, 6, 2, 9, 2, 9, 5, 0, 8, 3,
    };

    // Entry days of each branch sum to 30,
    // so `HiddenStemByDays` lookups are a simple cumulative sum.
    private static readonly Dictionary<string, HiddenStemEntry[]> HiddenStemTable =
        new(StringComparer.Ordinal)
        {
            ["子"] = new[] { new HiddenStemEntry("癸", "本気", 30) },
            ["丑"] = new[]
            {
                new HiddenStemEntry("癸", "初気", 10),
                new HiddenStemEntry("辛", "中気", 3),
                new HiddenStemEntry("己", "本気", 17),
            },
            ["寅"] = new[]
            {
                new HiddenStemEntry("戊", "初気", 8),
                new HiddenStemEntry("丙", "中気", 7),
                new HiddenStemEntry("甲", "本気", 15),
            },
            ["卯"] = new[] { new HiddenStemEntry("乙", "本気", 30) },
            ["辰"] = new[]
            {
                new HiddenStemEntry("乙", "初気", 10),
                new HiddenStemEntry("癸", "中気", 3),
                new HiddenStemEntry("戊", "本気", 17),
            },
            ["巳"] = new[]
            {
                new HiddenStemEntry("戊", "初気", 6),
                new HiddenStemEntry("庚", "中気", 9),
                new HiddenStemEntry("丙", "本気", 15),
            },
            ["午"] = new[]
            {
                new HiddenStemEntry("己", "初気", 20),
                new HiddenStemEntry("丁", "本気", 10),
            },
            ["未"] = new[]
            {
                new HiddenStemEntry("丁", "初気", 10),
                new HiddenStemEntry("乙", "中気", 3),
                new HiddenStemEntry("己", "本気", 17),
            },
            ["申"] = new[]
            {
                new HiddenStemEntry("戊", "初気", 11),
                new HiddenStemEntry("壬", "中気", 3),
                new HiddenStemEntry("庚", "本気", 16),
            },
            ["酉"] = new[] { new HiddenStemEntry("辛", "本気", 30) },
            ["戌"] = new[]
            {
                new HiddenStemEntry("辛", "初気", 10),
                new HiddenStemEntry("丁", "中気", 3),
                new HiddenStemEntry("戊", "本気", 17),
            },
            ["亥"] = new[]
            {
                new HiddenStemEntry("甲", "初気", 13),
                new HiddenStemEntry("壬", "本気", 17),
            },
        };

    // Seiou table. Differs from Nijuhachigen only for 午.
    private static readonly Dictionary<string, HiddenStemEntry[]> HiddenStemTableSeiou =
        new(StringComparer.Ordinal)
        {
            ["子"] = HiddenStemTable["子"],
            ["丑"] = HiddenStemTable["丑"],
            ["寅"] = HiddenStemTable["寅"],
            ["卯"] = HiddenStemTable["卯"],
            ["辰"] = HiddenStemTable["辰"],
            ["巳"] = HiddenStemTable["巳"],
            ["午"] = new[] { new HiddenStemEntry("丁", "本気", 30) },
            ["未"] = HiddenStemTable["未"],
            ["申"] = HiddenStemTable["申"],
            ["酉"] = HiddenStemTable["酉"],
            ["戌"] = HiddenStemTable["戌"],
            ["亥"] = HiddenStemTable["亥"],
        };

    /// <summary>
    /// Any mode other than NijuhachigenSeiou falls back to the default table.
    /// </summary>
    private static Dictionary<string, HiddenStemEntry[]> TableFor(HiddenStemMode mode) =>
        mode == HiddenStemMode.NijuhachigenSeiou ? HiddenStemTableSeiou : HiddenStemTable;

    /// <summary>
    /// The cycle number advances stem and branch together, so index 1 is 甲子, and index 60 (offset
    /// 59) is 癸亥 from 59 % 10 = 9 and 59 % 12 = 11.
    /// </summary>
    public static Pillar PillarFromIndex(int index)
    {
        if (index is < 1 or > 60)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "Sexagenary index must be 1..60.");
        }

        int offset = index - 1;
        return new Pillar(index, Stems[offset % 10], Branches[offset % 12]);
    }

    /// <summary>
    /// Finds the one offset in 0..59 whose remainders match both positions; for example, 丙寅 gives
    /// stem 2 and branch 2, so offset 2 and result 3. A stem and branch of different parity, such
    /// as 甲丑, never match and throw.
    /// </summary>
    public static int PillarIndex(string stem, string branch)
    {
        int stemIndex = StemIndex(stem);
        int branchIndex = BranchIndex(branch);
        for (int index = 0; index < 60; index++)
        {
            if (index % 10 == stemIndex && index % 12 == branchIndex)
            {
                return index + 1;
            }
        }

        throw new ArgumentException($"Invalid pillar combination: {stem}{branch}");
    }

    public static int StemIndex(string stem) => IndexOf(Stems, stem);

    public static int BranchIndex(string branch) => IndexOf(Branches, branch);

    public static string StemElement(string stem) => StemElements[StemIndex(stem)];

    public static string BranchElement(string branch) => BranchElements[BranchIndex(branch)];

    public static bool IsYangStem(string stem) => StemIndex(stem) % 2 == 0;

    public static string StemPolarity(string stem) => IsYangStem(stem) ? "陽" : "陰";

    /// <summary>月干: the year stem's group plus the month number (甲・己 years start at 丙).</summary>
    public static string MonthStem(string yearStem, int monthNumber)
    {
        if (monthNumber is < 1 or > 12)
        {
            throw new ArgumentOutOfRangeException(nameof(monthNumber));
        }

        // The year stem's position mod 5 picks the group, two stems apart: 乙 or 庚 start at 4 (戊),
        // and 癸 gives 10, which the % 10 below wraps to 甲.
        int startStem = (StemIndex(yearStem) % 5) * 2 + 2;
        // Month 1 is the start stem itself; for example, month 12 of a 甲 year is (2 + 11) % 10 =
        // 3, which is 丁.
        return Stems[(startStem + monthNumber - 1) % 10];
    }

    /// <summary>
    /// Always reads the default table; an unknown branch throws KeyNotFoundException from the
    /// dictionary indexer.
    /// </summary>
    public static IReadOnlyList<HiddenStemEntry> HiddenStems(string branch) => HiddenStemTable[branch];

    public static IReadOnlyList<HiddenStemEntry> HiddenStems(string branch, HiddenStemMode mode) =>
        TableFor(mode)[branch];

    public static string MainHiddenStem(string branch)
    {
        // The last entry is 本気 in every row, and 午 ends in 丁 in both tables, so reading the
        // default table gives the same answer for either mode.
        HiddenStemEntry[] entries = HiddenStemTable[branch];
        return entries[^1].Stem;
    }

    public static string HiddenStemByDays(string branch, int daysAfterSetsu) =>
        HiddenStemByDays(branch, daysAfterSetsu, HiddenStemMode.Nijuhachigen);

    public static string HiddenStemByDays(string branch, int daysAfterSetsu, HiddenStemMode mode)
    {
        HiddenStemEntry[] entries = TableFor(mode)[branch];
        // Walks the running total of days; for example, 寅 (8, 7, 15) gives 戊 for days 0–7, 丙 for
        // 8–14 and 甲 for 15–29.
        int cumulative = 0;
        foreach (HiddenStemEntry entry in entries)
        {
            cumulative += entry.Days;
            // The test is strictly less, so day 8 in 寅 already belongs to the second entry, and
            // negative days land in the first.
            if (daysAfterSetsu < cumulative)
            {
                return entry.Stem;
            }
        }

        // Days at or beyond the row's total stay with the 本気 stem.
        return entries[^1].Stem;
    }

    /// <summary>十二運星 of <paramref name="targetBranch"/> relative to the day stem's 長生 branch (陰干 travels in reverse).</summary>
    public static string TwelveStage(string dayStem, string targetBranch)
    {
        int stemIndex = StemIndex(dayStem);
        int longLifeBranch = LongLifeBranchIndex[stemIndex];
        int branchIndex = BranchIndex(targetBranch);
        // Yang stems count forward from their 長生 branch and yin stems count backward. For example,
        // 甲 to 寅 is Mod(2 − 11, 12) = 3, which is 建禄, and 乙 to 巳 is Mod(6 − 5, 12) = 1, which is
        // 沐浴.
        int steps = stemIndex % 2 == 0
            ? Mod(branchIndex - longLifeBranch, 12)
            : Mod(longLifeBranch - branchIndex, 12);
        return TwelveStages[steps];
    }

    /// <summary>天中殺: the two void branches of the day pillar's group of ten.</summary>
    public static string TenchusatsuBranches(int dayPillarIndex)
    {
        if (dayPillarIndex is < 1 or > 60)
        {
            throw new ArgumentOutOfRangeException(nameof(dayPillarIndex));
        }

        // Groups of ten cycle numbers: 1–10 is group 0 and 51–60 is group 5.
        int decadeStart = (dayPillarIndex - 1) / 10;
        // Each later group moves the void pair back two branches: group 0 gives 10 (戌亥), group 1
        // gives 8 (申酉) and group 5 gives 0 (子丑).
        int voidBranchIndex = Mod(10 - decadeStart * 2, 12);
        // Returns both branches as one two-character string, the form that IsTenchusatsuBranch
        // searches.
        return Branches[voidBranchIndex] + Branches[(voidBranchIndex + 1) % 12];
    }

    /// <summary>
    /// An ordinal substring test on that two-character string, so either branch of the pair
    /// matches.
    /// </summary>
    public static bool IsTenchusatsuBranch(string tenchusatsuBranches, string branch) =>
        tenchusatsuBranches.Contains(branch, StringComparison.Ordinal);

    /// <summary>
    /// Keeps results in 0..divisor−1 for negative values, where C#'s % alone would not; for
    /// example, Mod(−9, 12) = (−9 + 12) % 12 = 3.
    /// </summary>
    public static int Mod(int value, int divisor) => ((value % divisor) + divisor) % divisor;

    private static int IndexOf(string[] values, string value)
    {
        for (int index = 0; index < values.Length; index++)
        {
            // String == compares ordinally; a null or unlisted value falls through to the
            // exception.
            if (values[index] == value)
            {
                return index;
            }
        }

        throw new ArgumentException($"Unknown value: {value}");
    }
}
