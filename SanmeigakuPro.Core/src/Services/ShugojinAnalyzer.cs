/*
 * Picks the seasonal guardian stems for a day stem born in a given month branch and builds a
 * Japanese explanation. Assess turns the month branch into a column counted from 寅 and reads a
 * one- or two-character cell from ChokoTable. It takes the first character's element as primary.
 * It then picks the strongest other element from the caller's scores as the one to watch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 調候用神 (Chōkō-jin, climate-rectification helper) assessment using a classical
/// season-correction table (日干 × 月支 → 1 or 2 candidate chars: 1st = primary, 2nd = secondary).
/// </summary>
public static class ShugojinAnalyzer
{
    // Each row maps month branch → primary/secondary correction chars for that 日干.
    // Order follows 寅 (0) ... 丑 (11).
    private static readonly Dictionary<string, string[]> ChokoTable = new(StringComparer.Ordinal)
    {
        ["甲"] = new[] { "丙癸","庚丙","庚丁","癸丁","癸丁","癸丁","庚丁","庚丁","庚甲","庚丁","丁庚","丁庚" },
        ["乙"] = new[] { "丙癸","丙癸","癸丙","癸","癸丙","癸丙","丙癸","癸丙","癸辛","丙戊","丙","丙" },
        ["丙"] = new[] { "壬庚","壬己","壬甲","壬庚","壬庚","壬庚","壬戊","壬癸","甲壬","甲戊","壬戊","壬甲" },
        ["丁"] = new[] { "甲庚","庚甲","甲庚","甲庚","壬庚","甲壬","甲庚","甲庚","甲庚","甲庚","甲庚","甲庚" },
        ["戊"] = new[] { "丙甲","丙甲","甲丙","甲丙","壬甲","癸丙","丙癸","丙癸","甲丙","甲丙","丙甲","丙甲" },
        ["己"] = new[] { "丙庚","甲癸","丙癸","癸丙","癸丙","癸丙","丙癸","丙癸","甲丙","丙甲","丙甲","丙甲" },
        ["庚"] = new[] { "戊甲","丁甲","甲丁","壬戊","壬癸","丁甲","丁甲","丁丙","甲壬","丁丙","丁甲","丙丁" },
        ["辛"] = new[] { "己壬","壬甲","壬甲","壬甲","壬己","壬庚","壬甲","壬甲","壬甲","壬丙","丙戊","丙壬" },
        ["壬"] = new[] { "庚丙","戊辛","甲庚","壬辛","癸庚","辛甲","戊丁","甲庚","甲丙","戊丙","戊丙","丙丁" },
        ["癸"] = new[] { "辛丙","庚辛","丙辛","辛","庚辛","庚辛","丁甲","辛丙","辛甲","庚辛","丙辛","丙丁" },
    };

    public static ShugojinResult Assess(
        string dayStem,
        string monthBranch,
        IReadOnlyDictionary<string, double> elementScores)
    {
        int monthIndex = Sexagenary.BranchIndex(monthBranch);
        // Shifts the columns so 寅 (2) is column 0; 子 becomes 10 and 丑 becomes Mod(−1, 12) = 11. An
        // unknown month branch throws from BranchIndex, and an unknown day stem throws
        // KeyNotFoundException on the next line.
        int columnIndex = Sexagenary.Mod(monthIndex - 2, 12);
        string pair = ChokoTable[dayStem][columnIndex];
        // For example, 甲 in 寅 reads 丙癸, so the primary is 丙 and its element is 火.
        string primaryStem = pair[..1];
        string primaryElement = Sexagenary.StemElement(primaryStem);

        // Takes the highest-scoring element that is not the primary one. Ties keep the
        // dictionary's enumeration order because OrderByDescending is stable. Empty scores, or
        // scores holding only the primary element, fall back to primaryElement.
        string unfavorableElement = elementScores
            .OrderByDescending(kv => kv.Value)
            .Select(kv => kv.Key)
            .FirstOrDefault(e => e != primaryElement) ?? primaryElement;

        // Single-character cells, such as 乙 in 卯 (癸), take the one-guardian sentence.
        string desc = pair.Length >= 2
            ? $"気候を整える第一の守護神は{primaryStem}（{primaryElement}の気）、"
              + $"第二の守護神は{pair[1..2]}"
              + $"（{Sexagenary.StemElement(pair[1..2])}の気）"
              + "です。この2つの気で季節の寒暖・乾湿のバランスを整えます。"
            : $"気候を整える守護神は{primaryStem}（{primaryElement}の気）です。";

        // Joins the cell's characters with ・, then appends the guardian sentence and the warning
        // about the chosen non-primary element.
        string detail =
            $"{dayStem}日生まれ・{monthBranch}月の調候守護神は {string.Join("・", pair.ToCharArray())}。"
            + desc + $"命式内で過剰な{unfavorableElement}の偏りには注意します。"
            + "本ソフトは生日干と生月支から導く調候守護神の方式に基づいています。";

        return new ShugojinResult(pair, primaryElement, unfavorableElement, detail);
    }
}
