/*
 * Turns a computed chart into ordered report rows (section, label, value, note) for the main
 * report and the lifetime tab, and manages the client list. The luck-cycle technique selector
 * ranks phase-relation techniques so the lifetime builder can fetch premium deep readings for the
 * top two. Client loading fills Customers one page at a time, falls back to sample clients on a
 * diagnostic launch, and then rebuilds GroupMembers from whatever was loaded. Detail loading and
 * the edit fields rely on the sample flag that the list loader sets. All database calls block
 * until the async use cases finish.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// 現在の算出結果から、鑑定書の本文行を順序どおり組み立てる。
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildReportLines(ChartResult chart, IReadOnlyList<MonthlyFortuneRow> monthlyFortunes)
    {
        // Rows are appended strictly in report order, so moving a block moves its section in the
        // output; the list is only exposed read-only.
        var lines = new List<ReadingLineDto>();
        foreach (var p in chart.Pillars)
        {
            // Hidden stems are shown as stem plus kind, joined by "/", and the void label is
            // appended only when this pillar's branch falls in the void group.
            lines.Add(new ReadingLineDto("陰占", p.Position, p.Pillar.Kanji,
                $"干支番号{p.Pillar.Index}／蔵干 {p.SelectedHiddenStem}（{string.Join("/", p.HiddenStems.Select(h => h.Stem + h.Kind))}）"
                + (p.IsTenchusatsuBranch ? $"・{chart.Profile.VoidLabel}" : "")));
        }
        lines.Add(new ReadingLineDto("陰占", chart.Profile.VoidLabel, chart.Tenchusatsu.GroupName, "日柱の旬による"));
        lines.Add(new ReadingLineDto("陽占", "元命（中心星）", chart.Genmei, $"月支蔵干 {chart.GenmeiStem} より"));
        foreach (var j in chart.JintaiStars) lines.Add(new ReadingLineDto("陽占", j.Position, j.Star, j.SourceLabel));
        // 点数表示のときだけ点数を併記し、それ以外はステージ名のみ。
        foreach (var js in chart.JuseiEntries)
        {
            // The point value appears only in Show mode; any other mode shows just the stage
            // name.
            string energyStageValue = chart.Profile.EnergyDisplay == EnergyDisplayMode.Show
                ? $"{js.Energy}点・{js.StageName}"
                : js.StageName;
            lines.Add(new ReadingLineDto("従星", $"{js.Period}（{js.BodyPosition}）", js.Star, energyStageValue));
        }
        // The total row follows the same Show-mode rule, so it never appears without the
        // per-period points above it.
        if (chart.Profile.EnergyDisplay == EnergyDisplayMode.Show)
        {
            lines.Add(new ReadingLineDto("従星", "エネルギー合計", $"{chart.EnergyTotal}点", "三期従星の点数合計"));
        }
        foreach (var h in chart.IsouHits) lines.Add(new ReadingLineDto("位相法", h.Kind, h.Members, h.Note));
        foreach (var h in chart.NayinRichin) lines.Add(new ReadingLineDto("位相法", h.Kind, h.Members, h.Note));

        // 異常干支
        foreach (var ab in chart.AbnormalKanshi)
        {
            lines.Add(new ReadingLineDto("高度技法", $"異常干支（{ab.Position}）", ab.Kanji, ab.Meaning));
        }

        // 宿命中殺
        if (chart.ShukumeiChusatsu.HasShukumeiChusatsu)
        {
            lines.Add(new ReadingLineDto("高度技法", "宿命中殺",
                string.Join("・", chart.ShukumeiChusatsu.Labels), chart.ShukumeiChusatsu.Summary));
            foreach (var e in chart.ShukumeiChusatsu.Entries)
            {
                lines.Add(new ReadingLineDto("高度技法", e.Label, e.Pillar, e.Theme));
            }
            // The double-void row can only appear inside the fate-void block, because it is nested
            // under HasShukumeiChusatsu.
            if (chart.ShukumeiChusatsu.IsNijuChusatsu)
            {
                lines.Add(new ReadingLineDto("高度技法", "二中殺", "年柱・月柱の両方が該当", "特に強い宿命的パターンとされる"));
            }
        }
        // This check is independent of HasShukumeiChusatsu. When it is set, the same note is
        // written again in the void deep-dive section below.
        if (chart.ShukumeiChusatsu.HasNichizaChusatsu)
        {
            lines.Add(new ReadingLineDto("高度技法", "日座天中殺", chart.DayPillar.Pillar.Kanji, chart.ShukumeiChusatsu.NichizaChusatsuNote));
        }
        if (chart.ShukumeiChusatsu.HasSeijitsuChusatsu)
        {
            lines.Add(new ReadingLineDto("高度技法", "生日中殺", chart.DayPillar.Pillar.Kanji, chart.ShukumeiChusatsu.SeijitsuChusatsuNote));
        }
        if (chart.ShukumeiChusatsu.HasNikkyoChusatsu)
        {
            lines.Add(new ReadingLineDto("高度技法", "日居中殺", chart.DayPillar.Pillar.Kanji, chart.ShukumeiChusatsu.NikkyoChusatsuNote));
        }
        // 五本能・剋線・六親法・適職・健康・運気の流れ
        foreach (var row in chart.Honnou.Rows)
            lines.Add(new ReadingLineDto("高度技法", "五本能", row.Group, $"{row.Count} 個"));
        foreach (var k in chart.Kokusen)
            lines.Add(new ReadingLineDto("高度技法", "剋線", $"{k.FromStar}→{k.ToStar}", $"{k.FromPosition}→{k.ToPosition}（{k.FromElement}剋{k.ToElement}）"));
        foreach (var rk in chart.Rokushin.Entries)
            lines.Add(new ReadingLineDto("六親法", rk.Relative, rk.Star, rk.Reading));
        if (chart.Aptitude.Fields.Count > 0)
            lines.Add(new ReadingLineDto("適職・才能", chart.Aptitude.CenterStar, string.Join("／", chart.Aptitude.Fields), chart.Aptitude.WorkStyle));
        lines.Add(new ReadingLineDto("健康・体質", "弱りやすい気", chart.Health.WeakElement, chart.Health.WeakOrgan));
        lines.Add(new ReadingLineDto("健康・体質", "養生の軸", $"{chart.Health.StrongElement}に注意", chart.Health.Care));
        // Only years that are void or have relations are kept, and at most the first eight in the
        // Years order are shown.
        foreach (var y in chart.Koun.Years.Where(y => y.IsTenchusatsu || y.Relations.Count > 0).Take(8))
            lines.Add(new ReadingLineDto("運気の流れ", $"{y.Year}年（{y.Age}歳）", y.Kanji, y.Headline + (y.Relations.Count > 0 ? "／" + string.Join("・", y.Relations) : "")));
        // 宿命分析
        lines.Add(new ReadingLineDto("宿命分析", "身強・身中・身弱", chart.ShenStrength.Verdict,
            $"身強の星{chart.ShenStrength.StrongCount}・身中の星{chart.ShenStrength.MiddleCount}・身弱の星{chart.ShenStrength.WeakCount}（三従星の合計{chart.ShenStrength.EnergyTotal}）"));
        lines.Add(new ReadingLineDto("宿命分析", "スケール", chart.DestinyScale.ScaleLabel, $"天将星{chart.DestinyScale.TenshoCount}個"));
        lines.Add(new ReadingLineDto("宿命分析", "人生曲線", chart.DestinyScale.CurveType, ""));
        foreach (var hit in chart.SpecialPattern.Hits)
            lines.Add(new ReadingLineDto("宿命分析", hit.Name, "", hit.Detail));
        // 天中殺深掘り
        lines.Add(new ReadingLineDto("天中殺深掘り", "ご本人の天中殺グループ", chart.Tenchusatsu.GroupName, TenchusatsuCatalog.DeepGuide(chart.Tenchusatsu.GroupBranches)));
        if (chart.ShukumeiChusatsu.HasNichizaChusatsu)
        {
            lines.Add(new ReadingLineDto("天中殺深掘り", "日座天中殺", chart.DayPillar.Pillar.Kanji, chart.ShukumeiChusatsu.NichizaChusatsuNote));
        }
        // The list is materialized once so the count test and the loop use the same filtered
        // cycles.
        var luckChusatsuCycles = chart.LuckCycles.Where(l => l.IsTenchusatsu).ToList();
        if (luckChusatsuCycles.Count > 0)
        {
            foreach (var lc in luckChusatsuCycles)
                lines.Add(new ReadingLineDto("天中殺深掘り", "大運天中殺", $"{lc.StartAge}〜{lc.EndAge}歳（{lc.Pillar.Kanji}）", "大運（10年ごとの運気）の支が、天中殺グループに重なる期間です。"));
        }
        else
        {
            // When no cycle is void, a single "none" row keeps this subsection present in the
            // report.
            lines.Add(new ReadingLineDto("天中殺深掘り", "大運天中殺", "該当なし", "今後展開する大運に、天中殺グループの支が巡る期間はありません。"));
        }
        // Only the first two upcoming void years are listed.
        foreach (var yr in chart.Tenchusatsu.UpcomingYears.Take(2))
            lines.Add(new ReadingLineDto("天中殺深掘り", "年運天中殺", $"{yr}年", "年運（1年ごとの運気）の支が、天中殺グループに重なる年です。"));
        // The double-void years are computed once and reused both for the plain row and for the
        // premium deep reading further down.
        var doubleYears = DoubleTenchusatsuAnalyzer.FindDoubleYears(chart.LuckCycles, chart.AnnualFortunes);
        if (doubleYears.Count > 0)
        {
            lines.Add(new ReadingLineDto("天中殺深掘り", "二重天中殺の年", string.Join("・", doubleYears.Select(y => $"{y}年")),
                "大運の天中殺と年運の天中殺が重なる年です。特に整える・準備にあてる期間の目安とされます。"));
        }
        lines.Add(new ReadingLineDto("天中殺深掘り", "月運・日運天中殺の位置づけ", "大運・年運と同じ考え方",
            "月運・日運の天中殺も考え方は同じで、その月・その日の干支の支が、生まれ持った天中殺の2支のいずれかと一致する期間を指します。大運（10年）・年運（1年）に比べて影響は小さく短期的ですが、大切な決断日や契約日を選ぶ際の参考にはなります。各日の目安は、本書「日運カレンダー」章（または画面の日運判定）で個別にご確認いただけます。"));
        lines.Add(new ReadingLineDto("天中殺深掘り", "過ごし方の指針", "現状維持・学び・準備に向く期間",
            "天中殺の期間は、新規の拡大よりも「現状維持・学び・準備」に向くとされます。大きな決断や新しい契約は急がず、これまでの積み重ねを丁寧に見直しながら、勉強や資格取得、人間関係の手入れ、心身のメンテナンスに時間を使うと、次の巡り（大運なら次の10年、年運なら次の1年）への備えになります。焦って動くよりも、巡ってくる流れを冷静に見極める期間ととらえると、無理のない過ごし方ができます。"));
        // Premium rows are added only when the library is enabled. Any domain with no matching
        // entry is skipped silently.
        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var domain in TenchusatsuDomainLibrary.Domains)
            {
                var deep = PremiumReadingLibrary.FindTenchusatsuDomain(chart.Tenchusatsu.GroupBranches, domain);
                if (deep != null)
                {
                    lines.Add(new ReadingLineDto("天中殺深掘り", $"{domain}の深読み", chart.Tenchusatsu.GroupName, deep.Body));
                }
            }
            if (doubleYears.Count > 0)
            {
                var doubleDeep = PremiumReadingLibrary.FindSpecialChusatsuDeep("二重天中殺");
                if (doubleDeep != null)
                {
                    lines.Add(new ReadingLineDto("天中殺深掘り", "二重天中殺の深読み", string.Join("・", doubleYears.Select(y => $"{y}年")), doubleDeep.Body));
                }
            }
        }
        // 領域リーディング（人体星図の5つの位置＝生活領域）
        lines.Add(new ReadingLineDto("領域リーディング", "総合", "5つの生活領域", "人体星図の5つの位置は、算命学の六親法と同じ方位に対応します。どの生活領域に、生まれ持った本能（十大主星）が強く現れるかを読み解きます。"));
        // Each map entry names a chart position. First throws if JintaiStars has no star at that
        // position, so every mapped position must exist in the chart.
        foreach (var (position, direction, meaning) in RegionReadingMap)
        {
            string star = chart.JintaiStars.First(j => j.Position == position).Star;
            lines.Add(new ReadingLineDto("領域リーディング", $"{direction}（{position}）＝{meaning}", star,
                ShuseiCatalog.Meaning(star) + "――この本能が、" + meaning + "の場面に現れやすい傾向があります。"));
        }
        // The pattern match runs this block only when a guardian value is present.
        if (chart.Shugojin is { } shugojin)
        {
            string stems = shugojin.PrimaryStems;
            // With two or more characters, the first two are read as the first and second stems,
            // each with its element, and any extra characters are ignored. A single character or
            // an empty value falls back to PrimaryElement.
            string shugojinNote = stems.Length >= 2
                ? $"第一{stems.Substring(0, 1)}（{Sexagenary.StemElement(stems.Substring(0, 1))}）・" + $"第二{stems.Substring(1, 1)}（{Sexagenary.StemElement(stems.Substring(1, 1))}）の気を補う（生日干×生月支）"
                : shugojin.PrimaryElement + "の気を補う（生日干×生月支）";
            lines.Add(new ReadingLineDto("判定", "調候守護神", stems, shugojinNote));
        }
        lines.Add(new ReadingLineDto("開運ナビ", "ラッキーカラー", chart.KaiunGuide.Colors, $"{chart.KaiunGuide.Basis}＝{chart.KaiunGuide.Element}"));
        lines.Add(new ReadingLineDto("開運ナビ", "吉方位", chart.KaiunGuide.Direction, ""));
        lines.Add(new ReadingLineDto("開運ナビ", "力が出る季節", chart.KaiunGuide.Season, ""));
        lines.Add(new ReadingLineDto("開運ナビ", "縁を活かす干", chart.KaiunGuide.GoodKanshi, $"{chart.KaiunGuide.Element}の気"));
        lines.Add(new ReadingLineDto("開運ナビ", "おすすめの過ごし方", chart.KaiunGuide.Action, ""));
        // Elements are listed from highest score to lowest. The "0.#" format drops a zero fraction
        // and keeps one decimal (2.0 gives "2", 3.14 gives "3.1"), using the current culture.
        foreach (var (element, value) in chart.ElementScores.OrderByDescending(kv => kv.Value))
            lines.Add(new ReadingLineDto("五行", element, value.ToString("0.#"), ""));
        lines.Add(new ReadingLineDto("判定", "立運", chart.LuckStartNote, ""));
        foreach (var l in chart.LuckCycles)
            lines.Add(new ReadingLineDto("大運", $"{l.StartAge}-{l.EndAge}歳", l.Pillar.Kanji, $"{l.Shusei}・{l.Jusei} {l.Note}".Trim()));
        foreach (var y in chart.AnnualFortunes)
            lines.Add(new ReadingLineDto("年運", $"{y.Year}年", y.Pillar.Kanji, $"{y.Shusei}・{y.Jusei} {y.Note}".Trim()));
        foreach (var row in monthlyFortunes)
            lines.Add(new ReadingLineDto("月運", $"{row.Year}年{row.TermLabel}", row.Pillar.Kanji, $"{row.Shusei}・{row.Jusei} {row.Note}".Trim()));
        return lines;
    }

    /// <summary>
    /// 「生涯年運」タブの本文行（天中殺・生涯の大運・年ごとの年運）を組み立てる。
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildLifetimeReportLines(ChartResult chart, IReadOnlyList<AnnualFortune> lifetimeYears)
    {
        var lines = new List<ReadingLineDto>();
        // The void label is read once and reused for the header row, the cycle notes and each
        // year's marker.
        string voidLabel = chart.Profile.VoidLabel;
        lines.Add(new ReadingLineDto("生涯情報", "天中殺グループ", chart.Tenchusatsu.GroupName, chart.Tenchusatsu.Summary));
        lines.Add(new ReadingLineDto("生涯情報", "天中殺表記", voidLabel, ""));
        // Each luck cycle produces four rows that share the same age-range label, so consumers can
        // group them by it.
        foreach (var luck in chart.LuckCycles)
        {
            string ageRange = $"{luck.StartAge}-{luck.EndAge}歳";
            lines.Add(new ReadingLineDto("生涯大運干支", ageRange, luck.Pillar.Kanji, $"{luck.StartYear}年"));
            lines.Add(new ReadingLineDto("生涯大運主星", ageRange, luck.Shusei, ""));
            // Energy is formatted with the invariant culture so the number's text does not depend
            // on the user's locale.
            lines.Add(new ReadingLineDto("生涯大運従星", ageRange, luck.Jusei, luck.JuseiEnergy.ToString(CultureInfo.InvariantCulture)));
            lines.Add(new ReadingLineDto("生涯大運注記", ageRange, luck.IsTenchusatsu ? voidLabel : "", luck.Note));
            if (PremiumReadingLibrary.Enabled)
            {
                // At most two techniques per cycle are looked up, taken in the selector's priority
                // order. Techniques with no "後天運" entry add nothing.
                foreach (var technique in SelectLifetimeLuckIsouTechniques(chart, luck.Pillar).Take(2))
                {
                    var entry = PremiumReadingLibrary.FindIsouCombo(technique, "後天運");
                    if (entry != null)
                    {
                        lines.Add(new ReadingLineDto("生涯大運位相深読み", ageRange, technique, entry.Body));
                    }
                }
            }
        }
        foreach (var year in lifetimeYears)
        {
            // Relations are checked between this year's pillar and the natal year, month and day
            // pillars. Each label is prefixed with "・" so it can be appended directly after the
            // other fields.
            var relationLabels = NayinRichinAnalyzer.AnalyzeAgainstLabels(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, year.Pillar);
            string relations = relationLabels.Count > 0 ? "・" + string.Join("・", relationLabels) : "";
            lines.Add(new ReadingLineDto("生涯年運", year.Age.ToString(CultureInfo.InvariantCulture), $"{year.Year}年 {year.Pillar.Kanji}",
                $"{year.Shusei}・{year.Jusei}{(year.IsTenchusatsu ? "・" + voidLabel : "")}{relations}"));
        }
        return lines;
    }

    /// <summary>
    /// 大運の干支と命式との位相法から、深読みに使う技法名を優先度順（同順位は現れた順）で返す。
    /// </summary>
    private static IEnumerable<string> SelectLifetimeLuckIsouTechniques(ChartResult chart, Pillar luckPillar)
    {
        // Both analyzers compare the luck pillar against the three natal pillars under the "大運"
        // label.
        var isouHits = IsouAnalyzer.AnalyzeAgainstFull(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "大運", luckPillar);
        var nayinHits = NayinRichinAnalyzer.AnalyzeAgainst(chart.YearPillar.Pillar, chart.MonthPillar.Pillar, chart.DayPillar.Pillar, "大運", luckPillar);
        // Hits resolve to technique names, nulls are dropped and duplicates are removed keeping
        // the first occurrence. ToList fixes each name's first-appearance index before sorting.
        // Names missing from LifetimeIsouPriority get priority 3. For example, if resolved names
        // are A, B, A, with A unlisted and B listed below 3, the result is B then A.
        return isouHits.Select(h => IsouComboLibrary.ResolveTechnique(h.Kind, h.Note))
            .Concat(nayinHits.Select(h => IsouComboLibrary.ResolveTechnique(h.Kind, h.Note)))
            .Where(t => t != null)
            .Select(t => t!)
            .Distinct()
            .ToList()
            .Select((t, i) => (Technique: t, Order: i))
            .OrderBy(x => LifetimeIsouPriority.TryGetValue(x.Technique, out var priority) ? priority : 3)
            .ThenBy(x => x.Order)
            .Select(x => x.Technique);
    }

    /// <summary>
    /// This flag is true only while sample clients are shown. LoadSelectedCustomerDetails checks it
    /// so that no database lookup is made for a sample.
    /// </summary>
    public bool CustomersAreSampleFallback { get; private set; }

    private void LoadCustomers()
    {
        // The list, status and next-page flag are reset first, so a failed load never shows the
        // previous page's rows or paging state.
        Customers.Clear();
        CustomerLoadStatus = "";
        HasNextCustomerPage = false;
        try
        {
            // The store is initialized before every search, and the call blocks until it
            // completes.
            _initializeCustomerStore.ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            // One row more than the page size is requested, at offset (page − 1) × 100. Page 1
            // reads from offset 0 and page 3 from 200.
            var results = _searchCustomers.ExecuteAsync(
                new CustomerSearchQuery(CustomerSearchText.Trim(), 101, (CustomerPage - 1) * 100),
                CancellationToken.None).GetAwaiter().GetResult();
            // Receiving the 101st row is the only signal that a next page exists; that row is
            // never displayed.
            HasNextCustomerPage = results.Count > 100;
            foreach (var dto in results.Take(100))
            {
                // A client whose last reading theme is blank is shown as "未実行".
                Customers.Add(new CustomerListItem(dto.CustomerId, dto.DisplayName, dto.Kana, dto.BirthDate, dto.BirthTime,
                    GenderLabel(dto.Gender), string.IsNullOrWhiteSpace(dto.LastReadingTheme) ? "未実行" : dto.LastReadingTheme));
            }
            CustomersAreSampleFallback = false;
            CustomerLoadStatus = Customers.Count == 0
                ? "条件に一致する顧客はありません。"
                : $"顧客 {Customers.Count} 件を表示中（{CustomerPage}ページ）";
        }
        catch (Exception ex)
        {
            // Any failure in initialization, search or mapping ends up here. The message is copied
            // to StatusMessage so it is visible outside the client panel.
            CustomerLoadStatus = "顧客DBを読み込めません。登録・更新を行わず、バックアップからの復旧を確認してください: " + ex.Message;
            StatusMessage = CustomerLoadStatus;
        }
        // Samples are used only on a diagnostic launch when the list is still empty. That covers
        // both a failed load and a search with no matches.
        if (Customers.Count == 0 && IsDiagnosticLaunch())
        {
            CustomersAreSampleFallback = true;
            foreach (var sample in SampleCustomers())
            {
                Customers.Add(sample);
            }
            CustomerLoadStatus = "画面診断用のサンプル顧客を表示しています（本番DBには保存されません）。";
        }
        // Group members are rebuilt from the final list, so they include the samples whenever
        // those are shown.
        GroupMembers.Clear();
        foreach (var customer in Customers)
        {
            GroupMembers.Add(new SelectableMember(customer));
        }
    }

    private void LoadSelectedCustomerDetails(CustomerListItem customer)
    {
        // For a null selection or a sample client, the fields are filled from the list item
        // without touching the database. Birth place and memo are cleared, and gender defaults to
        // "不明" when no client is selected.
        if (customer == null || CustomersAreSampleFallback)
        {
            EditCustomerName = customer?.DisplayName ?? "";
            EditCustomerKana = customer?.Kana ?? "";
            // In this format "/" is the current culture's date separator.
            EditCustomerBirthDate = customer?.BirthDate.ToString("yyyy/MM/dd") ?? "";
            EditCustomerBirthTime = customer?.BirthTime?.ToString("HH:mm") ?? "";
            EditCustomerGender = customer?.GenderLabel ?? "不明";
            EditCustomerBirthPlace = "";
            EditCustomerMemo = "";
            return;
        }
        try
        {
            // This blocks until the lookup finishes. A missing record is turned into an exception
            // so the single catch reports it, and on any failure the edit fields keep their
            // previous values.
            var detail = _getCustomer.ExecuteAsync(customer.CustomerId, CancellationToken.None).GetAwaiter().GetResult();
            if (detail == null)
            {
                throw new InvalidOperationException("選択した顧客がDBに見つかりません。");
            }
            EditCustomerName = detail.DisplayName;
            EditCustomerKana = detail.Kana;
            EditCustomerBirthDate = detail.BirthDate.ToString("yyyy/MM/dd");
            EditCustomerBirthTime = detail.BirthTime?.ToString("HH:mm") ?? "";
            EditCustomerGender = GenderLabel(detail.Gender);
            EditCustomerBirthPlace = detail.BirthPlace;
            EditCustomerMemo = detail.Memo;
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客詳細を読み込めませんでした: " + ex.Message;
        }
    }

    private static TimeOnly? ParseOptionalTime(string text)
    {
        // A blank or whitespace-only entry means the birth time is unknown and maps to null.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // Both zero-padded and single-digit hours are accepted, so "09:05" and "9:05" both parse;
        // surrounding spaces are trimmed first.
        if (TimeOnly.TryParseExact(text.Trim(), new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
        {
            return time;
        }
        // Any other text throws, so callers must catch FormatException to report bad input.
        throw new FormatException("出生時刻は HH:mm 形式で入力してください（不明なら空欄）。");
    }
}
