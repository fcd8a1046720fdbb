/*
 * Lists every date in a year range whose day pillar is a given two-kanji stem–branch pair. It
 * turns the pair into a cycle number with Sexagenary.PillarIndex and asks
 * SanmeigakuCalculationEngine.DayPillar day by day for the first hit. From that hit it steps 60
 * days at a time to the end of the range.
 */
using System;
using System.Collections.Generic;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

public sealed record SexagenaryMatch(DateOnly Date, string Kanji);

public static class SexagenaryLookup
{
    /// <summary>
    /// Find all dates in [fromYear, toYear] whose sixty-cycle day pillar matches the given kanji.
    /// Returns dates from the oldest to the newest.
    /// </summary>
    public static IReadOnlyList<SexagenaryMatch> FindDayPillarDates(string kanji, int fromYear, int toYear)
    {
        var results = new List<SexagenaryMatch>();
        // Only the first two characters are read; anything after them is ignored but kept in each
        // match's Kanji.
        if (string.IsNullOrWhiteSpace(kanji) || kanji.Length < 2)
        {
            return results;
        }

        string stem = kanji.Substring(0, 1);
        string branch = kanji.Substring(1, 1);

        int pillarIndex;
        try
        {
            pillarIndex = Sexagenary.PillarIndex(stem, branch);
        }
        catch
        {
            // An unknown kanji or a mismatched stem–branch pair yields an empty list instead of an
            // exception.
            return results;
        }

        var first = new DateOnly(fromYear, 1, 1);
        // If fromYear is after toYear, last precedes first, so both loops are skipped and the list
        // is empty.
        var last = new DateOnly(toYear, 12, 31);

        var cursor = first;

        // find the first occurrence of the given pillar on or after January 1.
        while (cursor <= last)
        {
            if (SanmeigakuCalculationEngine.DayPillar(cursor).Index == pillarIndex)
            {
                break;
            }

            cursor = cursor.AddDays(1);
        }

        // advance occurrences by the 60-day sexagenary cycle.
        while (cursor <= last)
        {
            results.Add(new SexagenaryMatch(cursor, kanji));
            // Later dates are taken 60 days apart without calling the engine again.
            cursor = cursor.AddDays(60);
        }

        return results;
    }
}
