/*
 * Builds a date-ordered list of fortune change points inside a half-open window (from, to] from an
 * already computed chart. Luck-cycle and yearly switches are dated to each year's risshun, or to
 * February 4 when that cannot be found. Yearly fortunes come from the engine, and each one is
 * compared with the previous year to detect entering or leaving a void period and a double void
 * period. Monthly switches come from each solar-term start, with the month pillar found through
 * SetsuMonthPillarResolver. Results are sorted by date, then by a fixed category rank.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>運気の変化点1件（日付・区分・見出し・詳細）。</summary>
public sealed record ChangeEvent(DateOnly Date, string Category, string Title, string Detail);

/// <summary>
/// 節入りから月柱を引く軽量リゾルバ。
/// 年干は立春を境にした年で取り、月干は年干と節の月番号から出す。
/// </summary>
public static class SetsuMonthPillarResolver
{
    public static Pillar Resolve(ISolarTermProvider solarTerms, SetsuTerm term)
    {
        // 立春より前の節は前年の年干で月干を出す。
        var risshun = solarTerms.FindRisshun(term.StartJst.Year);
        // Compares full start times, so a term that starts before that year's risshun uses the
        // previous year: a term on 2025-01-05 takes the 2024 year pillar's stem.
        var solarYear = term.StartJst < risshun.StartJst ? term.StartJst.Year - 1 : term.StartJst.Year;
        var yearPillar = SanmeigakuCalculationEngine.YearPillarOf(solarYear);
        // The month number is passed one-based, hence the +1 on SolarMonthIndex.
        var monthStem = Sexagenary.MonthStem(yearPillar.Stem, term.SolarMonthIndex + 1);
        return new Pillar(Sexagenary.PillarIndex(monthStem, term.MonthBranch), monthStem, term.MonthBranch);
    }

    /// <summary>指定日の直前の節入り日から月柱を引く（節入り前でも直前の節で確定させる）。</summary>
    public static (Pillar Pillar, SetsuTerm Term) ResolveAt(ISolarTermProvider solarTerms, DateOnly date)
    {
        // Using noon as the moment means a term that starts later on the same date is not yet in
        // effect for that date.
        var moment = date.ToDateTime(new TimeOnly(12, 0));
        SetsuTerm term;
        try
        {
            term = solarTerms.FindPreviousOrEqual(moment);
        }
        catch (ArgumentOutOfRangeException)
        {
            // A date before the provider's range falls in the month before its first term
            // instead of throwing.
            term = MonthBeforeFirstTerm(solarTerms, moment);
        }
        return (Resolve(solarTerms, term), term);
    }

    /// <summary>
    /// 提供範囲の最初の節より前の日時は、最初の節の前月の節に属するとみなす。その節の実際の開始は範囲外なので、
    /// 開始日時は指定日時に置く（立春前なら前年の年干で月干が出る）。
    /// </summary>
    internal static SetsuTerm MonthBeforeFirstTerm(ISolarTermProvider solarTerms, DateTime moment)
    {
        var first = solarTerms.Terms[0];
        return solarTerms.Terms.First(t => t.SolarMonthIndex == (first.SolarMonthIndex + 11) % 12) with { Year = moment.Year, StartJst = moment };
    }
}

/// <summary>
/// 命式から大運・年運・天中殺・律音納音・月運の切替点を、指定期間内で日付順に並べる。
/// 年運の切替日は立春。同じ命式・同じ期間なら同じ結果を返す。
/// </summary>
public static class FortuneChangeTimelineBuilder
{
    /// <summary>年運の切替日（その年の立春の日付）。立春が引けないときは 2月4日とする。</summary>
    public static DateOnly YearSwitchDate(ISolarTermProvider solarTerms, int year)
    {
        // Any failure, such as a year missing from the provider, yields February 4, so callers
        // always get a date.
        try { return DateOnly.FromDateTime(solarTerms.FindRisshun(year).StartJst); }
        catch (Exception) { return new DateOnly(year, 2, 4); }
    }

    /// <summary>指定日の年運を決める年。その年の立春より前なら前年。</summary>
    public static int SolarYearOf(ISolarTermProvider solarTerms, DateOnly date)
        => date < YearSwitchDate(solarTerms, date.Year) ? date.Year - 1 : date.Year;

    /// <summary>(from, to] の期間にある変化点を日付順に並べる。</summary>
    public static IReadOnlyList<ChangeEvent> Build(
        ISanmeigakuCalculationEngine engine,
        ISolarTermProvider solarTerms,
        ChartResult chart,
        DateOnly fromDate,
        DateOnly toDate)
    {
        var events = new List<ChangeEvent>();
        // An empty or reversed window returns no events.
        if (toDate <= fromDate) return events;
        var voidLabel = chart.Profile.VoidLabel;

        // 大運の切替点（期間内の分だけ）
        foreach (var c in chart.LuckCycles)
        {
            var date = YearSwitchDate(solarTerms, c.StartYear);
            // Only switches strictly after fromDate and on or before toDate are kept, matching the
            // (from, to] window.
            if (date <= fromDate || date > toDate) continue;
            events.Add(new ChangeEvent(date, "大運",
                $"大運が第{c.Order}期（{c.Pillar.Kanji}）へ切り替わり",
                $"{c.StartAge}〜{c.EndAge}歳・{c.Shusei}・{c.Jusei}" + (c.IsTenchusatsu ? $"・{voidLabel}の大運" : "")));
        }

        // 年運の切替と、天中殺入り／明け・律音納音の年・二重天中殺の始まり／明け
        var span = Math.Max(1, toDate.Year - fromDate.Year + 3);
        // Starts one year before fromDate's year, so the first year inside the window has a
        // predecessor to compare with. Span is the year difference plus 3: from 2025 to 2025
        // covers 2024 through 2026.
        var annual = engine.BuildAnnualFortuneRange(chart, fromDate.Year - 1, span);
        AnnualFortune? prev = null;
        foreach (var a in annual)
        {
            var date = YearSwitchDate(solarTerms, a.Year);
            if (date > fromDate && date <= toDate)
            {
                events.Add(new ChangeEvent(date, "年運",
                    $"年運が{a.Pillar.Kanji}へ切り替わり", $"{a.Shusei}・{a.Jusei}（{a.Age}歳）"));

                // prev is also set for years outside the window, so the first year inside it is
                // still compared with the year before, and void transitions at the window's start
                // are not missed.
                if (prev is not null && prev.IsTenchusatsu != a.IsTenchusatsu)
                    events.Add(new ChangeEvent(date, "天中殺",
                        a.IsTenchusatsu ? $"年運が{voidLabel}に入る" : $"年運の{voidLabel}が明ける",
                        a.IsTenchusatsu ? "現状維持・整理・学びに向く期間の始まり" : "新しいことを動かしやすい時期への切り替わり"));

                foreach (var hit in NayinRichinAnalyzer.AnalyzeAgainst(
                    chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "年運", a.Pillar))
                    events.Add(new ChangeEvent(date, "律音納音",
                        $"今年は{hit.Kind}の年", hit.Note));

                // Double-void status is worked out for both this year and prev, and an event is
                // emitted only when it flips, giving a start or an end but never a repeat.
                var isDoubleYear = DoubleTenchusatsuAnalyzer.IsDoubleYear(chart.LuckCycles, a.Age, a.IsTenchusatsu);
                if (prev is not null
                    && DoubleTenchusatsuAnalyzer.IsDoubleYear(chart.LuckCycles, prev.Age, prev.IsTenchusatsu) != isDoubleYear)
                    events.Add(new ChangeEvent(date, "天中殺",
                        isDoubleYear ? "二重天中殺の始まり" : "二重天中殺の明け",
                        isDoubleYear ? "大運の天中殺と年運の天中殺が重なる、特に整える・準備にあてる期間の始まり"
                              : "大運と年運の天中殺の重なりが外れ、通常の巡りに戻る節目"));
            }
            // Assigned on every iteration, whether or not the year fell inside the window.
            prev = a;
        }

        // 月運＝節ごとの月柱の切替
        foreach (var term in solarTerms.Terms)
        {
            // Only the date part of the term's start is used, so the window check below works on
            // whole days.
            var date = DateOnly.FromDateTime(term.StartJst);
            if (date <= fromDate || date > toDate) continue;
            var monthP = SetsuMonthPillarResolver.Resolve(solarTerms, term);
            // The month is void when the term's month branch is among the chart's void group
            // branches, and only then does its detail carry the void label that ResolveKind looks
            // for.
            var isTenchusatsuMonth = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, term.MonthBranch);
            var shusei = ShuseiCatalog.Star(chart.DayStem, monthP.Stem);
            var jusei = JuseiCatalog.Star(chart.DayStem, term.MonthBranch).Star;
            events.Add(new ChangeEvent(date, "月運",
                $"月運が{term.TermName}（{monthP.Kanji}）へ切り替わり",
                $"{shusei}・{jusei}" + (isTenchusatsuMonth ? $"・{voidLabel}の月" : "")));
        }

        // 日付順、同日は大運→年運→天中殺→律音納音→月運の順
        return events.OrderBy(e => e.Date).ThenBy(e => CategoryOrder(e.Category)).ToList();
    }

    /// <summary>
    /// Unknown categories rank 9, so they sort after every known category on the same date.
    /// </summary>
    private static int CategoryOrder(string category) => category switch
    {
        "大運" => 0,
        "年運" => 1,
        "天中殺" => 2,
        "律音納音" => 3,
        "月運" => 4,
        _ => 9
    };
}
