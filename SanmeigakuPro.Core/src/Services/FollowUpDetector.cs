/*
 * Turns one client's chart into a date-ordered list of follow-up events, and DetectAll repeats
 * this over many clients. Detect computes the chart and asks FortuneChangeTimelineBuilder for
 * change points in the window (today, today + months]. ResolveKind maps each change point's
 * category to a follow-up kind and drops yearly switches and non-void months. The next birthday is
 * then added if it falls inside the window. A chart failure gives an empty list, so one bad client
 * never stops the batch, and the only shared state is the read-only default profile.
 */
using FortuneKit.Domain;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 生年月日から「いま・これから」の天中殺・転機・誕生日を検出し、フォローアップ候補として並べるサービス。
/// 個人1件の命式計算に失敗した場合は空の結果とし、バッチ処理全体は止めない。
/// </summary>
public static class FollowUpDetector
{
    /// <summary>既定の算出プロファイル（calcProfile 未指定時に使う）。</summary>
    public static readonly CalculationProfile DefaultProfile = new(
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
        VoidDisplay: VoidLabelMode.Tenchusatsu);

    /// <summary>
    /// 今日から months か月先までの転機イベントを並べて返す。
    /// months は1〜3に丸める。命式の計算に失敗した場合は空の一覧を返す。
    /// </summary>
    public static IReadOnlyList<FollowUpEvent> Detect(
        ISanmeigakuCalculationEngine engine,
        ISolarTermProvider solarTerms,
        string customerId,
        string customerName,
        DateOnly birthDate,
        Gender gender,
        DateOnly today,
        int months,
        CalculationProfile? calcProfile = null)
    {
        var detected = new List<FollowUpEvent>();
        // Months outside 1–3 are clamped, so 0 or negative gives one month and 12 gives three.
        // AddMonths clips to the end of the month, so today 2025-01-31 with months 1 gives
        // 2025-02-28.
        var toDate = today.AddMonths(Math.Clamp(months, 1, 3));

        // 顧客個人の算出失敗（壊れた生年月日・産出しきれない命式など）は握り、他顧客へ波及させない。
        ChartResult chart;
        try
        {
            // The chart is computed against today's year, and any exception thrown by Calculate,
            // of any type, ends this client with an empty list.
            chart = engine.Calculate(new BirthProfile(customerName, birthDate, gender), calcProfile ?? DefaultProfile, today.Year);
        }
        catch (Exception)
        {
            return detected;
        }

        foreach (var e in FortuneChangeTimelineBuilder.Build(engine, solarTerms, chart, today, toDate))
        {
            // Passes the same void label that the timeline builder appends to monthly details, so
            // a monthly event is kept only when the builder tagged it as a void month.
            var kind = ResolveKind(e, chart.Profile.VoidLabel);
            if (kind is null) continue;
            detected.Add(new FollowUpEvent(customerId, customerName, e.Date, kind, e.Title, e.Detail));
        }

        // 誕生日（年齢が変わる日）。命式には持てないので Detector 側で補う。
        var nextBirthday = NextBirthday(birthDate, today);
        // The timeline excludes today, but a birthday falling on today is still kept, because
        // NextBirthday returns today itself in that case.
        if (nextBirthday <= toDate)
        {
            // Age is the plain year difference: born 1990-05-10 with a next birthday of 2025-05-10
            // gives 35.
            var age = nextBirthday.Year - birthDate.Year;
            detected.Add(new FollowUpEvent(customerId, customerName, nextBirthday, "誕生日",
                $"{age}歳の誕生日", $"{nextBirthday:M月d日}"));
        }

        // OrderBy is stable, so events on the same date keep the builder's category order, and the
        // birthday, added last, comes after them.
        return detected.OrderBy(e => e.Date).ToList();
    }

    /// <summary>顧客一覧を順に回し、成功した分だけを日付順に並べて返す（1件失敗してもクラッシュしない）。</summary>
    public static IReadOnlyList<FollowUpEvent> DetectAll(
        ISanmeigakuCalculationEngine engine,
        ISolarTermProvider solarTerms,
        IEnumerable<(string Id, string Name, DateOnly BirthDate, Gender Gender)> customers,
        DateOnly today,
        int months,
        CalculationProfile? calcProfile = null)
    {
        var all = new List<FollowUpEvent>();
        foreach (var c in customers)
            all.AddRange(Detect(engine, solarTerms, c.Id, c.Name, c.BirthDate, c.Gender, today, months, calcProfile));
        // Date ties are ordered by name with ordinal comparison, so the result does not depend on
        // the current culture. Because the sort is stable, each client's own order survives within
        // that name.
        return all.OrderBy(e => e.Date).ThenBy(e => e.CustomerName, StringComparer.Ordinal).ToList();
    }

    /// <summary>
    /// 変化点（ChangeEvent）を種別（kind）へ対応づける。null はフォローアップ対象外。
    /// </summary>
    private static string? ResolveKind(ChangeEvent e, string voidLabel) => e.Category switch
    {
        "大運" => "大運切替",
        "年運" => null,
        "月運" => e.Detail.Contains(voidLabel, StringComparison.Ordinal) ? "月運天中殺" : null,
        "律音納音" => "転機日",
        "天中殺" when e.Title.Contains("二重天中殺の始まり", StringComparison.Ordinal) => "二重天中殺開始",
        "天中殺" when e.Title.Contains("入る", StringComparison.Ordinal) => "年運天中殺入り",
        "天中殺" when e.Title.Contains("明ける", StringComparison.Ordinal)
                     && !e.Title.Contains("二重", StringComparison.Ordinal) => "年運天中殺明け",
        _ => "転機日",
    };

    // 生年月日から「今日以降の直近の誕生日」。月の日数を超える日（平年の 2/29 など）はその月の末日にする。
    private static DateOnly NextBirthday(DateOnly birthDate, DateOnly today)
    {
        // Clamps the day to the month's length, so a 2/29 birthday becomes 2/28 in 2025.
        static int Day(int year, int month, int day) => Math.Min(day, DateTime.DaysInMonth(year, month));

        var candidate = new DateOnly(today.Year, birthDate.Month, Day(today.Year, birthDate.Month, birthDate.Day));
        // A birthday that has already passed this year moves to next year and is clamped again for
        // that year, so 2/29 seen from 2027-03-01 becomes 2028-02-29.
        if (candidate < today)
            candidate = new DateOnly(today.Year + 1, birthDate.Month, Day(today.Year + 1, birthDate.Month, birthDate.Day));
        return candidate;
    }
}
