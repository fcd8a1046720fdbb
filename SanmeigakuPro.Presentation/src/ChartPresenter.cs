/*
 * Builds every display string, table row and chart point for one reading from a ChartResult plus a
 * separately supplied list of monthly fortune rows. All work happens once in the constructor and
 * is exposed through get-only properties, so a presenter is a fixed snapshot; only CurrentLuckRow
 * and CurrentAnnualRow are evaluated on each access. Chart is assigned first because the private
 * Find and FindJusei helpers read it. The "current" flags compare against the local clock's year,
 * read while the constructor runs. The records at the end are the immutable shapes the views bind
 * to.
 */
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// Core の <see cref="ChartResult"/> を、画面表示用の文字列・行に整形するプレゼンター。
/// </summary>
public sealed class ChartPresenter
{
    /// <summary>
    /// Fills every property in one pass. It throws InvalidOperationException, through Find or
    /// FindJusei, when the chart lacks one of the expected body positions or periods.
    /// </summary>
    public ChartPresenter(ChartResult chart, IReadOnlyList<MonthlyFortuneRow> monthlyFortunes)
    {
        // Must stay first: Find and FindJusei read Chart, so any lookup before this line would hit
        // a null reference.
        Chart = chart;

        var input = chart.Input;
        HeaderLine = $"{input.DisplayName} 様（{input.BirthDate:yyyy/MM/dd}・{GenderLabel(input.Gender)}）";
        DayStemLabel = $"日干 {chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}の{Sexagenary.StemPolarity(chart.DayStem)}）";
        // A chart whose void group has no name shows an empty label instead of null.
        TenchusatsuLabel = chart.Tenchusatsu.GroupName ?? "";
        // The energy total is shown only when the rule profile asks for numbers; otherwise the
        // label is empty, not hidden.
        EnergyLabel = chart.Profile.EnergyDisplay == EnergyDisplayMode.Show
            ? $"エネルギー {chart.EnergyTotal} 点"
            : "";
        GenmeiLabel = $"元命 {chart.Genmei}（{chart.GenmeiStem}）";
        RuleSetLabel = chart.Profile.DisplayName;
        MasterVersion = chart.MasterVersion;
        LuckStartNote = chart.LuckStartNote;
        WarningsText = string.Join("\n", chart.Warnings);

        // Hidden stems become one slash-separated cell such as "A(x)/B(y)". The profile's void
        // label tags only the pillars whose branch is void. Pillar.Index is carried along so the
        // row can derive its colour indices.
        PillarRows = chart.Pillars.Select(p => new PillarRow(
            p.Position, p.Pillar.Stem, p.Pillar.Branch, p.SelectedHiddenStem,
            string.Join("/", p.HiddenStems.Select(h => $"{h.Stem}({h.Kind})")),
            p.IsTenchusatsuBranch ? chart.Profile.VoidLabel : "",
            p.Pillar.Index)).ToArray();

        // Each lookup takes the first entry whose name matches exactly, so these five positions
        // and the three periods below must exist in the chart.
        Head = Find("頭"); Chest = Find("胸"); Belly = Find("腹"); LeftHand = Find("左手"); RightHand = Find("右手");
        EarlyJusei = FindJusei("初年期"); MiddleJusei = FindJusei("中年期"); LateJusei = FindJusei("晩年期");

        TenchusatsuSummary = $"{chart.Tenchusatsu.Summary}。";
        // An empty list shows a dash. Otherwise the years are joined with the year suffix and a
        // separator, so years a and b become "a年・b年".
        TenchusatsuYears = chart.Tenchusatsu.UpcomingYears.Count == 0 ? "—" : string.Join("年・", chart.Tenchusatsu.UpcomingYears) + "年";
        // Relation hits come first, then the nayin entries, and each keeps its source order.
        IsouRows = chart.IsouHits.Select(h => new IsouRow(h.Kind, h.Members, h.Note))
            .Concat(chart.NayinRichin.Select(h => new IsouRow(h.Kind, h.Members, h.Note)))
            .ToArray();
        // A null guardian-deity result means the active school does not show one, and a fixed
        // sentence replaces it.
        ShugojinText = chart.Shugojin?.Detail ?? "この流派では守護神を表示しません。";

        AbnormalRows = chart.AbnormalKanshi.Select(a => new AbnormalRow(a.Position, a.Kanji, a.Meaning)).ToArray();
        HasAbnormalKanshi = AbnormalRows.Count > 0;
        AbnormalSummary = HasAbnormalKanshi
            ? $"異常干支を{AbnormalRows.Count}箇所持ちます。人と違うスケール・感性の現れです。"
            : "命式に異常干支はありません（標準的な干支構成）。";

        ShukumeiChusatsuText = chart.ShukumeiChusatsu.Summary;
        ShukumeiChusatsuEntries = chart.ShukumeiChusatsu.Entries
            .Select(e => new ShukumeiChusatsuEntryRow(e.Pillar, e.Label, e.Theme))
            .ToArray();
        IsNijuChusatsu = chart.ShukumeiChusatsu.IsNijuChusatsu;
        HasNichizaChusatsu = chart.ShukumeiChusatsu.HasNichizaChusatsu;

        // The divisor is the largest count, never below 1, so an empty or all-zero list cannot
        // divide by zero. With counts 2 and 4 the bars are 100 and 200 wide; a count of 0 reads as
        // a dash with a zero-width bar.
        int honMax = Math.Max(1, chart.Honnou.Rows.Count == 0 ? 1 : chart.Honnou.Rows.Max(r => r.Count));
        HonnouRows = chart.Honnou.Rows
            .Select(r => new HonnouViewRow(r.Group, r.Count == 0 ? "—" : $"{r.Count}", Math.Round(r.Count / (double)honMax * 200)))
            .ToArray();
        HonnouSummary = chart.Honnou.Summary;

        var kaiun = chart.KaiunGuide;
        KaiunElement = kaiun.Element;
        KaiunColors = kaiun.Colors;
        KaiunDirection = kaiun.Direction;
        KaiunSeason = kaiun.Season;
        KaiunGoodKanshi = kaiun.GoodKanshi;
        KaiunAction = kaiun.Action;
        KaiunBasis = kaiun.Basis;

        // The divisor is at least 1, so small or zero scores stay proportional without dividing by
        // zero. Scores 3 and 6 give widths 110 and 220.
        double max = Math.Max(1, chart.ElementScores.Values.Max());
        ElementRows = chart.ElementScores
            .Select(kv => new ElementRow(kv.Key, kv.Value, Math.Round(kv.Value / max * 220)))
            .ToArray();

        // Age here is a plain calendar-year difference that ignores month and day, clamped at 0.
        // Someone born in December counts as 1 in the January after their birth year.
        int age = Math.Max(0, DateTime.Now.Year - input.BirthDate.Year);
        // A cycle is current when the age falls inside its range, with both ends inclusive. If two
        // ranges share an end age, both rows are flagged, and CurrentLuckRow takes the first of
        // them.
        LuckRows = chart.LuckCycles.Select(l => new LuckRow(
            $"{l.StartAge}〜{l.EndAge}歳",
            l.Pillar.Kanji,
            l.Shusei,
            l.Jusei,
            chart.Profile.EnergyDisplay == EnergyDisplayMode.Show ? $"{l.JuseiEnergy}点" : "—",
            l.IsTenchusatsu ? $"{chart.Profile.VoidLabel}（{l.Note}）" : l.Note,
            age >= l.StartAge && age <= l.EndAge)).ToArray();

        int thisYear = DateTime.Now.Year;
        AnnualRows = chart.AnnualFortunes.Select(a => new AnnualRow(
            $"{a.Year}年", $"{a.Age}歳", a.Pillar.Kanji, a.Shusei, a.Jusei, a.Note, a.Year == thisYear)).ToArray();

        // Monthly rows come from the constructor argument, not from the chart, so their length
        // follows whatever list the caller passes.
        MonthlyRows = monthlyFortunes.Select(m => new MonthlyRow(
            m.TermLabel, m.Pillar.Kanji, m.Shusei, m.Jusei, m.Note)).ToArray();

        // These points reuse the same age and inclusive range test as LuckRows, so the highlighted
        // curve point matches the highlighted table row.
        LuckCurve = chart.LuckCycles.Select(l => new LuckCurvePoint(
            $"{l.StartAge}-{l.EndAge}", l.Jusei, l.JuseiEnergy, l.IsTenchusatsu, age >= l.StartAge && age <= l.EndAge)).ToArray();

        AnnualCurve = chart.AnnualFortunes.Select(a => new LuckCurvePoint(
            $"{a.Year}", a.Jusei, a.JuseiEnergy, a.IsTenchusatsu, a.Year == DateTime.Now.Year)).ToArray();

        // Monthly points are never marked current.
        MonthlyCurve = monthlyFortunes.Select(m => new LuckCurvePoint(
            m.TermName, m.Jusei, m.JuseiEnergy, m.IsTenchusatsu, false)).ToArray();

        // DefaultIfEmpty plus the 0.1 floor keep the divisor positive even for an empty score map.
        // One point is made per entry of Sexagenary.Elements, in that order, and missing elements
        // score 0. Scores 2 and 4 normalise to 0.5 and 1.0.
        var elemMax = Math.Max(0.1, chart.ElementScores.Values.DefaultIfEmpty(0).Max());
        ElementRadar = Sexagenary.Elements.Select(e => new ElementRadarPoint(
            e, chart.ElementScores.GetValueOrDefault(e), chart.ElementScores.GetValueOrDefault(e) / elemMax)).ToArray();

        // Relations are joined with a full-width slash, and a year with none shows a dash.
        KounRows = chart.Koun.Years.Select(k => new KounRow(
            $"{k.Year}年", $"{k.Age}歳", k.Kanji, k.Jusei,
            k.Relations.Count == 0 ? "—" : string.Join("／", k.Relations),
            k.Headline, k.IsTenchusatsu, k.Year == DateTime.Now.Year)).ToArray();
        KounLuckNote = chart.Koun.LuckChusatsuNote;
        KounSummary = chart.Koun.Summary;

        RokushinRows = chart.Rokushin.Entries.Select(r => new RokushinViewRow(
            r.Relative, r.Position, r.Star, r.Reading)).ToArray();
        RokushinSummary = chart.Rokushin.Summary;

        // This reading is computed here from the chart rather than read from a stored field, so it
        // costs one call per presenter.
        var shinkan = LifeReadingAnalysis.BuildShinkan(chart);
        ShinkanRows = shinkan.Entries.Select(e => new ShinkanViewRow(
            e.Relative, $"{e.PrimaryStar}（{e.PrimaryStem}）", e.Method, $"{e.ResolvedStar}（{e.ResolvedStem}）",
            e.Location, e.Reading)).ToArray();
        ShinkanSummary = shinkan.Summary;
        ShinkanDisclaimer = shinkan.Disclaimer;

        // An empty field list shows a dash rather than an empty cell.
        AptitudeFields = chart.Aptitude.Fields.Count == 0 ? "—" : string.Join("／", chart.Aptitude.Fields);
        AptitudeWorkStyle = chart.Aptitude.WorkStyle;
        AptitudeSummary = chart.Aptitude.Summary;
        AptitudeCenter = chart.Aptitude.CenterStar;
        AptitudeSocial = chart.Aptitude.SocialStar;

        HealthWeak = $"{chart.Health.WeakElement}（{chart.Health.WeakOrgan}）";
        HealthStrong = $"{chart.Health.StrongElement}（{chart.Health.StrongOrgan}）";
        HealthCare = chart.Health.Care;
        HealthSummary = chart.Health.Summary;

        var shen = chart.ShenStrength;
        ShenVerdict = shen.Verdict;
        ShenBalance = $"身強の星 {shen.StrongCount}／身中の星 {shen.MiddleCount}／身弱の星 {shen.WeakCount}　・　三従星の合計 {shen.EnergyTotal}点";
        ShenSummary = shen.Summary;
        // The bar width is Energy / 12 × 180, so energy 6 gives 90 and 12 gives 180. Values above
        // 12 draw wider than 180.
        ShenRoles = shen.Rows.Select(r => new ElementRoleViewRow(
            r.Period, $"{r.Star}（{r.Class}）", r.Energy.ToString(), Math.Round(r.Energy / 12.0 * 180))).ToArray();

        var scale = chart.DestinyScale;
        ScaleLabel = $"{scale.ScaleLabel}（天将星 {scale.TenshoCount} 個）";
        ScaleNote = scale.ScaleNote;
        CurveType = scale.CurveType;
        CurveNote = scale.CurveNote;

        SpecialPatternRows = chart.SpecialPattern.Hits.Select(h => new SpecialPatternViewRow(h.Name, h.Detail)).ToArray();
        HasSpecialPattern = chart.SpecialPattern.IsSpecial;
        SpecialPatternSummary = chart.SpecialPattern.Summary;

        // Every line carries the same fixed explanatory note; only the two endpoints and the
        // element pair differ.
        KokusenRows = chart.Kokusen.Select(k => new KokusenLineRow(
            $"{k.FromStar}（{k.FromPosition}）", $"{k.ToStar}（{k.ToPosition}）",
            $"{k.FromElement}剋{k.ToElement}",
            "その2つの面の間に緊張・葛藤が生まれやすいという、内面のエネルギーの偏りの目安です（断定的な吉凶ではありません）。")).ToArray();
        HasKokusen = KokusenRows.Count > 0;
        KokusenSummary = HasKokusen
            ? $"人体星図の主星間に剋線が{KokusenRows.Count}本あります。相剋の力がどこにかかっているかを示す、内面のエネルギーの流れの目安です。"
            : "人体星図の主星間に剋線はありません（相剋のペアが無い配置）。星同士の関係が円滑で、内面の摩擦が少ないタイプです。";

        // Counts only the relation hits whose Kind is one of these branch relations. Other kinds
        // in IsouHits and all nayin entries are left out, so the count can be lower than the
        // number of IsouRows.
        int cosmicEstablished = chart.IsouHits.Count(h => h.Kind is "支合" or "支冲" or "正気半会" or "雑気半会" or "三合会局" or "刑" or "害" or "破");
        CosmicWheelSummary = cosmicEstablished > 0
            ? $"十二支の円環上に、支合・半会・三合・冲・刑・害・破のいずれかが{cosmicEstablished}本結ばれています。"
            : "十二支の円環上に成立している支合・半会・三合・冲・刑・害・破はありません。";

        // Each void luck cycle becomes a label such as "20〜29歳（…）", in the chart's cycle order.
        LuckTenchusatsuPeriods = chart.LuckCycles
            .Where(l => l.IsTenchusatsu)
            .Select(l => $"{l.StartAge}〜{l.EndAge}歳（{l.Pillar.Kanji}）")
            .ToArray();
        HasLuckTenchusatsu = LuckTenchusatsuPeriods.Count > 0;
    }

