/*
 * Builds one row per day of a month: the day pillar gives the kanji, ShuseiCatalog pairs the
 * chart's day stem with that day's stem, and DateFortuneAnalyzer supplies mark, note and void-day
 * flag.
 */
using System;
using System.Collections.Generic;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>指定した月の各日について吉凶判断を束ねたビュー用サービス。</summary>
public static class AuspiciousDayCalculator
{
    /// <summary>指定した月の1日から末日までの全日について AuspiciousDay を返す。</summary>
    public static IReadOnlyList<AuspiciousDay> ForMonth(ChartResult chart, int year, int month)
    {
        var days = new List<AuspiciousDay>();
        // Leap years are handled here, so February 2024 yields 29 rows; a month outside 1–12
        // throws.
        int daysInMonth = DateTime.DaysInMonth(year, month);
        for (int day = 1; day <= daysInMonth; day++)
        {
            var date = new DateOnly(year, month, day);
            var pillar = SanmeigakuCalculationEngine.DayPillar(date);
            string shusei = ShuseiCatalog.Star(chart.DayStem, pillar.Stem);
            var fortune = DateFortuneAnalyzer.Analyze(chart, date);
            // Neutral days always show "・", whatever fortune.Mark holds.
            string mark = fortune.IsNeutral ? "・" : fortune.Mark;
            days.Add(new AuspiciousDay(date, pillar.Kanji, shusei, mark, fortune.CalendarNote, fortune.IsTenchusatsuDay));
        }

        return days;
    }
}
