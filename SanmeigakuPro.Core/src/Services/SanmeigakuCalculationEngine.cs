/*
 * Turns a birth date and a set of rule choices into a full chart record. Calculate fixes the year
 * and month pillars by checking the birth date, at a set time of day, against solar term starts
 * from the injected provider. It takes the day pillar from a Julian day number, then derives
 * hidden stems, body stars, void branches, element scores and luck cycles. The partial record then
 * goes to the analysis classes in two passes. The annual, monthly and range builders reuse a
 * finished chart's day stem and void branches, and warnings record each case where an unknown
 * birth time could change a pillar.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

public sealed class SanmeigakuCalculationEngine : ISanmeigakuCalculationEngine
{
    /// <summary>
    /// Every solar term start comes from this provider, and so does the master version stamped on
    /// each result.
    /// </summary>
    private readonly ISolarTermProvider _solarTerms;

    public SanmeigakuCalculationEngine(ISolarTermProvider solarTerms)
    {
        _solarTerms = solarTerms;
    }

    public ChartResult Calculate(BirthProfile profile, CalculationProfile calc, int? baseYear = null)
    {
        var warnings = new List<string>();
        var birth = profile.BirthDate;
        // The birth date is compared at 23:59:59 or at noon, by mode, so a term that begins on the
        // birth day counts as started only if it starts before that time.
        var boundary = calc.MonthBoundary == MonthBoundaryMode.SetsuDayNew
            ? birth.ToDateTime(new TimeOnly(23, 59, 59))
            : birth.ToDateTime(new TimeOnly(12, 0, 0));

        var calcYear = birth.Year;
        var risshun = _solarTerms.FindRisshun(birth.Year);
        // A birth before Risshun belongs to the previous solar year; calcYear always follows this
        // rule, whatever year boundary is chosen.
        if (boundary < risshun.StartJst) calcYear = birth.Year - 1;

        int yearForPillar;
        if (calc.YearBoundary == YearBoundaryMode.Risshun)
        {
            yearForPillar = calcYear;
            if (birth == DateOnly.FromDateTime(risshun.StartJst))
                warnings.Add($"立春当日（{risshun.StartJst:M月d日 H:mm}節入り）の生まれです。出生時刻によって年柱が変わる可能性があります（時刻不明のため{calc.DisplayName}の規約で判定）。");
        }
        else if (calc.YearBoundary == YearBoundaryMode.Touji)
        {
            // Under the solstice rule the pillar year moves to the next year once the boundary
            // time reaches the winter solstice of the birth year.
            yearForPillar = birth.Year;
            var touji = _solarTerms.FindWinterSolstice(birth.Year);
            if (boundary >= touji) yearForPillar = birth.Year + 1;
            if (birth == DateOnly.FromDateTime(touji))
                warnings.Add($"冬至当日（{touji:M月d日 H:mm}）の生まれです。出生時刻によって年柱が変わる可能性があります（時刻不明のため{calc.DisplayName}の規約で判定）。");
        }
        else
        {
            yearForPillar = birth.Year;
        }

        // Maps a year to a one-based index from 1 to 60; for example 2024 gives Mod(2020, 60) + 1
        // = 41.
        var yearPillar = Sexagenary.PillarFromIndex(Sexagenary.Mod(yearForPillar - 4, 60) + 1);
        // Under the solstice rule the month stem is still taken from the Risshun-based year, so a
        // birth in late December gets the next year's pillar but the current year's month stems.
        var yearPillarForMonth = calc.YearBoundary == YearBoundaryMode.Touji
            ? Sexagenary.PillarFromIndex(Sexagenary.Mod(calcYear - 4, 60) + 1)
            : yearPillar;

        // The term in force at the boundary gives the month branch, and the next term is needed
        // for forward luck cycles and the same-day warning.
        var previousTerm = _solarTerms.FindPreviousOrEqual(boundary);
        var nextTerm = _solarTerms.FindNext(boundary);

        // The month stem depends on the year stem and on the solar month number, which is passed
        // one-based.
        var monthStem = Sexagenary.MonthStem(yearPillarForMonth.Stem, previousTerm.SolarMonthIndex + 1);
        var monthPillar = new Pillar(Sexagenary.PillarIndex(monthStem, previousTerm.MonthBranch), monthStem, previousTerm.MonthBranch);
        // A birth on the start date of either surrounding term could fall in the other month if
        // the hour were known.
        if (birth == DateOnly.FromDateTime(previousTerm.StartJst) || birth == DateOnly.FromDateTime(nextTerm.StartJst))
            warnings.Add("節入り当日の生まれです。出生時刻によって月柱（および蔵干）が変わる可能性があります。");

        var dayPillar = DayPillar(birth);
        // Days from the start date of the current term to the birth date, never below zero; this
        // picks among hidden stems when the mode is not main-stem-only.
        var daysAfterSetsu = Math.Max(0, (int)(birth.ToDateTime(TimeOnly.MinValue) - previousTerm.StartJst.Date).TotalDays);
        var tenchusatsuBranches = Sexagenary.TenchusatsuBranches(dayPillar.Index);

        // The selected hidden stem is either the branch's main stem or one chosen by days since
        // the term started.
        string SelectHidden(string branch) => calc.HiddenStem == HiddenStemMode.HonkiOnly
            ? Sexagenary.MainHiddenStem(branch)
            : Sexagenary.HiddenStemByDays(branch, daysAfterSetsu, calc.HiddenStem);

        // Each pillar detail bundles the full hidden stem list, the one selected stem and whether
        // its branch is one of the void branches.
        PillarDetail Detail(string position, Pillar pillar) => new(
            position, pillar,
            Sexagenary.HiddenStems(pillar.Branch, calc.HiddenStem),
            SelectHidden(pillar.Branch),
            Sexagenary.IsTenchusatsuBranch(tenchusatsuBranches, pillar.Branch));

        var year = Detail("年柱", yearPillar);
        var month = Detail("月柱", monthPillar);
        var day = Detail("日柱", dayPillar);

        // 人体星図: 頭=年干, 胸=月支蔵干, 腹=月干（左右は適用設定で切替）
        var dayStem = dayPillar.Stem;
        // Every body star is the relation between the day stem and some other stem; the chest uses
        // the month branch's selected hidden stem, and that star is also reported as the life
        // star.
        var chestHidden = month.SelectedHiddenStem;
        var chestStarName = ShuseiCatalog.Star(dayStem, chestHidden);
        var rightHidden = day.SelectedHiddenStem;
        var leftHidden = year.SelectedHiddenStem;
        var jintai = new List<JintaiStar>
        {
            new("頭", ShuseiCatalog.Star(dayStem, yearPillar.Stem), "年干", Sexagenary.StemElement(yearPillar.Stem)),
            new("胸", chestStarName, $"月支蔵干（元命・{chestHidden}）", Sexagenary.StemElement(chestHidden)),
            new("腹", ShuseiCatalog.Star(dayStem, monthPillar.Stem), "月干", Sexagenary.StemElement(monthPillar.Stem)),
        };
        // The layout mode only swaps which hand gets the year hidden stem and which gets the day
        // hidden stem; head, chest and belly are fixed.
        if (calc.JintaiLayout == JintaiLayoutMode.TakaoStandard)
        {
            jintai.Add(new("左手", ShuseiCatalog.Star(dayStem, leftHidden), $"年支蔵干（{leftHidden}）", Sexagenary.StemElement(leftHidden)));
            jintai.Add(new("右手", ShuseiCatalog.Star(dayStem, rightHidden), $"日支蔵干（{rightHidden}）", Sexagenary.StemElement(rightHidden)));
        }
        else
        {
            jintai.Add(new("左手", ShuseiCatalog.Star(dayStem, rightHidden), $"日支蔵干（{rightHidden}）", Sexagenary.StemElement(rightHidden)));
            jintai.Add(new("右手", ShuseiCatalog.Star(dayStem, leftHidden), $"年支蔵干（{leftHidden}）", Sexagenary.StemElement(leftHidden)));
        }

        // 年支=左肩(初年)／月支=左足(中年)／日支=右足(晩年)
        var jusei = new List<JuseiEntry>();
        foreach (var (label, bodyPosition, branch) in new[]
                 {
                     ("初年期", "左肩", yearPillar.Branch),
                     ("中年期", "左足", monthPillar.Branch),
                     ("晩年期", "右足", dayPillar.Branch),
                 })
        {
            // Each of the three branches is rated against the day stem, giving a name, an energy
            // value and a stage.
            var (name, energy, stage) = JuseiCatalog.Star(dayStem, branch);
            jusei.Add(new JuseiEntry(label, bodyPosition, name, branch, energy, stage));
        }
        // The total energy of the three branch stars is stored with the chart.
        var juseiEnergySum = jusei.Sum(j => j.Energy);

        // Without baseYear the local clock picks the year, so pass it for results that repeat.
        var currentYear = baseYear ?? DateTime.Now.Year;

        // 天中殺
        var tenchusatsu = new TenchusatsuInfo(
            tenchusatsuBranches,
            TenchusatsuCatalog.GroupName(tenchusatsuBranches),
            TenchusatsuCatalog.Summary(tenchusatsuBranches),
            TenchusatsuCatalog.UpcomingYears(tenchusatsuBranches, currentYear, 4));

        var isou = IsouAnalyzer.Analyze(yearPillar, monthPillar, dayPillar);

        var nayin = NayinRichinAnalyzer.Analyze(yearPillar, monthPillar, dayPillar);

        // 五行: 干=1.0／支=1.0／蔵干=0.5
        var element = Sexagenary.Elements.ToDictionary(e => e, _ => 0.0);
        // Every element starts at zero; three stems and three branches add 1.0 each and three
        // hidden stems add 0.5 each, so the scores always total 7.5.
        foreach (var stem in new[] { yearPillar.Stem, monthPillar.Stem, dayPillar.Stem })
            element[Sexagenary.StemElement(stem)] += 1.0;
        foreach (var branch in new[] { yearPillar.Branch, monthPillar.Branch, dayPillar.Branch })
            element[Sexagenary.BranchElement(branch)] += 1.0;
        // These are the year, month and day selected hidden stems, whichever hand layout is
        // chosen.
        foreach (var hidden in new[] { leftHidden, chestHidden, rightHidden })
            element[Sexagenary.StemElement(hidden)] += 0.5;

        // The protective stem assessment is null when the mode is off.
        var shugojin = calc.Shugojin == ShugojinMode.ChokoReference ? ShugojinAnalyzer.Assess(dayStem, monthPillar.Branch, element) : null;

        // 大運
        var (luckCycles, luckStartDescription) = BuildLuckCycles(profile, calc, yearPillar, monthPillar, dayPillar, previousTerm, nextTerm, birth, tenchusatsuBranches, warnings);

        // 年運（12年分）
        var annualFortunes = BuildAnnualFortunes(profile, dayStem, tenchusatsuBranches, currentYear);

        // BuildLuckCycles counts any gender other than Female as male, and this warning says so.
        if (profile.Gender == FortuneKit.Domain.Gender.Unknown)
            warnings.Add("性別が未指定のため、大運の順逆は男性（陽男順行）の規約で計算しています。");

        // Fields left empty here are filled by the two with-expressions below; Kokusen comes
        // straight from the body stars.
        var result = new ChartResult(
            profile, calc, year, month, day,
            Genmei: chestStarName,
            GenmeiStem: chestHidden,
            JintaiStars: jintai,
            JuseiEntries: jusei,
            EnergyTotal: juseiEnergySum,
            Tenchusatsu: tenchusatsu,
            IsouHits: isou,
            NayinRichin: nayin,
            Shugojin: shugojin,
            ElementScores: element,
            LuckCycles: luckCycles,
            AnnualFortunes: annualFortunes,
            LuckStartNote: luckStartDescription,
            Warnings: warnings,
            MasterVersion: _solarTerms.MasterVersion,
            AbnormalKanshi: Array.Empty<AbnormalKanshiHit>(),
            ShukumeiChusatsu: new ShukumeiChusatsuInfo(
                Array.Empty<string>(), "", Array.Empty<ShukumeiChusatsuEntry>(),
                false, "", false, "", false, "", false, ""),
            Honnou: new HonnouBalance(Array.Empty<HonnouRow>(), Array.Empty<string>(), Array.Empty<string>(), ""),
            KaiunGuide: new KaiunGuide("", "", "", "", "", "", ""),
            Koun: new KounTimeline(Array.Empty<KounYear>(), "", ""),
            Rokushin: new RokushinResult(Array.Empty<RokushinEntry>(), ""),
            Aptitude: new AptitudeResult("", "", "", Array.Empty<string>(), "", ""),
            Health: new HealthResult("", "", "", "", "", ""),
            ShenStrength: new ShenStrength("", 0, 0, 0, 0, Array.Empty<JuseiStrengthRow>(), ""),
            DestinyScale: new DestinyScale(0, "", "", "", "", Array.Empty<int>()),
            SpecialPattern: new SpecialPattern(Array.Empty<SpecialPatternHit>(), false, ""),
            Kokusen: KokusenAnalyzer.Analyze(jintai));

        // The first pass reads only the base chart, so the second pass must run after it and get
        // the advanced record.
        var advanced = result with
        {
            AbnormalKanshi = AdvancedAnalysis.FindAbnormalKanshi(result),
            ShukumeiChusatsu = AdvancedAnalysis.BuildShukumeiChusatsu(result),
            Honnou = AdvancedAnalysis.AnalyzeHonnou(result),
            KaiunGuide = AdvancedAnalysis.BuildKaiunGuide(result),
        };

        // These builders get advanced, which already carries the abnormal pillars, chusatsu,
        // instinct balance and guide from the first pass.
        return advanced with
        {
            Koun = LifeReadingAnalysis.BuildKounTimeline(advanced, currentYear, 12),
            Rokushin = LifeReadingAnalysis.BuildRokushin(advanced),
            Aptitude = LifeReadingAnalysis.BuildAptitude(advanced),
            Health = LifeReadingAnalysis.BuildHealth(advanced),
            ShenStrength = MeishikiStructureAnalysis.BuildShenStrength(advanced),
            DestinyScale = MeishikiStructureAnalysis.BuildDestinyScale(advanced),
            SpecialPattern = MeishikiStructureAnalysis.BuildSpecialPattern(advanced)
        };
    }

    public IReadOnlyList<AnnualFortune> BuildAnnualFortuneRange(ChartResult chart, int fromYear, int years)
    {
        var list = new List<AnnualFortune>();
        // The span is held to 1 to 120 years, so zero or negative input still gives one year.
        var n = Math.Clamp(years, 1, 120);
        for (var i = 0; i < n; i++)
        {
            var y = fromYear + i;
            var p = Sexagenary.PillarFromIndex(Sexagenary.Mod(y - 4, 60) + 1);
            var isVoid = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, p.Branch);
            var (juseiName, juseiEnergy, _) = JuseiCatalog.Star(chart.DayStem, p.Branch);
            // The age is the year minus the birth year, floored at zero for years before birth.
            list.Add(new AnnualFortune(
                y,
                Math.Max(0, y - chart.Input.BirthDate.Year),
                p,
                ShuseiCatalog.Star(chart.DayStem, p.Stem),
                juseiName,
                juseiEnergy,
                isVoid,
                isVoid ? $"{chart.Profile.VoidLabel}の年" : ""));
        }
        return list;
    }

    private (IReadOnlyList<LuckCycle> cycles, string startDescription) BuildLuckCycles(
        BirthProfile profile, CalculationProfile calc, Pillar yearPillar, Pillar monthPillar, Pillar dayPillar,
        SetsuTerm previousTerm, SetsuTerm nextTerm, DateOnly birth, string tenchusatsuBranches, List<string> warnings)
    {
        // Only Female counts as female; Unspecified and every other value count as male.
        var male = profile.Gender != FortuneKit.Domain.Gender.Female; // 未指定は男性扱い
        var yangYear = Sexagenary.IsYangStem(yearPillar.Stem);
        // In the yang-male-forward mode the cycle runs forward when a yang year meets a male or a
        // yin year meets a female; the other mode reverses this.
        var forward = calc.LuckDirection == LuckDirectionMode.YangMaleForward
            ? yangYear == male
            : yangYear != male;

        int days;
        if (!forward)
        {
            // Backward cycles count days from the start date of the term in force to the birth
            // date; forward cycles count days from the birth to the next term's start date.
            days = Math.Max(0, birth.DayNumber - DateOnly.FromDateTime(previousTerm.StartJst.Date).DayNumber);
        }
        else
        {
            days = Math.Max(0, DateOnly.FromDateTime(nextTerm.StartJst.Date).DayNumber - birth.DayNumber);
        }

        // The day count is divided by three, then rounded as set; for example 14 days gives 4.67,
        // so ceiling gives 5, floor gives 4 and the default midpoint-away rounding gives 5.
        var rawStart = days / 3.0;
        var startAge = calc.LuckStart switch
        {
            LuckStartMode.DaysDiv3Ceil => (int)Math.Ceiling(rawStart),
            LuckStartMode.DaysDiv3Floor => (int)Math.Floor(rawStart),
            _ => (int)Math.Round(rawStart, MidpointRounding.AwayFromZero),
        };
        // The start age is held to 1 to 10, so 0 days gives age 1 and 31 days gives 10.
        startAge = Math.Clamp(startAge, 1, 10);

        var cycles = new List<LuckCycle>();
        for (var i = 0; i < 10; i++)
        {
            var offset = forward ? i + 1 : -(i + 1);
            // Each cycle moves one more step from the month pillar; the index minus one plus the
            // offset is wrapped by Mod and made one-based again, so a step past either end of the
            // sixty-pillar cycle comes round to the other end.
            var p = Sexagenary.PillarFromIndex(Sexagenary.Mod(monthPillar.Index - 1 + offset, 60) + 1);
            var isVoid = Sexagenary.IsTenchusatsuBranch(tenchusatsuBranches, p.Branch);
            var (juseiName, juseiEnergy, _) = JuseiCatalog.Star(dayPillar.Stem, p.Branch);
            var warning = new List<string>();
            if (isVoid) warning.Add("天中殺の大運（新規拡大より整理・充電に向く期間）");
            // With the luck scope on, each cycle branch is checked against the three natal pillars
            // and every hit is added to the cycle's note.
            if (calc.IsouScope == IsouScopeMode.WithLuck)
                foreach (var hit in IsouAnalyzer.AnalyzeAgainst(yearPillar, monthPillar, dayPillar, "大運支", p.Branch))
                    warning.Add($"{hit.Kind}: {hit.Members}");
            // Cycles span ten years each from the start age; for example a start age of 3 gives
            // ages 3 to 12, then 13 to 22, and the start year is the birth year plus that age.
            var fromAge = startAge + i * 10;
            cycles.Add(new LuckCycle(
                i + 1, fromAge, fromAge + 9,
                birth.Year + fromAge,
                p,
                ShuseiCatalog.Star(dayPillar.Stem, p.Stem),
                juseiName,
                juseiEnergy,
                isVoid,
                string.Join("／", warning)));
        }

        var dir = forward ? "順行" : "逆行";
        // The text records the start age, direction, day count and rounding label used.
        var desc = $"立運{startAge}歳（{dir}・節入りまで{days}日÷3・{LuckStartLabel(calc.LuckStart)}）";
        return (cycles, desc);
    }

    private static string LuckStartLabel(LuckStartMode mode) => mode switch
    {
        LuckStartMode.DaysDiv3Ceil => "切り上げ",
        LuckStartMode.DaysDiv3Floor => "切り捨て",
        _ => "四捨五入",
    };

    private static IReadOnlyList<AnnualFortune> BuildAnnualFortunes(BirthProfile profile, string dayStem, string tenchusatsuBranches, int fromYear)
    {
        var list = new List<AnnualFortune>();
        // Exactly twelve years from fromYear, with the same pillar and star rules as
        // BuildAnnualFortuneRange but a fixed void note.
        for (var i = 0; i < 12; i++)
        {
            var y = fromYear + i;
            var p = Sexagenary.PillarFromIndex(Sexagenary.Mod(y - 4, 60) + 1);
            var (juseiName, juseiEnergy, _) = JuseiCatalog.Star(dayStem, p.Branch);
            var isVoid = Sexagenary.IsTenchusatsuBranch(tenchusatsuBranches, p.Branch);
            list.Add(new AnnualFortune(
                y, Math.Max(0, y - profile.BirthDate.Year), p,
                ShuseiCatalog.Star(dayStem, p.Stem),
                juseiName,
                juseiEnergy,
                isVoid, isVoid ? "年運天中殺（現状維持・学びに向く年）" : ""));
        }
        return list;
    }

    public IReadOnlyList<MonthlyFortuneRow> BuildMonthlyFortunes(ChartResult chart, int year)
    {
        var list = new List<MonthlyFortuneRow>();
        // The sequence starts at the Risshun of the year, so twelve rows cover one solar year
        // running into the next calendar year.
        var risshun = _solarTerms.FindRisshun(year);
        var yearPillar = Sexagenary.PillarFromIndex(Sexagenary.Mod(year - 4, 60) + 1);

        // Every month's stem comes from the same year pillar, including terms that start in the
        // next calendar January.
        var term = risshun;
        for (var i = 0; i < 12; i++)
        {
            var monthStem = Sexagenary.MonthStem(yearPillar.Stem, term.SolarMonthIndex + 1);
            var pillar = new Pillar(Sexagenary.PillarIndex(monthStem, term.MonthBranch), monthStem, term.MonthBranch);
            var isVoid = Sexagenary.IsTenchusatsuBranch(chart.Tenchusatsu.GroupBranches, term.MonthBranch);
            var (juseiName, juseiEnergy, _) = JuseiCatalog.Star(chart.DayStem, term.MonthBranch);
            // The row's year comes from the term's start, so the last terms carry the next
            // calendar year.
            list.Add(new MonthlyFortuneRow(
                term.StartJst.Year,
                $"{term.TermName}（{term.StartJst:M/d}〜）",
                term.TermName,
                pillar,
                ShuseiCatalog.Star(chart.DayStem, monthStem),
                juseiName,
                juseiEnergy,
                isVoid,
                isVoid ? "月運天中殺" : ""));
            // The search starts one day after the current term's start so that the term found is a
            // later one and the loop does not stay in place.
            term = _solarTerms.FindNext(term.StartJst.AddDays(1));
        }
        return list;
    }

    public static Pillar YearPillarOf(int solarYear) => Sexagenary.PillarFromIndex(Sexagenary.Mod(solarYear - 4, 60) + 1);

    /// <summary>
    /// The Julian day number plus 49 is wrapped into a one-based index; for example 2000-01-01 has
    /// number 2451545, giving Mod(2451594, 60) + 1 = 55.
    /// </summary>
    public static Pillar DayPillar(DateOnly date) => Sexagenary.PillarFromIndex(Sexagenary.Mod(JulianDayNumber(date) + 49, 60) + 1);

    private static int JulianDayNumber(DateOnly date)
    {
        // This is the standard integer formula from Gregorian date to Julian day number, with
        // March as month zero; for 2000-01-01 it gives a = 1, y = 6799, m = 10 and a result of
        // 2451545.
        var a = (14 - date.Month) / 12;
        var y = date.Year + 4800 - a;
        var m = date.Month + 12 * a - 3;
        return date.Day + (153 * m + 2) / 5 + 365 * y + y / 4 - y / 100 + y / 400 - 32045;
    }
}