    /// <summary>
    /// The source chart is kept after construction because the lookup helpers read it.
    /// </summary>
    public ChartResult Chart { get; }

    public string HeaderLine { get; }
    public string DayStemLabel { get; }
    public string TenchusatsuLabel { get; }
    public string EnergyLabel { get; }
    public string GenmeiLabel { get; }
    public string RuleSetLabel { get; }
    public string MasterVersion { get; }
    public string LuckStartNote { get; }
    public string WarningsText { get; }

    public IReadOnlyList<PillarRow> PillarRows { get; }

    public JintaiStar Head { get; }
    public JintaiStar Chest { get; }
    public JintaiStar Belly { get; }
    public JintaiStar LeftHand { get; }
    public JintaiStar RightHand { get; }

    public JuseiEntry EarlyJusei { get; }
    public JuseiEntry MiddleJusei { get; }
    public JuseiEntry LateJusei { get; }

    public string TenchusatsuSummary { get; }
    public string TenchusatsuYears { get; }

    /// <summary>干合・支合など、発動した関係だけを並べたもの。</summary>
    public IReadOnlyList<IsouRow> IsouRows { get; }
    public string ShugojinText { get; }

    public IReadOnlyList<ElementRow> ElementRows { get; }

    /// <summary>異常干支の検知結果。</summary>
    public IReadOnlyList<AbnormalRow> AbnormalRows { get; }
    public bool HasAbnormalKanshi { get; }
    public string AbnormalSummary { get; }

