/*
 * Builds a Japanese-language client reading from a ChartResult in one pass. Generate appends
 * sections in a fixed order to a single StringBuilder, taking values straight from the chart and
 * phrasing them through ReadingMaster lookups and the small switch helpers at the bottom. When
 * PremiumReadingLibrary.Enabled is set, most sections are followed by extra passages fetched by
 * key, and any key with no passage is quietly skipped. A theme-specific block from
 * AppendThemeDeepDive goes in before the closing advice. The finished text is then scanned by
 * QualityCheck, and the banned phrases it finds come back as warnings alongside the text.
 */
using System.Text;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Text;

/// <summary>
/// Stateless apart from reading the static PremiumReadingLibrary flag, so one instance can serve
/// any number of charts.
/// </summary>
public sealed class ProfessionalReadingTextGenerator : IProfessionalReadingTextGenerator
{
    /// <summary>
    /// Order matters: Generate takes the first entry found in the theme string, so a theme naming
    /// both 仕事 and 転職 resolves to 仕事, the earlier entry.
    /// </summary>
    private static readonly string[] KnownThemes = ["総合鑑定", "恋愛", "結婚", "仕事", "転職", "健康", "金運"];

    /// <summary>
    /// The chart must hold all five body positions and all three life periods, at least one element
    /// score and at least one luck cycle, or the First and indexing calls below throw. Theme is
    /// echoed in the first heading and also reduced to a key that selects the deep-dive branch.
    /// </summary>
    public ReadingTextDto Generate(ChartResult chart, string theme)
    {
        var sb = new StringBuilder();
        var name = chart.Input.DisplayName;
        // 総合鑑定 is compared with 鑑定 removed, so any theme containing 総合 matches it. A theme
        // matching nothing also falls back to 総合鑑定, which lands in the switch's default branch.
        var themeKey = KnownThemes.FirstOrDefault(t => theme.Contains(t.Replace("鑑定", ""), StringComparison.Ordinal)) ?? "総合鑑定";
        // Each First throws InvalidOperationException if the chart lacks that position or period
        // label, so labels must match these literals exactly.
        var chest = chart.JintaiStars.First(j => j.Position == "胸");
        var head = chart.JintaiStars.First(j => j.Position == "頭");
        var rightHand = chart.JintaiStars.First(j => j.Position == "右手");
        var leftHand = chart.JintaiStars.First(j => j.Position == "左手");
        var stomach = chart.JintaiStars.First(j => j.Position == "腹");
        var jusei1 = chart.JuseiEntries.First(j => j.Period == "初年期");
        var jusei2 = chart.JuseiEntries.First(j => j.Period == "中年期");
        var jusei3 = chart.JuseiEntries.First(j => j.Period == "晩年期");

        // === 総合所見 ===
        sb.AppendLine($"【総合所見（{theme}）】");
        // The three pillar kanji and the central star are quoted as given. Nothing here recomputes
        // them.
        sb.AppendLine($"{name}様の命式は、陰占が 年柱{chart.YearPillar.Pillar.Kanji}・月柱{chart.MonthPillar.Pillar.Kanji}・日柱{chart.DayPillar.Pillar.Kanji}、" +
                      $"陽占の中心星（元命）が{chart.Genmei}です。");
        // The energy band label comes from the strength verdict, not from EnergyTotal, so the
        // points and the label can only disagree if the chart itself disagrees.
        sb.AppendLine($"性格の中心である胸に{chest.Star}を持ち、{ReadingMaster.StarEssence(chest.Star)}が、人生全体を貫く持ち味です。" +
                      $"エネルギー点数は{chart.EnergyTotal}点（{EnergyBand(chart.ShenStrength.Verdict)}）、{chart.Tenchusatsu.GroupName}の生まれです。");

        // === 陰占 ===
        sb.AppendLine();
        sb.AppendLine("【陰占の構造（年月日の干支）】");
        sb.AppendLine($"日干は{chart.DayStem}（{Sexagenary.StemElement(chart.DayStem)}の{Sexagenary.StemPolarity(chart.DayStem)}）。" +
                      $"年柱は家系・目上、月柱は自分と社会、日柱は配偶者と晩年を表します。");
        sb.AppendLine($"月支{chart.MonthPillar.Pillar.Branch}の蔵干から採った元命は{chart.GenmeiStem}（{chart.Genmei}）で、これが人生の中心テーマになります。");

        // === 人体星図 ===
        sb.AppendLine();
        sb.AppendLine("【人体星図（十大主星）】");
        // Listed in display order head, chest, stomach, right hand, left hand. This is not the
        // order they were looked up in.
        foreach (var j in new[] { head, chest, stomach, rightHand, leftHand })
        {
            sb.AppendLine($"・{j.Position}（{ReadingMaster.PositionMeaning(j.Position)}）＝{j.Star}：{ReadingMaster.StarEssence(j.Star)}。");
        }

        sb.AppendLine();
        // Every premium block follows the same pattern: look up by key, skip silently on null, and
        // end each passage with a blank line so the next heading stays separated.
        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var j in new[] { head, chest, stomach, rightHand, leftHand })
            {
                var deep = PremiumReadingLibrary.FindShuseiPosition(j.Star, j.Position);
                if (deep is null)
                {
                    continue;
                }

                sb.AppendLine($"【人体星図の深読み\u3000{j.Position}：{j.Star}】");
                sb.AppendLine(deep.Body);
                sb.AppendLine();
            }
        }

        sb.AppendLine("【中心星の活かし方】");
        sb.AppendLine($"あなたの本質である胸の{chest.Star}は、{ReadingMaster.StarEssence(chest.Star)}という性質です。");
        sb.AppendLine($"{ReadingMaster.StarAdvice(chest.Star)}。この中心星をどれだけ素直に出せるかが、人生の充実度を左右します。");

        sb.AppendLine();
        sb.AppendLine("【陽占が示す人間関係】");
        sb.AppendLine($"・目上・社会（頭）＝{head.Star}：親や上司、世間に対しては{ReadingMaster.StarEssence(head.Star)}が表に出ます。");
        sb.AppendLine($"・配偶者・伴侶（右手）＝{rightHand.Star}：パートナーには{ReadingMaster.StarEssence(rightHand.Star)}で向き合います。");
        sb.AppendLine($"・友人・仲間（左手）＝{leftHand.Star}：横のつながりでは{ReadingMaster.StarEssence(leftHand.Star)}が出ます。");
        sb.AppendLine($"・子供・目下（腹）＝{stomach.Star}：後輩や子に対しては{ReadingMaster.StarEssence(stomach.Star)}で接します。");
        sb.AppendLine("同じ人でも、相手の立場によって出る顔が変わります。場面ごとの使い分けを意識すると、対人の摩擦が減ります。");

        // === 十二大従星 ===
        sb.AppendLine();
        sb.AppendLine("【十二大従星（人生三期のエネルギー）】");
        foreach (var j in new[] { jusei1, jusei2, jusei3 })
        {
            // The period's energy value appears twice in the line, once in the label and once
            // inside the closing phrase.
            sb.AppendLine($"・{j.Period}＝{j.Star}（{j.Energy}点）：{ReadingMaster.JuseiInPeriod(j.Period, j.Star)}そのエネルギー（{j.Energy}点）が土台になります。");
        }

        // Points are shown only in the Show display mode. In any other mode the total and the
        // three-period shape sentence are omitted entirely.
        if (chart.Profile.EnergyDisplay == EnergyDisplayMode.Show)
        {
            sb.AppendLine($"三期合計のエネルギーは{chart.EnergyTotal}点（{EnergyBand(chart.ShenStrength.Verdict)}）。{EnergyAdvice(chart.ShenStrength.Verdict)}");
            // EnergyShape gets the three period energies in chronological order, early, middle and
            // late.
            sb.AppendLine(ReadingMaster.EnergyShape(jusei1.Energy, jusei2.Energy, jusei3.Energy) + "。");
        }

        sb.AppendLine();
        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var j in new[] { jusei1, jusei2, jusei3 })
            {
                var deep = PremiumReadingLibrary.FindJuseiPhase(j.Star, j.Period);
                if (deep is null)
                {
                    continue;
                }

                sb.AppendLine($"【十二大従星の深読み\u3000{j.Period}：{j.Star}】");
                sb.AppendLine(deep.Body);
                sb.AppendLine();
            }
        }

        // === 天中殺 ===
        sb.AppendLine($"【{chart.Profile.VoidLabel}（{chart.Tenchusatsu.GroupName}）】");
        sb.AppendLine($"{chart.Tenchusatsu.Summary}。");
        sb.AppendLine($"{ReadingMaster.TenchusatsuAdvice(chart.Tenchusatsu.GroupName)}。");
        // When there are no upcoming void years, the year sentence is skipped rather than printed
        // with an empty list.
        if (chart.Tenchusatsu.UpcomingYears.Count > 0)
        {
            // string.Join puts 年・ between years and the trailing 年 closes the last one, so years A
            // and B render as A年・B年.
            sb.AppendLine($"直近の{chart.Profile.VoidLabel}の年は {string.Join("年・", chart.Tenchusatsu.UpcomingYears)}年です。この期間は新規拡大より、整理・学び・準備が実りやすくなります。");
        }

        sb.AppendLine();

        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var domain in TenchusatsuDomainLibrary.Domains)
            {
                // Looks up each domain against the chart's void-group branches. Domains with no
                // passage for this group produce nothing.
                var deep = PremiumReadingLibrary.FindTenchusatsuDomain(chart.Tenchusatsu.GroupBranches, domain);
                if (deep is null)
                {
                    continue;
                }

                sb.AppendLine($"【{chart.Profile.VoidLabel}×{domain}の深読み】");
                sb.AppendLine(deep.Body);
                sb.AppendLine();
            }
        }

        // === 宿命中殺 ===
        sb.AppendLine("【宿命中殺】");
        sb.AppendLine(chart.ShukumeiChusatsu.Summary);
        foreach (var s in chart.ShukumeiChusatsu.Entries)
        {
            sb.AppendLine($"・{s.Pillar}＝{s.Label}：{s.Theme}。");
        }
        // Marks the case where both year and month pillars are affected, and adds one fixed
        // sentence on top of the per-pillar entries.
        if (chart.ShukumeiChusatsu.IsNijuChusatsu)
        {
            sb.AppendLine("年柱・月柱の両方が該当する『二中殺』のため、宿命的なテーマがより強く重なって出やすい構造です。");
        }

        sb.AppendLine();

        if (PremiumReadingLibrary.Enabled)
        {
            foreach (var s in chart.ShukumeiChusatsu.Entries)
            {
                // Passages are keyed by each entry's Label, so the label text must match the
                // library's keys exactly.
                var deep = PremiumReadingLibrary.FindSpecialChusatsuDeep(s.Label);
                if (deep is null)
                {
                    continue;
                }

                sb.AppendLine($"【{s.Label}の深読み】");
                sb.AppendLine(deep.Body);
                sb.AppendLine();
            }

            // The two-pillar, day-seat and the two day-based special cases each get their own
            // passage lookup, in addition to the per-entry ones above.
            if (chart.ShukumeiChusatsu.IsNijuChusatsu)
            {
                var deep = PremiumReadingLibrary.FindSpecialChusatsuDeep("二中殺");
                if (deep is not null)
                {
                    sb.AppendLine("【二中殺の深読み】");
                    sb.AppendLine(deep.Body);
                    sb.AppendLine();
                }
            }

            if (chart.ShukumeiChusatsu.HasNichizaChusatsu)
            {
                var deep = PremiumReadingLibrary.FindSpecialChusatsuDeep("日座天中殺");
                if (deep is not null)
                {
                    sb.AppendLine("【日座天中殺の深読み】");
                    sb.AppendLine(deep.Body);
                    sb.AppendLine();
                }
            }

            // A small tuple array lets both flags share one loop. Each label is used both as the
            // lookup key and in the heading.
            foreach (var (has, label) in new (bool Has, string Label)[]
                     {
                         (chart.ShukumeiChusatsu.HasSeijitsuChusatsu, "生日中殺"),
                         (chart.ShukumeiChusatsu.HasNikkyoChusatsu, "日居中殺")
                     })
            {
                if (!has)
                {
                    continue;
                }

                var deep = PremiumReadingLibrary.FindSpecialChusatsuDeep(label);
                if (deep is not null)
                {
                    sb.AppendLine($"【{label}の深読み】");
                    sb.AppendLine(deep.Body);
                    sb.AppendLine();
                }
            }
        }

        // === 剋線 ===
        sb.AppendLine("【剋線（主星間の相剋）】");
        // With no conflict lines, a fixed reassuring sentence replaces both the list and the
        // explanatory note.
        if (chart.Kokusen.Count > 0)
        {
            foreach (var k in chart.Kokusen)
            {
                sb.AppendLine($"・{k.FromStar}（{k.FromPosition}）が{k.ToStar}（{k.ToPosition}）を剋す（{k.FromElement}剋{k.ToElement}）。");
            }

            sb.AppendLine("剋線は、その2つの星が示す面同士に緊張や葛藤が生まれやすいことを示す、算命学 陽占の代表的な見立てのひとつです。断定的な吉凶ではなく、力のかかり方の目安としてご覧ください。");
        }
        else
        {
            sb.AppendLine("人体星図の主星間に剋線はありません。星同士の関係が円滑で、内面の摩擦が少ない配置です。");
        }

        sb.AppendLine();
        // The whole block, heading and premium passages included, appears only when at least one
        // abnormal pair exists.
        if (chart.AbnormalKanshi.Count > 0)
        {
            sb.AppendLine("【異常干支（宿命の強い個性）】");
            foreach (var a in chart.AbnormalKanshi)
            {
                sb.AppendLine($"・{a.Position}＝{a.Kanji}：{a.Meaning}。");
            }

            sb.AppendLine("異常干支は欠点ではなく、人と違うスケールや感性の現れです。無理に平均へ合わせず、その個性を活かす場を選ぶことが開運につながります。");

            sb.AppendLine();
            if (PremiumReadingLibrary.Enabled)
            {
                foreach (var a in chart.AbnormalKanshi)
                {
                    var deep = PremiumReadingLibrary.FindAbnormalKanshiDeep(a.Kanji);
                    if (deep is null)
                    {
                        continue;
                    }

                    sb.AppendLine($"【異常干支の深読み\u3000{a.Kanji}】");
                    sb.AppendLine(deep.Body);
                    sb.AppendLine();
                }
            }
        }

        // === 三大主星・五本能 ===
        sb.AppendLine("【三大主星・五本能のバランス】");
        sb.AppendLine(chart.Honnou.Summary);
        sb.AppendLine();

        if (chart.Rokushin.Entries.Count > 0)
        {
            sb.AppendLine("【六親法（親族との縁）】");
            foreach (var r in chart.Rokushin.Entries)
            {
                sb.AppendLine($"・{r.Relative}（{r.Position}）＝{r.Star}：{r.Reading}");
            }

            sb.AppendLine(chart.Rokushin.Summary);
            sb.AppendLine();
        }

        // Unlike the other sections, these relative readings are computed here from the chart
        // rather than read from a ready-made chart property.
        var shinkan = LifeReadingAnalysis.BuildShinkan(chart);
        if (shinkan.Entries.Count > 0)
        {
            sb.AppendLine("【十二親干法（親族干法・参考）】");
            foreach (var s in shinkan.Entries)
            {
                sb.AppendLine($"・{s.Relative}＝{s.PrimaryStar}（{s.Method}）：{s.Reading}");
            }

            sb.AppendLine(shinkan.Summary);
            sb.AppendLine(shinkan.Disclaimer);
            sb.AppendLine();
        }

        // The aptitude section is printed only when there is at least one field, since the field
        // list is joined with ／ into the sentence.
        if (chart.Aptitude.Fields.Count > 0)
        {
            sb.AppendLine("【適職・才能】");
            sb.AppendLine(chart.Aptitude.Summary);
            sb.AppendLine($"向いている分野：{string.Join("／", chart.Aptitude.Fields)}。働き方は{chart.Aptitude.WorkStyle}。");
            sb.AppendLine();
        }

        sb.AppendLine("【健康・体質】");
        sb.AppendLine(chart.Health.Summary);
        sb.AppendLine();

        sb.AppendLine("【身強・身中・身弱】");
        sb.AppendLine(chart.ShenStrength.Summary);
        sb.AppendLine();

        // === 宿命プロファイル ===
        sb.AppendLine("【宿命のスケールと人生曲線】");
        // TenshoCount is printed as a count and is also the key for the scale passage below.
        sb.AppendLine($"{chart.DestinyScale.ScaleLabel}（天将星{chart.DestinyScale.TenshoCount}個）。{chart.DestinyScale.ScaleNote}");
        sb.AppendLine($"人生の波は{chart.DestinyScale.CurveType}。{chart.DestinyScale.CurveNote}");
        sb.AppendLine();

        if (PremiumReadingLibrary.Enabled)
        {
            var shen = PremiumReadingLibrary.FindShenStrengthDeep(chart.ShenStrength.Verdict);
            if (shen is not null)
            {
                sb.AppendLine($"【宿命プロファイルの深読み\u3000{chart.ShenStrength.Verdict}】");
                sb.AppendLine(shen.Body);
                sb.AppendLine();
            }

            var scale = PremiumReadingLibrary.FindDestinyScaleDeep(chart.DestinyScale.TenshoCount);
            if (scale is not null)
            {
                sb.AppendLine($"【宿命スケールの深読み\u3000天将星{chart.DestinyScale.TenshoCount}個】");
                sb.AppendLine(scale.Body);
                sb.AppendLine();
            }

            var curve = PremiumReadingLibrary.FindLifeCurveDeep(chart.DestinyScale.CurveType);
            if (curve is not null)
            {
                sb.AppendLine($"【人生曲線の深読み\u3000{chart.DestinyScale.CurveType}】");
                sb.AppendLine(curve.Body);
                sb.AppendLine();
            }
        }

        sb.AppendLine("【宿命図の特殊パターン】");
        // Hits are listed only when present, but the pattern summary is always printed.
        if (chart.SpecialPattern.Hits.Count > 0)
        {
            foreach (var h in chart.SpecialPattern.Hits)
            {
                sb.AppendLine($"・{h.Name}：{h.Detail}");
            }
        }

        sb.AppendLine(chart.SpecialPattern.Summary);
        sb.AppendLine();

        // === 位相法 ===
        sb.AppendLine("【位相法（命式内の干支の関係）】");
        // An empty hit list gets a fixed sentence about an independent structure. Otherwise at
        // most six hits are listed.
        if (chart.IsouHits.Count == 0)
        {
            sb.AppendLine("命式内に強い合・冲はなく、年月日の気が比較的独立しています。環境に左右されにくい、マイペースな構造です。");
        }
        else
        {
            foreach (var h in chart.IsouHits.Take(6))
            {
                sb.AppendLine($"・{h.Kind}（{h.Members}）：{h.Note}。");
            }
        }
        // These entries are always appended after the hit list, even when the no-hits sentence was
        // printed.
        foreach (var h in chart.NayinRichin)
        {
            sb.AppendLine($"・{h.Kind}（{h.Members}）：{h.Note}。");
        }

        sb.AppendLine();
        if (PremiumReadingLibrary.Enabled)
        {
            // Technique keys are resolved from both hit lists together and looked up with the 命式内
            // context.
            foreach (var key in NatalIsouTechniques(chart))
            {
                var combo = PremiumReadingLibrary.FindIsouCombo(key, "命式内");
                if (combo is not null)
                {
                    sb.AppendLine($"【位相法の深読み\u3000{key}】");
                    sb.AppendLine(combo.Body);
                    sb.AppendLine();
                }
            }
        }

        // === 守護神 ===
        sb.AppendLine("【守護神（調候守護神）】");
        // A null Shugojin means the active school does not show a guardian, and the fixed sentence
        // says so.
        sb.AppendLine(chart.Shugojin is null ? "この流派では守護神を表示しません。" : $"調候守護神：{chart.Shugojin.Detail}");
        sb.AppendLine();

        var guide = chart.KaiunGuide;
        sb.AppendLine("【開運ナビ（守護神の活かし方）】");
        sb.AppendLine($"{guide.Basis}＝{guide.Element}を補うと、運の流れが整いやすくなります。");
        sb.AppendLine($"・ラッキーカラー：{guide.Colors}");
        sb.AppendLine($"・吉方位：{guide.Direction}");
        sb.AppendLine($"・力が出る季節：{guide.Season}");
        sb.AppendLine($"・縁を活かしやすい干（{guide.Element}の気）：{guide.GoodKanshi}");
        sb.AppendLine($"・おすすめの過ごし方：{guide.Action}");
        sb.AppendLine();

        // The Length check guards the one-character Substring below. Only the first stem of
        // PrimaryStems is used as the key.
        if (PremiumReadingLibrary.Enabled && chart.Shugojin is not null && chart.Shugojin.PrimaryStems.Length > 0)
        {
            var primaryStem = chart.Shugojin.PrimaryStems.Substring(0, 1);
            var shugojinDeep = PremiumReadingLibrary.FindShugojinStem(primaryStem);
            if (shugojinDeep is not null)
            {
                sb.AppendLine($"【守護神の活かし方の深読み\u3000{primaryStem}】");
                sb.AppendLine(shugojinDeep.Body);
                sb.AppendLine();
            }
        }

        // === 五行バランス ===
        sb.AppendLine("【五行バランス】");
        // OrderByDescending is stable, so among tied scores the first in ElementScores order
        // becomes strongest and the last tied low score becomes weakest. For example, scores 木3,
        // 火1, 土1 give strongest 木 and weakest 土.
        var ranked = chart.ElementScores.OrderByDescending(kv => kv.Value).ToList();
        var strongest = ranked[0].Key;
        var weakest = ranked[^1].Key;
        // The 0.# format drops a zero fraction and keeps one decimal, so 2.0 prints as 2 and 3.5
        // as 3.5.
        sb.AppendLine($"最も強い気は{strongest}（{ranked[0].Value:0.#}）、最も弱い気は{weakest}（{ranked[^1].Value:0.#}）です。" +
                      $"強い{strongest}は長所として活かし、弱い{weakest}は補う行動（{ReadingMaster.ElementBody(weakest)}のケア）を意識すると整います。");
        sb.AppendLine($"{strongest}が強い人は{ElementStrength(strongest)}が持ち味になりやすく、一方で{weakest}が弱いと{ElementWeak(weakest)}が課題として出やすい傾向です。");
        sb.AppendLine($"日々の暮らしでは、不足する{weakest}の気（{ReadingMaster.ElementBody(weakest)}に関わる養生・色・季節）を少しずつ補うと、心身のバランスが取りやすくなります。");
        sb.AppendLine();

        if (PremiumReadingLibrary.Enabled)
        {
            var strong = PremiumReadingLibrary.FindElementStrongDeep(strongest);
            if (strong is not null)
            {
                sb.AppendLine($"【五行バランスの深読み\u3000最も強い{strongest}】");
                sb.AppendLine(strong.Body);
                sb.AppendLine();
            }

            var weak = PremiumReadingLibrary.FindElementWeakDeep(weakest);
            if (weak is not null)
            {
                sb.AppendLine($"【五行バランスの深読み\u3000補いたい{weakest}】");
                sb.AppendLine(weak.Body);
                sb.AppendLine();
            }
        }

        // === 大運 ===
        sb.AppendLine("【大運（10年ごとの運の流れ）】");
        sb.AppendLine($"{chart.LuckStartNote}。大運は10年ごとに人生のテーマと運気の質が変わる、後天運の大きな波です。");
        // Age is the difference in calendar years only, ignoring month and day. Someone born in
        // year Y counts as 35 throughout year Y+35, even before their birthday. Math.Max keeps a
        // future birth year at 0.
        var currentAge = Math.Max(0, DateTime.Now.Year - chart.Input.BirthDate.Year);
        // Stays null when no cycle's inclusive StartAge..EndAge range covers the computed age, and
        // the current-cycle sentences here and in the deep dive are then skipped.
        LuckCycle? currentLuck = chart.LuckCycles.FirstOrDefault(l => currentAge >= l.StartAge && currentAge <= l.EndAge);
        foreach (var l in chart.LuckCycles.Take(6))
        {
            // Energy points are appended only in Show mode, and the void marker only for cycles
            // flagged IsTenchusatsu.
            sb.AppendLine($"・{l.StartAge}〜{l.EndAge}歳 {l.Pillar.Kanji}（{l.Shusei}・{l.Jusei}{(chart.Profile.EnergyDisplay == EnergyDisplayMode.Show ? $"{l.JuseiEnergy}点" : "")}）" +
                          $"{(l.IsTenchusatsu ? $"＝{chart.Profile.VoidLabel}の大運" : "")}");
        }
        // Peak and rest are chosen from all cycles, not just the six listed above. Ties go to the
        // earliest cycle, and an empty list throws.
        var peak = chart.LuckCycles.OrderByDescending(l => l.JuseiEnergy).First();
        var rest = chart.LuckCycles.OrderBy(l => l.JuseiEnergy).First();
        sb.AppendLine($"エネルギーが最も高まる盛運期は{peak.StartAge}〜{peak.EndAge}歳（{peak.Jusei}）。勝負・拡大・大きな決断に向く時期です。");
        sb.AppendLine($"最も静かになる充電期は{rest.StartAge}〜{rest.EndAge}歳（{rest.Jusei}）。守りと内面の充実、次への準備に充てると後で活きます。");
        if (currentLuck is not null)
        {
            sb.AppendLine($"現在は{currentLuck.StartAge}〜{currentLuck.EndAge}歳の{currentLuck.Pillar.Kanji}の大運。" +
                          $"{currentLuck.Shusei}の働き（{ReadingMaster.StarEssence(currentLuck.Shusei)}）が前面に出る期間で、{ReadingMaster.StarAdvice(currentLuck.Shusei)}。");
        }
        sb.AppendLine();

        // === 年運 ===
        sb.AppendLine("【年運（今年からの流れ）】");
        // Only the first three annual entries are shown. A void year swaps the star advice for a
        // fixed rest-first sentence.
        foreach (var a in chart.AnnualFortunes.Take(3))
        {
            sb.AppendLine($"・{a.Year}年（{a.Age}歳）{a.Pillar.Kanji}：{a.Shusei}の年。" +
                          $"{(a.IsTenchusatsu ? chart.Profile.VoidLabel + "の年のため、攻めより充電が吉。" : ReadingMaster.StarEssence(a.Shusei) + "を意識すると流れに乗れます。")}");
        }
        sb.AppendLine();

        // The premium passages use only the first annual entry, which the section heading presents
        // as this year.
        if (PremiumReadingLibrary.Enabled && chart.AnnualFortunes.Count > 0)
        {
            var annual = chart.AnnualFortunes[0];
            var shuseiDeep = PremiumReadingLibrary.FindAnnualShusei(annual.Shusei);
            if (shuseiDeep is not null)
            {
                sb.AppendLine($"【年運の深読み\u3000{annual.Year}年：{annual.Shusei}の年】");
                sb.AppendLine(shuseiDeep.Body);
                sb.AppendLine();
            }

            var juseiDeep = PremiumReadingLibrary.FindAnnualJusei(annual.Jusei);
            if (juseiDeep is not null)
            {
                sb.AppendLine($"【年運の深読み\u3000{annual.Year}年：{annual.Jusei}のエネルギー】");
                sb.AppendLine(juseiDeep.Body);
                sb.AppendLine();
            }
        }

        if (chart.Koun.Years.Count > 0)
        {
            sb.AppendLine("【運気の流れ（後天運の合冲・天中殺）】");
            sb.AppendLine(chart.Koun.Summary);
            // Lists only years that are void or have relations, capped at six. The chusatsu note
            // is printed even when no year qualifies.
            foreach (var ky in chart.Koun.Years.Where(y => y.IsTenchusatsu || y.Relations.Count > 0).Take(6))
            {
                var rel = ky.Relations.Count > 0 ? "（" + string.Join("・", ky.Relations) + "）" : "";
                sb.AppendLine($"・{ky.Year}年（{ky.Age}歳）{ky.Kanji}：{ky.Headline}{rel}");
            }
            sb.AppendLine(chart.Koun.LuckChusatsuNote);
            sb.AppendLine();
        }

        // Runs after currentLuck has been computed above, so the theme block can reuse the same
        // current-cycle choice.
        AppendThemeDeepDive(sb, chart, themeKey, chest, currentLuck);

        // === 開運 ===
        sb.AppendLine("【開運の指針】");
        sb.AppendLine($"第一に、胸の{chest.Star}が示す{ReadingMaster.StarEssence(chest.Star)}を抑え込まず、日々の選択基準にすること。");
        sb.AppendLine($"第二に、{chart.Tenchusatsu.GroupName}の宿命的なテーマ（{TenchusatsuKeyword(chart.Tenchusatsu.GroupName)}）から逃げないこと。");
        if (chart.Shugojin is not null)
        {
            sb.AppendLine($"第三に、守護神{chart.Shugojin.PrimaryStems}（{chart.Shugojin.PrimaryElement}の気）を生活に取り入れることです。");
        }

        sb.AppendLine();
        sb.AppendLine("【むすび】");
        sb.AppendLine($"算命学は「自然に沿って生きる」ための学問です。{name}様の星は、欠点を直すためではなく、持ち味を場面に応じて使い分けるための地図としてお使いください。");

        sb.AppendLine();
        sb.AppendLine("【本書の位置づけ・免責】");
        sb.AppendLine("本鑑定は算命学に基づく傾向の整理であり、将来の結果を保証するものではありません。蔵干・人体星図・立運・守護神の算法は流派により細部が異なりますが、本書は高尾系標準に基づいて計算しています。医療・法律・税務・投資など専門領域の判断は、必ず各分野の専門家へご相談ください。");

        // The quality check runs on the complete text, fixed wording included, and the same string
        // fills both text fields of the DTO.
        var text = sb.ToString();
        var warnings = QualityCheck(text);
        return new ReadingTextDto(text, text, warnings);
    }

    /// <summary>
    /// Appends four numbered subsections for the resolved theme key. When premium is enabled it
    /// then appends star-by-domain passages, and a closing current-decade note when currentLuck is
    /// present. It re-reads body positions itself, so the same missing-position throw applies.
    /// </summary>
    private static void AppendThemeDeepDive(
        StringBuilder sb,
        ChartResult chart,
        string themeKey,
        JintaiStar chest,
        LuckCycle? currentLuck)
    {
        var name = chart.Input.DisplayName;
        var head = chart.JintaiStars.First(j => j.Position == "頭");
        var rightHand = chart.JintaiStars.First(j => j.Position == "右手");
        var leftHand = chart.JintaiStars.First(j => j.Position == "左手");
        var stomach = chart.JintaiStars.First(j => j.Position == "腹");

        // The default branch serves 総合鑑定 and any key not listed. 恋愛/結婚 and 仕事/転職 share branches
        // and differ only in the heading text.
        switch (themeKey)
        {
            case "恋愛":
            case "結婚":
                sb.AppendLine($"【{themeKey}の深掘り①\u3000愛し方の型】");
                sb.AppendLine($"胸の{chest.Star}を持つ{name}様の愛し方は、{ReadingMaster.StarForTheme(chest.Star, "恋愛")}。");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り②\u3000パートナーへ向ける顔】");
                sb.AppendLine($"配偶者の宮である右手は{rightHand.Star}。パートナーには{ReadingMaster.StarEssence(rightHand.Star)}で接します。{ReadingMaster.StarForTheme(rightHand.Star, "恋愛")}。");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り③\u3000ご縁が動く時期】");
                AppendTimingLines(sb, chart, "支合・三合の年や、右手（配偶者の宮）の星と同系の星が巡る年にご縁が動きやすくなります");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り④\u3000長続きの鍵】");
                sb.AppendLine($"{chart.Tenchusatsu.GroupName}の宿命を持つ二人三脚では、{ReadingMaster.TenchusatsuAdvice(chart.Tenchusatsu.GroupName)}。");
                break;

            case "仕事":
            case "転職":
                sb.AppendLine($"【{themeKey}の深掘り①\u3000適職の核】");
                sb.AppendLine($"元命{chart.Genmei}が示す中心テーマから、{ReadingMaster.StarForTheme(chart.Genmei, "仕事")}。");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り②\u3000社会での顔・働き方】");
                sb.AppendLine($"上司や社会に向ける頭の星は{head.Star}。組織や目上との場では{ReadingMaster.StarEssence(head.Star)}が表に出ます。{ReadingMaster.StarForTheme(head.Star, "仕事")}。");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り③\u3000動く時期・控える時期】");
                // Only the timing sentence differs between 転職 and 仕事. Both write to the same
                // builder.
                AppendTimingLines(themeKey == "転職" ? sb : sb, chart, themeKey == "転職"
                    ? "転職や独立は、天中殺の年を避け、車騎星・牽牛星・龍高星が巡る年に動くと流れに乗りやすくなります"
                    : "昇進・拡大は天中殺明けの年が好機です");
                sb.AppendLine();
                sb.AppendLine($"【{themeKey}の深掘り④\u3000飛躍の条件】");
                sb.AppendLine($"エネルギー{chart.EnergyTotal}点の体力配分として、{EnergyAdvice(chart.ShenStrength.Verdict)}");
                break;

            case "健康":
                sb.AppendLine("【健康の深掘り①\u3000五行と体質の傾向】");
                // OrderBy picks the first of any tied lowest scores. The balance section's
                // ranked[^1] picks the last of them, so with ties the two sections can name
                // different weak elements.
                var weakest = chart.ElementScores.OrderBy(kv => kv.Value).First();
                var strongest = chart.ElementScores.OrderByDescending(kv => kv.Value).First();
                sb.AppendLine($"最も弱い{weakest.Key}の気は{ReadingMaster.ElementBody(weakest.Key)}に、過剰な{strongest.Key}の気は{ReadingMaster.ElementBody(strongest.Key)}に出やすい傾向です（体質の目安であり医療診断ではありません）。");
                sb.AppendLine();
                sb.AppendLine("【健康の深掘り②\u3000養生の方針】");
                sb.AppendLine($"エネルギー{chart.EnergyTotal}点（{EnergyBand(chart.ShenStrength.Verdict)}）の方は、{EnergyHealthAdvice(chart.ShenStrength.Verdict)}");
                sb.AppendLine();
                sb.AppendLine("【健康の深掘り③\u3000体調の波の時期】");
                AppendTimingLines(sb, chart, "天中殺の年・日支と冲になる年は疲れをためやすいため、検診と休養を先に予定へ入れてください");
                sb.AppendLine();
                sb.AppendLine("【健康の深掘り④\u3000日々の整え方】");
                // With no guardian, the fallback literal makes the phrase read 守護神の気 instead of
                // naming an element.
                sb.AppendLine($"守護神{chart.Shugojin?.PrimaryElement ?? "の気"}を補う食・色・季節の過ごし方を取り入れ、睡眠時間を一定に保つことが第一です。体調の不安は早めに医療機関へご相談ください。");
                break;

            case "金運":
                sb.AppendLine("【金運の深掘り①\u3000財の質】");
                // Takes the first body star that is 禄存星 or 司禄星 in JintaiStars order, and falls
                // back to the chest star. The next line mentions the star only when one of these
                // was actually found.
                var wealthStar = chart.JintaiStars.FirstOrDefault(j => j.Star is "禄存星" or "司禄星")?.Star ?? chest.Star;
                sb.AppendLine($"{(chart.JintaiStars.Any(j => j.Star is "禄存星" or "司禄星") ? $"人体星図に{wealthStar}を持ち、" : "")}{ReadingMaster.StarForTheme(wealthStar, "金運")}。");
                sb.AppendLine();
                sb.AppendLine("【金運の深掘り②\u3000稼ぎ方の型】");
                sb.AppendLine($"元命{chart.Genmei}の働きから、{ReadingMaster.StarForTheme(chart.Genmei, "仕事")}。その延長線上にお金の入り口があります。");
                sb.AppendLine();
                sb.AppendLine("【金運の深掘り③\u3000財運が動く時期】");
                AppendTimingLines(sb, chart, "禄存星・司禄星が巡る年は実入りが、天中殺の年は出費の整理が中心になります");
                sb.AppendLine();
                sb.AppendLine("【金運の深掘り④\u3000散財への注意】");
                sb.AppendLine($"{chart.Tenchusatsu.GroupName}の期間の大きな買い物・保証・投機は判断が揺れやすいため、金額の上限を先に決めておくことをおすすめします。");
                break;

            default:
                sb.AppendLine("【総合の深掘り①\u3000人生の主軸】");
                sb.AppendLine($"元命{chart.Genmei}と胸の{chest.Star}が重なる方向＝{ReadingMaster.StarEssence(chest.Star)}が、迷ったときに戻る場所です。");
                sb.AppendLine();
                sb.AppendLine("【総合の深掘り②\u3000対人の要】");
                sb.AppendLine($"目上・上司には頭の{head.Star}（{ReadingMaster.StarEssence(head.Star)}）、配偶者には右手の{rightHand.Star}、友人・仲間には左手の{leftHand.Star}で接する使い分けを理解すると、人間関係の誤解が減ります。");
                sb.AppendLine();
                sb.AppendLine("【総合の深掘り③\u3000時の活かし方】");
                AppendTimingLines(sb, chart, "大運の節目と天中殺を手帳に書き込み、攻める年と整える年を分けてください");
                sb.AppendLine();
                sb.AppendLine("【総合の深掘り④\u3000四分野のバランス】");
                sb.AppendLine($"仕事は{ReadingMaster.StarForTheme(chart.Genmei, "仕事")}。恋愛・家庭は{ReadingMaster.StarForTheme(rightHand.Star, "恋愛")}。" +
                              $"金運は{ReadingMaster.StarForTheme(chest.Star, "金運")}。健康は睡眠と{chart.ElementScores.OrderBy(kv => kv.Value).First().Key}の気の補いが要です。");
                break;
        }

        sb.AppendLine();

        // Pairs the chest star with the position relevant to the theme. The default theme adds two
        // domains, each with a different partner star.
        if (PremiumReadingLibrary.Enabled)
        {
            switch (themeKey)
            {
                case "恋愛":
                case "結婚":
                    AppendShuseiDomainDeepDive(sb, "恋愛・結婚", chest, rightHand);
                    break;
                case "仕事":
                case "転職":
                    AppendShuseiDomainDeepDive(sb, "仕事・適職", chest, head);
                    break;
                case "健康":
                    AppendShuseiDomainDeepDive(sb, "健康・体調管理", chest);
                    break;
                case "金運":
                    AppendShuseiDomainDeepDive(sb, "金運", chest);
                    break;
                default:
                    AppendShuseiDomainDeepDive(sb, "対人関係", chest, leftHand);
                    AppendShuseiDomainDeepDive(sb, "学び・成長", chest, stomach);
                    break;
            }
        }

        if (currentLuck is not null)
        {
            sb.AppendLine("【いまの10年をどう使うか】");
            sb.AppendLine($"現在の大運{currentLuck.Pillar.Kanji}（{currentLuck.Shusei}・{currentLuck.Jusei}）は、{ReadingMaster.StarEssence(currentLuck.Shusei)}が試される期間です。" +
                          $"{(currentLuck.IsTenchusatsu ? "天中殺の大運でもあるため、形を広げるより中身を育てる10年と心得てください。" : "この10年のうちに、テーマに沿った種まきを意識してください。")}");
            sb.AppendLine();
        }
    }

    /// <summary>
    /// Distinct makes a star shared by two positions, such as chest and right hand, print its
    /// passage once.
    /// </summary>
    private static void AppendShuseiDomainDeepDive(StringBuilder sb, string domain, params JintaiStar[] stars)
    {
        foreach (var star in stars.Select(s => s.Star).Distinct())
        {
            var deep = PremiumReadingLibrary.FindShuseiDomain(star, domain);
            if (deep is null)
            {
                continue;
            }

            sb.AppendLine($"【{star}の{domain}】");
            sb.AppendLine(deep.Body);
            sb.AppendLine();
        }
    }

    /// <summary>
    /// Both the hit list and the nayin list feed the technique keys, so deep passages can appear
    /// even when only the second list has entries.
    /// </summary>
    private static IEnumerable<string> NatalIsouTechniques(ChartResult chart)
    {
        return IsouComboLibrary.ResolveNatalTechniques(chart.IsouHits, chart.NayinRichin);
    }

    /// <summary>
    /// Uses at most the first two upcoming void years, joined the same way as in the void section.
    /// </summary>
    private static void AppendTimingLines(StringBuilder sb, ChartResult chart, string guide)
    {
        var upcomingYearsText = string.Join("年・", chart.Tenchusatsu.UpcomingYears.Take(2));
        sb.AppendLine(chart.Tenchusatsu.UpcomingYears.Count > 0 ? $"{guide}。直近の{chart.Profile.VoidLabel}は{upcomingYearsText}年です。" : $"{guide}。");
    }

    /// <summary>
    /// Any group name outside the six listed gets a generic phrase.
    /// </summary>
    private static string TenchusatsuKeyword(string group) => group switch
    {
        "子丑天中殺" => "目上に頼らず自力で足場を築くこと",
        "寅卯天中殺" => "横のつながりに頼らない独立",
        "辰巳天中殺" => "現実と精神のバランス",
        "午未天中殺" => "後進との距離の取り方",
        "申酉天中殺" => "家庭との心の通い合い",
        "戌亥天中殺" => "精神性を学ぶこと",
        _ => "欠けを活かすこと"
    };

    private static string ElementStrength(string element) => element switch
    {
        "木" => "向上心・成長力・まっすぐな行動力",
        "火" => "情熱・表現力・人を照らす華やかさ",
        "土" => "安定感・包容力・現実を支える堅実さ",
        "金" => "けじめ・実行力・物事を仕上げる力",
        "水" => "知性・柔軟さ・流れを読む適応力",
        _ => "持ち味"
    };

    private static string ElementWeak(string element) => element switch
    {
        "木" => "決断や踏み出しに迷いが出ること",
        "火" => "自己表現や人前での発信が控えめになること",
        "土" => "地に足をつけて続けることへの根気",
        "金" => "区切りをつける・割り切ることの苦手さ",
        "水" => "情報収集や柔軟な方向転換のしにくさ",
        _ => "補いたい面"
    };

    /// <summary>
    /// Every verdict other than 身強 or 身弱, null included, is reported as 身中. The two advice helpers
    /// below follow the same rule.
    /// </summary>
    private static string EnergyBand(string verdict) => verdict switch
    {
        "身強" => "身強",
        "身弱" => "身弱",
        _ => "身中"
    };

    private static string EnergyAdvice(string verdict) => verdict switch
    {
        "身強" => "持久戦に強い反面、力の置き場がないと空回りします。大きな役割を引き受けるほど安定します。",
        "身弱" => "短期集中と省エネ運転が向く型です。長時間の消耗戦を避け、質で勝負してください。",
        _ => "出力と休息のバランスが取れた型です。無理な背伸びより、継続が最大の武器になります。"
    };

    private static string EnergyHealthAdvice(string verdict) => verdict switch
    {
        "身強" => "動いて発散するほうが整う体質です。運動不足がそのまま不調につながります。",
        "身弱" => "疲れを翌日に持ち越さないことが最優先です。休む予定を先に確保してください。",
        _ => "規則正しい生活で十分整います。季節の変わり目の無理だけ控えてください。"
    };

    /// <summary>
    /// Ordinal substring checks, one warning per banned phrase however often it occurs. Warnings
    /// are only reported and the text is never altered.
    /// </summary>
    private static IReadOnlyList<string> QualityCheck(string text)
    {
        var warnings = new List<string>();
        var banned = new[] { "必ず成功", "絶対に", "100%", "不幸になる", "死ぬ", "破滅" };
        foreach (var word in banned)
        {
            if (text.Contains(word, StringComparison.Ordinal))
            {
                warnings.Add($"断定・恐怖訴求の表現が含まれています: 「{word}」");
            }
        }

        return warnings;
    }
}
