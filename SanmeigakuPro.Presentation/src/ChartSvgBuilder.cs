/*
 * Turns an already computed chart into standalone SVG documents, one string per chart. Each
 * builder appends elements to its own StringBuilder and returns a complete <svg> with a fixed
 * viewBox. Build calls eight builders in a fixed order. DayCalendarSvg is separate and takes its
 * own inputs. The builders share only read-only colors, lookup tables and the coordinate helpers
 * RadarPoint, BranchPoint, KanshiAngle and KanshiPoint. TenchusatsuTimelineSvg and
 * SixtyKanshiWheelSvg read DateTime.Now, so their output depends on when they run.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>
/// Builds the chart SVG set (人体図・五行レーダー・運気サイクルカーブ) from a computed ChartResult.
/// Pure string building — no Avalonia dependency, so it stays unit-testable.
/// </summary>
public static class ChartSvgBuilder
{
    /// <summary>
    /// Palette shared by every builder: Navy for main text and default marks, Gold for captions and
    /// natal highlights, Enji for 天中殺 and clash marks, Ink for body text, and Line for grid and
    /// border strokes.
    /// </summary>
    private const string Navy = "#0C2236";
    private const string Gold = "#B08534";
    private const string Enji = "#8A2433";
    private const string Ink = "#1A1410";
    private const string Line = "#D8CDB6";
    /// <summary>
    /// Cell fills for the timeline: a light tint for a 天中殺 year and a deeper one when the year is
    /// also double 天中殺.
    /// </summary>
    private const string TenchusatsuTint = "#F2DEE0";
    private const string DoubleTenchusatsuTint = "#D9A6AC";

    /// <summary>
    /// The list order is the order the SVGs are built in: body grid, radar, luck-cycle curve, void
    /// timeline, annual curve, relation arcs, branch wheel, sixty wheel.
    /// </summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter)
        => [JintaiSvg(presenter), FiveElementRadarSvg(presenter.Chart.ElementScores),
            FortuneCurveSvg(presenter.Chart.LuckCycles), TenchusatsuTimelineSvg(presenter.Chart.AnnualFortunes, presenter.Chart.LuckCycles),
            AnnualEnergyCurveSvg(presenter.Chart.AnnualFortunes),
            IsouRelationSvg(presenter.Chart), CosmicWheelSvg(presenter.Chart), SixtyKanshiWheelSvg(presenter.Chart)];

    /// <summary>
    /// Lays out a 3x3 grid of fixed cells inside a 460x400 viewBox, then draws the 告戒線 lines
    /// between cell centers.
    /// </summary>
    public static string JintaiSvg(ChartPresenter p)
    {
        var sb = new StringBuilder();

        // Cells sit on a 150x126 pitch starting at (10,10), with a 10px gap between them; for
        // example col 2, row 2 puts the cell's top-left at (310,262). All three text lines are
        // centered on x+70.
        void Cell(int col, int row, string title, string main, string sub)
        {
            int x = 10 + col * 150, y = 10 + row * 126;
            sb.Append($"<rect x='{x}' y='{y}' width='140' height='116' fill='#FBF7EE' stroke='{Line}' stroke-width='1.2'/>");
            sb.Append($"<text x='{x + 70}' y='{y + 24}' text-anchor='middle' font-size='13' fill='{Gold}'>{title}</text>");
            sb.Append($"<text x='{x + 70}' y='{y + 60}' text-anchor='middle' font-size='22' font-weight='bold' fill='{Navy}'>{main}</text>");
            sb.Append($"<text x='{x + 70}' y='{y + 92}' text-anchor='middle' font-size='11' fill='{Ink}'>{sub}</text>");
        }

        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 460 400' font-family='serif'>");
        // The top-left corner is an empty frame so the grid stays a full 3x3.
        Cell(0, 0, "", "", "");
        Cell(1, 0, "頭", p.Head.Star, $"{p.Head.SourceLabel}");
        // The three 従星 period cells go to the top-right, bottom-left and bottom-right corners.
        // Each has a title built from its period and body position and shows its energy as the
        // caption.
        Cell(2, 0, $"{p.EarlyJusei.Period}（{p.EarlyJusei.BodyPosition}）", p.EarlyJusei.Star, $"エネルギー {p.EarlyJusei.Energy}");
        Cell(0, 1, "右手", p.RightHand.Star, $"{p.RightHand.SourceLabel}");
        Cell(1, 1, "胸（元命）", p.Chest.Star, $"{p.Chest.SourceLabel}");
        Cell(2, 1, "左手", p.LeftHand.Star, $"{p.LeftHand.SourceLabel}");
        Cell(0, 2, $"{p.LateJusei.Period}（{p.LateJusei.BodyPosition}）", p.LateJusei.Star, $"エネルギー {p.LateJusei.Energy}");
        Cell(1, 2, "腹", p.Belly.Star, $"{p.Belly.SourceLabel}");
        Cell(2, 2, $"{p.MiddleJusei.Period}（{p.MiddleJusei.BodyPosition}）", p.MiddleJusei.Star, $"エネルギー {p.MiddleJusei.Energy}");
        // SVG paints in document order, so the lines and their midpoint arrowheads go after the
        // opaque cell rectangles, which would otherwise hide them.
        AppendKokusenLines(sb, p.Chart.Kokusen);
        sb.Append("</svg>");
        return sb.ToString();
    }

    // Center of each 人体図 cell: position name -> (x, y), matching the 140x116 grid above.
    private static readonly Dictionary<string, (double X, double Y)> JintaiPositionCenters = new()
    {
        ["頭"] = (160 + 70, 10 + 58),
        ["右手"] = (10 + 70, 136 + 58),
        ["胸"] = (160 + 70, 136 + 58),
        ["左手"] = (310 + 70, 136 + 58),
        ["腹"] = (160 + 70, 262 + 58),
    };

    /// <summary>
    /// Colors keyed by 五行 name. These are the same hex values as the radar's colors array.
    /// </summary>
    private static readonly Dictionary<string, string> ElementColors = new()
    {
        ["木"] = "#2E7D46",
        ["火"] = "#C0392B",
        ["土"] = "#B07D2B",
        ["金"] = "#8C8C8C",
        ["水"] = "#2E5E8C",
    };

    /// <summary>
    /// Draws one straight line per 告戒線 between its two 人体図 cells, with a small arrowhead at the
    /// line's midpoint pointing toward the end cell.
    /// Color follows the start cell's 五行 (green 木 / red 火 / brown 土 / gray 金 / blue 水).
    /// </summary>
    private static void AppendKokusenLines(StringBuilder sb, IReadOnlyList<KokusenLine> kokusen)
    {
        // Only the five positions in JintaiPositionCenters can be connected. A line naming any
        // other position is dropped entirely, including its arrow.
        foreach (var line in kokusen)
        {
            if (!JintaiPositionCenters.TryGetValue(line.FromPosition, out var from)
                || !JintaiPositionCenters.TryGetValue(line.ToPosition, out var to))
            {
                continue;
            }

            // An element not in the table falls back to Navy.
            string color = ElementColors.GetValueOrDefault(line.FromElement, Navy);
            sb.Append(FormattableString.Invariant($"<line x1='{from.X:0.#}' y1='{from.Y:0.#}' x2='{to.X:0.#}' y2='{to.Y:0.#}' stroke='{color}' stroke-width='2' stroke-opacity='0.55'/>"));

            // Arrowhead at the midpoint, pointing from from -> to.
            double dx = to.X - from.X, dy = to.Y - from.Y;
            // Worked example for 右手 (80,194) to 左手 (380,194): dx=300, so length=300 and the unit
            // vector is (1,0). The midpoint is (230,194), the tip is (238,194), and the base
            // corners are (222,199) and (222,189).
            double length = Math.Sqrt(dx * dx + dy * dy);
            // When both ends share a position, the direction is undefined and dividing by the
            // length would blow up. The zero-length line has already been appended, but no arrow
            // is drawn.
            if (length < 0.01)
            {
                continue;
            }

            double ux = dx / length, uy = dy / length;
            const double size = 8;
            // Rotating the unit vector by 90° gives the sideways direction; the base corners sit
            // 5px to each side of it.
            double px = -uy, py = ux; // perpendicular for the arrowhead base width
            double tipX = (from.X + to.X) / 2 + ux * size, tipY = (from.Y + to.Y) / 2 + uy * size;
            double b1X = (from.X + to.X) / 2 - ux * size + px * 5;
            double b1Y = (from.Y + to.Y) / 2 - uy * size + py * 5;
            double b2X = (from.X + to.X) / 2 - ux * size - px * 5;
            double b2Y = (from.Y + to.Y) / 2 - uy * size - py * 5;
            sb.Append(FormattableString.Invariant($"<polygon points='{tipX:0.#},{tipY:0.#} {b1X:0.#},{b1Y:0.#} {b2X:0.#},{b2Y:0.#}' fill='{color}' fill-opacity='0.85'/>"));
        }
    }

    /// <summary>
    /// Draws a five-axis radar centered at (150,140). Four reference pentagons come first, then the
    /// score polygon, then a label and value per axis.
    /// </summary>
    public static string FiveElementRadarSvg(IReadOnlyDictionary<string, double> scores)
    {
        string[] order = ["木", "火", "土", "金", "水"];
        string[] colors = ["#2E7D46", "#C0392B", "#B07D2B", "#8C8C8C", "#2E5E8C"];
        // Radii are scaled against the largest score, with a floor of 1. When the largest score is
        // 8, a 木 score of 4 sits at radius 50. When all scores are below 1, they are drawn at
        // their raw value against 1. Enumerable.Max throws on an empty sequence, so scores must
        // hold at least one entry.
        double max = Math.Max(1, scores.Values.Max());
        const double maxR = 100;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 300 290' font-family='serif'>");
        // The rings sit at radii 25, 50, 75 and 100.
        for (int ring = 1; ring <= 4; ring++)
        {
            string rp = string.Join(" ", Enumerable.Range(0, 5).Select(i =>
            {
                var pt = RadarPoint(i, maxR * ring / 4.0);
                return pt.X.ToString("0.#", CultureInfo.InvariantCulture) + "," + pt.Y.ToString("0.#", CultureInfo.InvariantCulture);
            }));
            sb.Append($"<polygon points='{rp}' fill='none' stroke='{Line}' stroke-width='0.8'/>");
        }
        string dp = string.Join(" ", Enumerable.Range(0, 5).Select(i =>
        {
            // A missing element counts as 0, which puts its vertex at the center.
            double v = scores.GetValueOrDefault(order[i]);
            var pt = RadarPoint(i, maxR * v / max);
            return pt.X.ToString("0.#", CultureInfo.InvariantCulture) + "," + pt.Y.ToString("0.#", CultureInfo.InvariantCulture);
        }));
        sb.Append($"<polygon points='{dp}' fill='#4F46E5' fill-opacity='0.15' stroke='{Navy}' stroke-width='2'/>");
        for (int i = 0; i < 5; i++)
        {
            // The element name sits 20px outside the outer ring, with the numeric score printed
            // 17px below it.
            var (lx, ly) = RadarPoint(i, maxR + 20);
            sb.Append(FormattableString.Invariant($"<text x='{lx:0.#}' y='{ly + 5:0.#}' text-anchor='middle' font-size='15' font-weight='bold' fill='{colors[i]}'>{order[i]}</text>"));
            double v = scores.GetValueOrDefault(order[i]);
            sb.Append(FormattableString.Invariant($"<text x='{lx:0.#}' y='{ly + 22:0.#}' text-anchor='middle' font-size='10' fill='{Ink}'>{v:0.#}</text>"));
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Plots one point per luck cycle at its 従星 energy. Points are joined by a polyline path,
    /// colored by 天中殺 status, and labeled with the pillar above and the age range and 従星 below the
    /// baseline.
    /// </summary>
    public static string FortuneCurveSvg(IReadOnlyList<LuckCycle> cycles)
    {
        const double w = 640, h = 260, left = 40, right = 16, top = 24, bottom = 170;
        double maxEnergy = 12;
        // Maps energy 0..12 onto y 170..24, so energy 6 lands at 170 - 146*6/12 = 97. Values above
        // 12 land above the top margin.
        double Y(int energy) => bottom - (bottom - top) * energy / maxEnergy;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {w} {h}' font-family='serif'>");
        sb.Append($"<line x1='{left}' y1='{Y(0)}' x2='{w - right}' y2='{Y(0)}' stroke='{Line}' stroke-width='1'/>");

        // Points spread evenly from x=40 to x=600. With 10 cycles the slot is 560/9 ≈ 62.2. A
        // single cycle avoids dividing by zero and sits at x=40. An empty list yields an empty
        // path and no points.
        double slot = (w - 2 * left) / Math.Max(1, cycles.Count - 1);
        var points = new System.Text.StringBuilder();
        for (int i = 0; i < cycles.Count; i++)
        {
            double x = left + i * slot, y = Y(cycles[i].JuseiEnergy);
            points.Append(i == 0 ? FormattableString.Invariant($"M{x:0.#},{y:0.#}") : FormattableString.Invariant($" L{x:0.#},{y:0.#}"));
        }
        sb.Append($"<path d='{points}' fill='none' stroke='{Navy}' stroke-width='2.2'/>");
        for (int i = 0; i < cycles.Count; i++)
        {
            var c = cycles[i];
            double x = left + i * slot, y = Y(c.JuseiEnergy);
            // Cycles flagged as 天中殺 get an Enji dot; all others get Navy.
            string color = c.IsTenchusatsu ? Enji : Navy;
            sb.Append(FormattableString.Invariant($"<circle cx='{x:0.#}' cy='{y:0.#}' r='4' fill='{color}'/>"));
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{y - 10:0.#}' text-anchor='middle' font-size='11' fill='{Ink}'>{c.Pillar.Kanji}</text>"));
            // The age range and 従星 rows are fixed at 18 and 34px under the bottom of the plot
            // area, regardless of the point's height.
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{bottom + 18}' text-anchor='middle' font-size='10' fill='{Ink}'>{c.StartAge}-{c.EndAge}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{bottom + 34}' text-anchor='middle' font-size='10' fill='{Gold}'>{c.Jusei}</text>"));
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// One month grid: seven column headers, then one 84x60 cell per calendar day of <paramref name="year"/>/<paramref name="month"/>
    /// (weekday position from the real date, not list index), colored by auspiciousness tier ◎/○/△/▲, with the day number,
    /// the 日建 kanji, the mark, and (on 天中殺 days) a small <paramref name="voidLabel"/> caption. Pure string building,
    /// no Avalonia dependency.
    /// </summary>
    public static string DayCalendarSvg(IReadOnlyList<AuspiciousDay> days, int year, int month, string voidLabel)
    {
        // The leading blank cells come from the weekday of the 1st. For example, a month starting
        // on a Wednesday gives offset 3. With 31 days that makes ceil(34/7) = 5 rows and a height
        // of 34 + 5*64 + 16 = 370.
        var first = new DateOnly(year, month, 1);
        int offset = (int)first.DayOfWeek; // Sunday=0..Saturday=6, matching the 日月火水木金土 header order
        // The row count is derived from days.Count, while each day's cell is placed by its own day
        // number. The list order therefore doesn't matter, but its length sets the height.
        int rows = (int)Math.Ceiling((days.Count + offset) / 7.0);
        // Width is 7 columns of 88px plus 10px margins on both sides, which is 636.
        const int width = 10 * 2 + 88 * 7;
        int height = 34 + rows * 64 + 16;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {width} {height}' font-family='serif'>");

        string[] headers = ["日", "月", "火", "水", "木", "金", "土"];
        for (int i = 0; i < 7; i++)
        {
            // The Saturday header uses Navy and the Sunday header uses Enji; weekdays use Ink.
            string color = i == 6 ? Navy : i == 0 ? Enji : Ink; // 土曜=紺, 日曜=朱, 平日=墨
            sb.Append($"<text x='{10 + i * 88 + 44}' y='24' text-anchor='middle' font-size='13' fill='{color}'>{headers[i]}</text>");
        }

        foreach (var d in days)
        {
            // Worked example: day 17 with offset 3 gives cell 19, which is column 5, row 2, with
            // its top-left at (450,162).
            int cell = offset + d.Date.Day - 1;
            int column = cell % 7, row = cell / 7;
            int x = 10 + column * 88, y = 34 + row * 64;
            // Only ◎, ○ and △ have their own colors. ▲ and any other mark fall through to gray.
            string color = d.Mark switch
            {
                "◎" => "#1F9D57",
                "○" => "#2F77C7",
                "△" => "#D8943B",
                _ => "#6B7280",
            };
            // 天中殺 days get a pale red fill behind the whole cell; all other days are white.
            sb.Append($"<rect x='{x}' y='{y}' width='84' height='60' fill='{(d.IsTenchusatsuDay ? "#F7ECEC" : "#FFFFFF")}' stroke='{Line}' stroke-width='0.8'/>");
            sb.Append($"<text x='{x + 8}' y='{y + 18}' font-size='13' font-weight='bold' fill='{Ink}'>{d.Date.Day}</text>");
            sb.Append($"<text x='{x + 84 - 14}' y='{y + 18}' text-anchor='end' font-size='14' font-weight='bold' fill='{color}'>{d.Mark}</text>");
            sb.Append($"<text x='{x + 8}' y='{y + 38}' font-size='12' fill='{Navy}'>{d.Kanji}</text>");
            if (d.IsTenchusatsuDay)
            {
                sb.Append($"<text x='{x + 8}' y='{y + 54}' font-size='9' fill='{Enji}'>{voidLabel}</text>");
            }
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Horizontal 天中殺 timeline: one 84-wide cell per <see cref="AnnualFortune"/> row in one continuous
    /// strip, each with the year, the 年干支 kanji, and the 年齢. 天中殺 rows are tinted and outlined like
    /// <see cref="FortuneCurveSvg"/>; years that are double 天中殺 against <paramref name="luckCycles"/> get a
    /// deeper tint. The cell of <see cref="DateTime.Now"/>'s year gets a small ▲ marker just below it.
    /// </summary>
    public static string TenchusatsuTimelineSvg(IReadOnlyList<AnnualFortune> years, IReadOnlyList<LuckCycle>? luckCycles = null)
    {
        // Each year takes a 90px slot, with an 84px cell plus a 6px gap and a 6px left margin. An
        // empty list still gets a one-slot-wide canvas.
        double width = Math.Max(1, years.Count) * 90 + 6;
        const double height = 182;
        int thisYear = DateTime.Now.Year;
        // A null luckCycles becomes an empty list before it is handed to the double-year check.
        IReadOnlyList<LuckCycle> cycles = luckCycles ?? [];
        var sb = new StringBuilder();
        sb.Append(FormattableString.Invariant($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {width:0.#} {height:0.#}' font-family='serif'>"));

        for (int i = 0; i < years.Count; i++)
        {
            var f = years[i];
            double x = 6 + i * 90;
            // DoubleTenchusatsuAnalyzer.IsDoubleYear makes the double-year decision from the
            // cycles, the row's age and the row's own 天中殺 flag.
            bool isDoubleTenchu = DoubleTenchusatsuAnalyzer.IsDoubleYear(cycles, f.Age, f.IsTenchusatsu);
            // The fill takes the first match in this order: double-year tint, then single 天中殺
            // tint, then the plain paper color. The outline is Enji for any 天中殺 year, double or
            // not.
            string fill = isDoubleTenchu ? DoubleTenchusatsuTint : f.IsTenchusatsu ? TenchusatsuTint : "#FBF7EE";
            string stroke = f.IsTenchusatsu ? Enji : Line;
            sb.Append(FormattableString.Invariant($"<rect x='{x:0.#}' y='{30d:0.#}' width='{84d:0.#}' height='{118d:0.#}' fill='{fill}' stroke='{stroke}' stroke-width='1.1'/>"));
            sb.Append(FormattableString.Invariant($"<text x='{x + 42:0.#}' y='{50d:0.#}' text-anchor='middle' font-size='12' fill='{Navy}'>{f.Year}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x + 42:0.#}' y='{90d:0.#}' text-anchor='middle' font-size='21' font-weight='bold' fill='{Navy}'>{f.Pillar.Kanji}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x + 42:0.#}' y='{116d:0.#}' text-anchor='middle' font-size='12' fill='{Ink}'>{f.Age}</text>"));
            // Every row whose Year equals the current calendar year gets the marker, so the output
            // changes with the clock.
            if (f.Year == thisYear)
            {
                double cx = x + 42;
                double tickY = 160;
                // An upward-pointing triangle with its base at y=160 and its apex at 151, just
                // under the cell bottom at 148.
                sb.Append(FormattableString.Invariant($"<polygon points='{cx - 6:0.#},{tickY:0.#} {cx + 6:0.#},{tickY:0.#} {cx:0.#},{tickY - 9:0.#}' fill='{Navy}'/>"));
            }
        }

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Yearly energy curve: one point per <see cref="AnnualFortune"/> row at its 十二大従星 energy,
    /// laid out like <see cref="FortuneCurveSvg"/>, labeled with the year and its 従星.
    /// </summary>
    public static string AnnualEnergyCurveSvg(IReadOnlyList<AnnualFortune> years)
    {
        // The geometry, energy scale and path construction match FortuneCurveSvg. Only the data
        // source and the bottom label change: the year instead of the age range.
        const double w = 640, h = 260, left = 40, right = 16, top = 24, bottom = 170;
        double maxEnergy = 12;
        double Y(int energy) => bottom - (bottom - top) * energy / maxEnergy;
        var sb = new StringBuilder();
        sb.Append($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {w} {h}' font-family='serif'>");
        sb.Append($"<line x1='{left}' y1='{Y(0)}' x2='{w - right}' y2='{Y(0)}' stroke='{Line}' stroke-width='1'/>");

        // The same even spread from x=40 to x=600, with the same guard so that one row does not
        // divide by zero.
        double slot = (w - 2 * left) / Math.Max(1, years.Count - 1);
        var points = new StringBuilder();
        for (int i = 0; i < years.Count; i++)
        {
            double x = left + i * slot, y = Y(years[i].JuseiEnergy);
            points.Append(i == 0 ? FormattableString.Invariant($"M{x:0.#},{y:0.#}") : FormattableString.Invariant($" L{x:0.#},{y:0.#}"));
        }
        sb.Append($"<path d='{points}' fill='none' stroke='{Navy}' stroke-width='2.2'/>");
        for (int i = 0; i < years.Count; i++)
        {
            var f = years[i];
            double x = left + i * slot, y = Y(f.JuseiEnergy);
            // Yearly 天中殺 rows get Enji dots, matching the coloring of the cycle curve.
            string color = f.IsTenchusatsu ? Enji : Navy;
            sb.Append(FormattableString.Invariant($"<circle cx='{x:0.#}' cy='{y:0.#}' r='4' fill='{color}'/>"));
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{y - 10:0.#}' text-anchor='middle' font-size='11' fill='{Ink}'>{f.Pillar.Kanji}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{bottom + 18}' text-anchor='middle' font-size='10' fill='{Ink}'>{f.Year}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{bottom + 34}' text-anchor='middle' font-size='10' fill='{Gold}'>{f.Jusei}</text>"));
        }
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>五行レーダーの頂点座標: 中心 (150, 140) から上を起点に時計回り72°刻み。</summary>
    internal static (double X, double Y) RadarPoint(int i, double r)
    {
        // i=0 starts at -90°, which is straight up in SVG's downward y-axis. For example, i=1 with
        // r=100 lands at angle -18°, at about (245.1,109.1).
        double ang = -Math.PI / 2 + i * 2 * Math.PI / 5;
        return (150 + r * Math.Cos(ang), 140 + r * Math.Sin(ang));
    }

    /// <summary>子丑寅…亥 を上(0°)から時計回りに30°刻みで等間隔に12分割した12点座標。</summary>
    internal static (double X, double Y) BranchPoint(string branch)
    {
        // The wheel is centered at (240,236) with radius 190. 子 (index 0) sits at the top,
        // (240,46), and index 3 lands at 0°, (430,236).
        int index = Sexagenary.BranchIndex(branch); // 子=0 .. 亥=11
        double ang = (-90 + index * 30) * Math.PI / 180;
        return (240 + 190 * Math.Cos(ang), 236 + 190 * Math.Sin(ang));
    }

    // Isou kinds drawn by IsouRelationSvg, each with its edge label.
    private static readonly (string Kind, string Label)[] IsouRelationKinds =
    {
        ("干合", "干合"),
        ("支合", "支合"),
        ("三合会局", "三合"),
        ("正気半会", "半会"),
        ("雑気半会", "半会"), // same single 半会 label
        ("方三位", "方三位"),
        ("支冲", "冲"),
        ("刑", "刑"),
        ("害", "害"),
        ("破", "破"),
        ("天剋地冲", "天剋地冲"),
    };

    /// <summary>IsouRelationSvg が描画対象とする Isou kind の集合。</summary>
    public static readonly IReadOnlyCollection<string> IsouRelationRelevantKinds = IsouRelationKinds.Select(k => k.Kind).ToArray();

    /// <summary>
    /// 四柱相関関係図: the 年柱/月柱/日柱 boxes in one row, with one labeled arc per pillar pair that an
    /// Isou hit connects. 三合会局/方三位 connect all three pairs; a 半会 connects the pillars carrying its
    /// two member branches; every other kind names its pillars directly in its members text.
    /// Pure string building, no Avalonia dependency — consistent with every other builder here.
    /// </summary>
    public static string IsouRelationSvg(ChartResult chart)
    {
        // A relation is drawn between pillars by matching branch text against these three natal
        // branches.
        string yearBranch = chart.YearPillar.Pillar.Branch;
        string monthBranch = chart.MonthPillar.Pillar.Branch;
        string dayBranch = chart.DayPillar.Pillar.Branch;

        // The three boxes are 112x92 and start at x = 30, 174 and 318, which puts their centers at
        // 86, 230 and 374.
        const double yearX = 30, monthX = 174, dayX = 318, boxY = 96, boxW = 112, boxH = 92;
        var nodes = new Dictionary<string, double> // horizontal center of each pillar box
        {
            ["年"] = yearX + boxW / 2,
            ["月"] = monthX + boxW / 2,
            ["日"] = dayX + boxW / 2,
        };

        // A branch shared by several pillars maps to all of them, so a 半会 can produce more than
        // one arc.
        var branchToPillars = new Dictionary<string, List<string>>(StringComparer.Ordinal);

        void AddBranchPillar(string pos, string branch)
        {
            if (!branchToPillars.TryGetValue(branch, out var list))
            {
                branchToPillars[branch] = list = [];
            }
            list.Add(pos);
        }

        AddBranchPillar("年", yearBranch);
        AddBranchPillar("月", monthBranch);
        AddBranchPillar("日", dayBranch);

        // Hits whose kind is not in IsouRelationKinds are ignored.
        var relevant = IsouRelationKinds.Select(k => k.Kind).ToHashSet(StringComparer.Ordinal);
        var edges = new List<(string From, string To, string Label)>();

        // The pair is ordered ordinally, so (月,日) and (日,月) collapse to one key. Deduplication
        // needs the same label too: different kinds on one pair each get their own arc. 正気半会 and
        // 雑気半会 both map to 半会 and therefore collapse.
        void AddEdge(string from, string to, string label)
        {
            // Canonical unordered pair (a <= b ordinally) — skip an edge already added with the same label.
            (string a, string b) = string.CompareOrdinal(from, to) <= 0 ? (from, to) : (to, from);
            if (edges.Any(e => e.From == a && e.To == b && e.Label == label))
            {
                return;
            }
            edges.Add((a, b, label));
        }

        foreach (var hit in chart.IsouHits)
        {
            if (!relevant.Contains(hit.Kind))
            {
                continue;
            }
            // The relevance check above guarantees First finds a match.
            string label = IsouRelationKinds.First(k => k.Kind == hit.Kind).Label;

            switch (hit.Kind)
            {
                case "三合会局" or "方三位":
                    // Spans all three pillars.
                    AddEdge("年", "月", label);
                    AddEdge("月", "日", label);
                    AddEdge("年", "日", label);
                    break;
                case "正気半会" or "雑気半会":
                    // Members are two branches — connect every pair of pillars carrying them.
                    {
                        // Only members splitting into exactly two '・'-separated parts draw
                        // anything. For example, "子・辰" with 年支=子, 月支=辰 and 日支=子 yields the arcs
                        // 年–月 and 日–月.
                        string[] parts = hit.Members.Split('・', StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length == 2)
                        {
                            var a = branchToPillars.GetValueOrDefault(parts[0], []);
                            var b = branchToPillars.GetValueOrDefault(parts[1], []);
                            foreach (string pa in a)
                            {
                                foreach (string pb in b)
                                {
                                    // This guard skips the case where both parts map to the same
                                    // pillar, which would otherwise make a self-loop.
                                    if (pa != pb)
                                    {
                                        AddEdge(pa, pb, label);
                                    }
                                }
                            }
                        }
                        break;
                    }
                default:
                    {
                        // 干合/支合/支冲/刑/害/破/天剋地冲 — members name their pillars (e.g. 年干/月支/日柱).
                        var names = Regex.Matches(hit.Members, "[年月日](?=[柱干支])")
                            .Select(m => m.Value).Distinct().ToList();
                        if (names.Count >= 2)
                        {
                            AddEdge(names[0], names[1], label);
                        }
                        break;
                    }
            }
        }

        var sb = new StringBuilder();
        sb.Append(FormattableString.Invariant($"<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 {460d:0.#} {210d:0.#}' font-family='serif'>"));

        // The difference in position tells whether two pillars are adjacent or 年 and 日, which are
        // two apart.
        var rowY = new Dictionary<string, int> { ["年"] = 0, ["月"] = 1, ["日"] = 2 };
        double boxMidY = boxY + boxH / 2;
        // Arcs start and end at the boxes' vertical middle and bulge upward.
        double baseY = boxMidY;
        // boxMidY is 96+46 = 142, so farBulge = 2*46+16 = 108 and the control point sits at y=34.
        // A quadratic curve peaks halfway toward its control point: 142 - 54 = 88, which is 8px
        // above the box tops at 96.
        double farBulge = 2 * (baseY - boxY) + 16; // 年/日: arcs higher so it clears the 月柱 box
        var hitCount = new Dictionary<(string From, string To), int>();
        for (int id = 0; id < edges.Count; id++)
        {
            var e = edges[id];
            var key = (e.From, e.To);
            // A counter per pair: the first arc on a pair gets the base bulge, the second adds 18,
            // and so on, so parallel arcs of different labels stack instead of overlapping.
            int dupIndex = hitCount.TryGetValue(key, out int n) ? n : 0;
            hitCount[key] = dupIndex + 1;

            bool far = Math.Abs(rowY[e.From] - rowY[e.To]) >= 2;
            // Adjacent pairs use a bulge of 30. Their control point is at y=112 and the label at
            // y=106, centered in the gap between boxes.
            double bulge = far ? farBulge : 30; // adjacent pillars
            bulge += dupIndex * 18; // extra depth per already-drawn parallel edge on the same pair

            double x1 = nodes[e.From];
            double y1 = boxMidY;
            double x2 = nodes[e.To];
            double y2 = boxMidY;
            double midX = (x1 + x2) / 2;
            double midY = baseY - bulge;
            sb.Append(FormattableString.Invariant($"<path d='M{x1:0.#},{y1:0.#} Q{midX:0.#},{midY:0.#} {x2:0.#},{y2:0.#}' fill='none' stroke='{Enji}' stroke-width='1.6' stroke-opacity='0.75'/>"));
            // Caption 6px above the curve's control point.
            double captionY = midY - 6;
            sb.Append(FormattableString.Invariant($"<text x='{midX:0.#}' y='{captionY:0.#}' text-anchor='middle' font-size='12' fill='{Enji}'>{e.Label}</text>"));
        }

        // The boxes are appended after the arcs, so they paint over the arc ends at their centers.
        void Box(double x, string posLabel, string kanji)
        {
            sb.Append(FormattableString.Invariant($"<rect x='{x:0.#}' y='{boxY:0.#}' width='{boxW:0.#}' height='{boxH:0.#}' fill='#FBF7EE' stroke='{Line}' stroke-width='1.2'/>"));
            sb.Append(FormattableString.Invariant($"<text x='{x + boxW / 2:0.#}' y='{boxY + 22:0.#}' text-anchor='middle' font-size='12' fill='{Gold}'>{posLabel}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{x + boxW / 2:0.#}' y='{boxY + 60:0.#}' text-anchor='middle' font-size='23' font-weight='bold' fill='{Navy}'>{kanji}</text>"));
        }
        Box(yearX, "年柱", chart.YearPillar.Pillar.Kanji);
        Box(monthX, "月柱", chart.MonthPillar.Pillar.Kanji);
        Box(dayX, "日柱", chart.DayPillar.Pillar.Kanji);
        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// Chord styles by kind: unions are gold, 支冲 is Enji, and 刑/害/破 are gray. Any other kind, such
    /// as 干合, 方三位 or 天剋地冲, gets no chord.
    /// </summary>
    private static readonly HashSet<string> CosmicWheelUnionKinds = new(StringComparer.Ordinal) { "支合", "正気半会", "雑気半会", "三合会局" };
    private static readonly HashSet<string> CosmicWheelOtherKinds = new(StringComparer.Ordinal) { "刑", "害", "破" };
    private const string CosmicWheelClashKind = "支冲";
    private const string CosmicWheelOtherColor = "#7A7A7A";

    /// <summary>60干支の円環上の角度: 1番目を上(0°)として時計回りに6°刻み (ラジアン)。</summary>
    internal static double KanshiAngle(int pillarIndex)
    {
        // Index 1 is at the top and each step adds 6°; index 16 reaches 0° (the right side), and
        // index 60 lands one step left of the top.
        double degree = -90 + (pillarIndex - 1) * 6;
        return degree * Math.PI / 180;
    }

    internal static (double X, double Y) KanshiPoint(int pillarIndex)
    {
        double angle = KanshiAngle(pillarIndex);
        // The ring is centered at (320,320) with radius 255, so index 1 sits at (320,65).
        return (320 + 255 * Math.Cos(angle), 320 + 255 * Math.Sin(angle));
    }

    /// <summary>
    /// 12支の円環: 年支・月支・日支の位置を金で強調し、各 Isou hit の支同士を弦で結ぶ
    /// (支合/三合会局/半会 → 金 2.4px、支冲 → 臙脂 2.4px、刑/害/破 → 灰 1.3px)。中央の枠に三柱の干支を表示する。
    /// </summary>
    public static string CosmicWheelSvg(ChartResult chart)
    {
        // Chords are appended first, then the twelve branch circles, then the center box. The
        // circles therefore cover the chord ends.
        var sb = new StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 480 480' font-family='serif'>");

        var pillarBranches = new (string Label, string Branch)[]
        {
            ("年支", chart.YearPillar.Pillar.Branch),
            ("月支", chart.MonthPillar.Pillar.Branch),
            ("日支", chart.DayPillar.Pillar.Branch),
        };

        // Which pillar labels sit on each natal branch.
        var pillarsAtBranch = new Dictionary<string, List<string>>(StringComparer.Ordinal);
        // A branch counts as natal when any pillar lands on it. Duplicate branches share one
        // entry.
        foreach ((string label, string branch) in pillarBranches)
        {
            if (!pillarsAtBranch.TryGetValue(branch, out var list))
            {
                pillarsAtBranch[branch] = list = [];
            }
            list.Add(label);
        }

        // One straight chord between every pair of branches named in a hit's members.
        foreach (var hit in chart.IsouHits)
        {
            // Members are scanned character by character. Only characters that are branches in
            // Sexagenary.Branches survive, so stems and separators drop out, and repeated branches
            // appear once.
            var branches = hit.Members
                .Where(ch => Array.IndexOf(Sexagenary.Branches, ch.ToString()) >= 0)
                .Select(ch => ch.ToString())
                .Distinct()
                .ToList();

            string color;
            double strokeWidth;
            if (CosmicWheelUnionKinds.Contains(hit.Kind))
            {
                color = Gold;
                strokeWidth = 2.4;
            }
            else if (hit.Kind == CosmicWheelClashKind)
            {
                color = Enji;
                strokeWidth = 2.4;
            }
            else if (CosmicWheelOtherKinds.Contains(hit.Kind))
            {
                color = CosmicWheelOtherColor;
                strokeWidth = 1.3;
            }
            else
            {
                continue;
            }

            // Every pair among the kept branches gets a chord; three branches give three chords. A
            // hit naming fewer than two distinct branches draws nothing.
            if (branches.Count >= 2)
            {
                for (int i = 0; i < branches.Count; i++)
                {
                    for (int j = i + 1; j < branches.Count; j++)
                    {
                        var (x1, y1) = BranchPoint(branches[i]);
                        var (x2, y2) = BranchPoint(branches[j]);
                        sb.Append(FormattableString.Invariant($"<line x1='{x1:0.#}' y1='{y1:0.#}' x2='{x2:0.#}' y2='{y2:0.#}' stroke='{color}' stroke-width='{strokeWidth:0.#}' stroke-opacity='0.6'/>"));
                    }
                }
            }
        }

        foreach (string branch in Sexagenary.Branches)
        {
            var (x, y) = BranchPoint(branch);
            bool isNatal = pillarsAtBranch.ContainsKey(branch);
            string fill = isNatal ? "#FBF3DE" : "#FBF7EE";
            string stroke = isNatal ? Gold : Line;
            // Natal branches get a warmer fill and a 2.4px gold ring; the rest get a thin Line
            // ring.
            double strokeWidth = isNatal ? 2.4 : 1.1;
            sb.Append(FormattableString.Invariant($"<circle cx='{x:0.#}' cy='{y:0.#}' r='{24d:0.#}' fill='{fill}' stroke='{stroke}' stroke-width='{strokeWidth:0.#}'/>"));
            string textColor = isNatal ? Navy : Ink;
            sb.Append(FormattableString.Invariant($"<text x='{x:0.#}' y='{y + 7:0.#}' text-anchor='middle' font-size='19' font-weight='bold' fill='{textColor}'>{branch}</text>"));
        }

        // The center box spans x 165–315 and y 188–284, and its three rows sit at y 212, 236 and
        // 260.
        double boxX = 165, boxY = 188;
        sb.Append(FormattableString.Invariant($"<rect x='{boxX:0.#}' y='{boxY:0.#}' width='{150d:0.#}' height='{96d:0.#}' fill='#FFFFFF' stroke='{Line}' stroke-width='1.2'/>"));

        void CenterRow(int row, string label, string kanji)
        {
            double lineY = boxY + 24 + row * 24;
            sb.Append(FormattableString.Invariant($"<text x='{boxX + 14:0.#}' y='{lineY:0.#}' font-size='11' fill='{Gold}'>{label}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{boxX + 150 - 14:0.#}' y='{lineY:0.#}' text-anchor='end' font-size='15' font-weight='bold' fill='{Navy}'>{kanji}</text>"));
        }
        CenterRow(0, "年柱", chart.YearPillar.Pillar.Kanji);
        CenterRow(1, "月柱", chart.MonthPillar.Pillar.Kanji);
        CenterRow(2, "日柱", chart.DayPillar.Pillar.Kanji);

        sb.Append("</svg>");
        return sb.ToString();
    }

    /// <summary>
    /// 60干支の円環: 命式の三柱を金で強調し、現在の大運 (紺の点) と年運 (臙脂の菱形) を外側に示す。
    /// 中央の枠に三柱・大運・年運の干支を表示する。
    /// </summary>
    public static string SixtyKanshiWheelSvg(ChartResult chart)
    {
        var sb = new StringBuilder();
        sb.Append("<svg xmlns='http://www.w3.org/2000/svg' viewBox='0 0 640 640' font-family='serif'>");
        int yearIndex = chart.YearPillar.Pillar.Index;
        int monthIndex = chart.MonthPillar.Pillar.Index;
        int dayIndex = chart.DayPillar.Pillar.Index;
        // Natal pillars that share a 干支 collapse into one highlighted position.
        var natalPillarIndexes = new HashSet<int> { yearIndex, monthIndex, dayIndex };

        int thisYear = DateTime.Now.Year;
        // Age is the plain difference in calendar years, floored at 0; someone born in 1990 counts
        // as 35 throughout 2025.
        int age = Math.Max(0, thisYear - chart.Input.BirthDate.Year);
        // The first cycle whose inclusive age range holds the age wins. With no match it falls
        // back to the first cycle, and with no cycles it is null.
        LuckCycle? currentCycle = chart.LuckCycles.FirstOrDefault(l => age >= l.StartAge && age <= l.EndAge) ?? chart.LuckCycles.FirstOrDefault();
        // The row for the current year is used when present, otherwise the first row. It is null
        // only when there are no annual rows.
        AnnualFortune? currentAnnual = chart.AnnualFortunes.FirstOrDefault(a => a.Year == thisYear) ?? chart.AnnualFortunes.FirstOrDefault();

        // Walks all 60 positions from 1. Each position draws its node, then its index number, then
        // any current-cycle or current-year marker at the same angle.
        for (int index = 1; index <= 60; index++)
        {
            var pillar = Sexagenary.PillarFromIndex(index);
            (double X, double Y) = KanshiPoint(index);
            bool isNatal = natalPillarIndexes.Contains(index);
            string fill = isNatal ? "#FBF3DE" : "#FBF7EE";
            string stroke = isNatal ? Gold : Line;
            double strokeWidth = isNatal ? 2 : 0.9;
            sb.Append(FormattableString.Invariant($"<circle cx='{X:0.#}' cy='{Y:0.#}' r='{12d:0.#}' fill='{fill}' stroke='{stroke}' stroke-width='{strokeWidth:0.#}'/>"));
            string textColor = isNatal ? Navy : Ink;
            string fontWeight = isNatal ? "bold" : "normal";
            sb.Append(FormattableString.Invariant($"<text x='{X:0.#}' y='{Y + 3.2:0.#}' text-anchor='middle' font-size='9' font-weight='{fontWeight}' fill='{textColor}'>{pillar.Kanji}</text>"));
            // Small index number just inside the ring.
            const double numberRadius = 255 - 26;
            double numberAngle = KanshiAngle(index);
            double numberX = 320 + numberRadius * Math.Cos(numberAngle);
            double numberY = 320 + numberRadius * Math.Sin(numberAngle);
            sb.Append(FormattableString.Invariant($"<text x='{numberX:0.#}' y='{numberY + 2.6:0.#}' text-anchor='middle' font-size='7' fill='{Line}'>{index}</text>"));
            if (currentCycle is not null && currentCycle.Pillar.Index == index)
            {
                double cycleRadius = 255 + 21;
                double cycleX = 320 + cycleRadius * Math.Cos(numberAngle);
                double cycleY = 320 + cycleRadius * Math.Sin(numberAngle);
                sb.Append(FormattableString.Invariant($"<circle cx='{cycleX:0.#}' cy='{cycleY:0.#}' r='4.2' fill='{Navy}'/>"));
            }
            if (currentAnnual is not null && currentAnnual.Pillar.Index == index)
            {
                double r = 255 + 34;
                double angle = KanshiAngle(index);
                double cx = 320 + r * Math.Cos(angle);
                double cy = 320 + r * Math.Sin(angle);
                // A diamond with 4.6px half-diagonals; at index 1 its top point is at y = 320 -
                // 289 - 4.6 ≈ 26.4, still inside the 640 viewBox.
                sb.Append(FormattableString.Invariant($"<polygon points='{cx:0.#},{cy - 4.6:0.#} {cx + 4.6:0.#},{cy:0.#} {cx:0.#},{cy + 4.6:0.#} {cx - 4.6:0.#},{cy:0.#}' fill='{Enji}'/>"));
            }
        }

        const double boxW = 172, boxH = 144;
        // The 172x144 box is centered on the wheel, at (234,248).
        double boxX = 320 - boxW / 2, boxY = 320 - boxH / 2;
        sb.Append(FormattableString.Invariant($"<rect x='{boxX:0.#}' y='{boxY:0.#}' width='{boxW:0.#}' height='{boxH:0.#}' fill='#FFFFFF' stroke='{Line}' stroke-width='1.2'/>"));

        void CenterRow(int row, string label, string kanji, string color)
        {
            double lineY = boxY + 24 + row * 24;
            sb.Append(FormattableString.Invariant($"<text x='{boxX + 14:0.#}' y='{lineY:0.#}' font-size='11' fill='{Gold}'>{label}</text>"));
            sb.Append(FormattableString.Invariant($"<text x='{boxX + boxW - 14:0.#}' y='{lineY:0.#}' text-anchor='end' font-size='15' font-weight='bold' fill='{color}'>{kanji}</text>"));
        }

        CenterRow(0, "年柱", chart.YearPillar.Pillar.Kanji, Navy);
        CenterRow(1, "月柱", chart.MonthPillar.Pillar.Kanji, Navy);
        CenterRow(2, "日柱", chart.DayPillar.Pillar.Kanji, Navy);
        // Without a current cycle or current-year row, the row shows a dash instead of a 干支.
        CenterRow(3, "大運", currentCycle?.Pillar.Kanji ?? "―", Navy);
        CenterRow(4, "年運", currentAnnual?.Pillar.Kanji ?? "―", Enji);

        sb.Append("</svg>");
        return sb.ToString();
    }
}