    /// <summary>宿命中殺の所在。</summary>
    public string ShukumeiChusatsuText { get; }
    public IReadOnlyList<ShukumeiChusatsuEntryRow> ShukumeiChusatsuEntries { get; }
    public bool IsNijuChusatsu { get; }
    public bool HasNichizaChusatsu { get; }

    public IReadOnlyList<HonnouViewRow> HonnouRows { get; }
    public string HonnouSummary { get; }

    /// <summary>開運ガイド（ラッキーカラー・方角・季節など）。</summary>
    public string KaiunElement { get; }
    public string KaiunBasis { get; }
    public string KaiunColors { get; }
    public string KaiunDirection { get; }
    public string KaiunSeason { get; }
    public string KaiunGoodKanshi { get; }
    public string KaiunAction { get; }

    public IReadOnlyList<LuckRow> LuckRows { get; }

    /// <summary>
    /// Falls back to the first row when no cycle is current, and returns null only when there are
    /// no rows.
    /// </summary>
    public LuckRow? CurrentLuckRow => LuckRows.FirstOrDefault(l => l.IsCurrent) ?? LuckRows.FirstOrDefault();
    /// <summary>
    /// Uses the same fallback as CurrentLuckRow: the row for the current year, else the first row,
    /// else null.
    /// </summary>
    public AnnualRow? CurrentAnnualRow => AnnualRows.FirstOrDefault(a => a.IsCurrent) ?? AnnualRows.FirstOrDefault();
    public IReadOnlyList<LuckCurvePoint> LuckCurve { get; }
    public IReadOnlyList<LuckCurvePoint> AnnualCurve { get; }
    public IReadOnlyList<LuckCurvePoint> MonthlyCurve { get; }
    public IReadOnlyList<ElementRadarPoint> ElementRadar { get; }
    public IReadOnlyList<AnnualRow> AnnualRows { get; }
    public IReadOnlyList<MonthlyRow> MonthlyRows { get; }
    public IReadOnlyList<KounRow> KounRows { get; }
    public string KounLuckNote { get; }
    public string KounSummary { get; }
    public IReadOnlyList<RokushinViewRow> RokushinRows { get; }
    public string RokushinSummary { get; }
    public IReadOnlyList<ShinkanViewRow> ShinkanRows { get; }
    public string ShinkanSummary { get; }
    public string ShinkanDisclaimer { get; }
    public string AptitudeFields { get; }
    public string AptitudeWorkStyle { get; }
    public string AptitudeSummary { get; }
    public string AptitudeCenter { get; }
    public string AptitudeSocial { get; }
    public string HealthWeak { get; }
    public string HealthStrong { get; }
    public string HealthCare { get; }
    public string HealthSummary { get; }
    public string ShenVerdict { get; }
    public string ShenBalance { get; }
    public string ShenSummary { get; }
    public IReadOnlyList<ElementRoleViewRow> ShenRoles { get; }
    public string ScaleLabel { get; }
    public string ScaleNote { get; }
    public string CurveType { get; }
    public string CurveNote { get; }
    public IReadOnlyList<SpecialPatternViewRow> SpecialPatternRows { get; }
    public bool HasSpecialPattern { get; }
    public string SpecialPatternSummary { get; }
    public IReadOnlyList<KokusenLineRow> KokusenRows { get; }
    public bool HasKokusen { get; }
    public string KokusenSummary { get; }
    public string CosmicWheelSummary { get; }
    public IReadOnlyList<string> LuckTenchusatsuPeriods { get; }
    public bool HasLuckTenchusatsu { get; }

    /// <summary>
    /// First throws when no star has this exact position, which aborts construction.
    /// </summary>
    private JintaiStar Find(string position) =>
        Chart.JintaiStars.First(j => j.Position == position);

    /// <summary>
    /// Behaves like Find: the period must match exactly and must be present.
    /// </summary>
    private JuseiEntry FindJusei(string period) =>
        Chart.JuseiEntries.First(j => j.Period == period);

    /// <summary>
    /// Any value other than the two listed ones, including an undefined enum value, gets the
    /// "unspecified" label.
    /// </summary>
    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男性",
        FortuneKit.Domain.Gender.Female => "女性",
        _ => "性別未指定",
    };
}

public sealed record PillarRow(
    string Position,
    string Stem,
    string Branch,
    string? Primary,
    string HiddenStems,
    string? Tag,
    int Index)
{
    /// <summary>
    /// Two consecutive indices share a stem colour and the colours cycle through five, while branch
    /// colours cycle through the twelve branches. Index 13 gives stem colour (13 / 2) % 5 = 1 and
    /// branch colour 13 % 12 = 1.
    /// </summary>
    public int StemColorIndex => (Index / 2) % 5;
    public int BranchColorIndex => Index % 12;
}

/// <summary>
/// Holds both relation hits and nayin entries, since the constructor maps the two sources into this
/// one shape.
/// </summary>
public sealed record IsouRow(string Kind, string Members, string Note);

public sealed record KokusenLineRow(string FromLabel, string ToLabel, string Kind, string Note);
/// <summary>
/// BarWidth is already in drawing units, scaled in the constructor against the highest score.
/// </summary>
public sealed record ElementRow(string Element, double Score, double BarWidth);
public sealed record ElementRoleViewRow(string Period, string Role, string Energy, double BarWidth);
public sealed record SpecialPatternViewRow(string Name, string Detail);
public sealed record AbnormalRow(string Position, string Kanji, string Meaning);
public sealed record ShukumeiChusatsuEntryRow(string Pillar, string Label, string Theme);
public sealed record ShinkanViewRow(string Relative, string PrimaryLabel, string Method, string ResolvedLabel, string Location, string Reading);
/// <summary>
/// CountLabel is text so a zero count can show as a dash.
/// </summary>
public sealed record HonnouViewRow(string Group, string CountLabel, double BarWidth);
public sealed record RokushinViewRow(string Relative, string Position, string Star, string Reading);

public sealed record LuckRow(string Period, string Pillar, string Shusei, string Jusei, string Energy, string Note, bool IsCurrent);
public sealed record AnnualRow(string Year, string Age, string Pillar, string Shusei, string Jusei, string Note, bool IsCurrent);
public sealed record MonthlyRow(string Term, string Pillar, string Shusei, string Jusei, string Note);
public sealed record KounRow(string Year, string Age, string Pillar, string Jusei, string Relations, string Headline, bool IsTenchusatsu, bool IsCurrent);
