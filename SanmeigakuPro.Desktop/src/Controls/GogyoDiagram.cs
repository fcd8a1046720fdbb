/*
 * Draws the five-element cycle as a pentagon of clickable discs, with arrows on the outer ring
 * from each element to the next and star arrows to the element two steps on, followed by a legend
 * and a caption. _selected holds the clicked index or null. Each click toggles it and rebuilds the
 * whole canvas, which is also rebuilt on size changes and after each arrange. A selection thickens
 * and brightens the two arrows leaving that element, enlarges its disc and rewrites the caption.
 * The arrow loops and CaptionText share one index rule: i + 1 is generated and i + 2 is overcome,
 * both wrapping.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Controls;

/// <summary>Five-element cycle diagram: outer arrows for 相生 (generating), inner star for 相剋 (overcoming),
/// clicking an element highlights its two relations and updates the caption.</summary>
public sealed class GogyoDiagram : Control
{
    /// <summary>
    /// Order matters because relations come from index offsets; for example, index 4 generates
    /// index 0 and overcomes index 1.
    /// </summary>
    private static readonly string[] Elements = ["木", "火", "土", "金", "水"];
    /// <summary>
    /// Null means no selection; the value survives redraws caused by resizing.
    /// </summary>
    private int? _selected;
    private readonly Canvas _canvas = new();

    public GogyoDiagram()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        SizeChanged += (_, _) => Redraw();
        MinHeight = 320;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;
    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size(double.IsInfinity(constraint.Width) ? 340 : constraint.Width, double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(size);
        return size;
    }
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        Redraw();
        return arrangeBounds;
    }

    /// <summary>
    /// Puts element i on the circle, starting at the top and stepping 360 / 5 = 72 degrees
    /// clockwise.
    /// </summary>
    private static Point Vertex(double cx, double cy, double radius, int i)
    {
        var angle = -Math.PI / 2 + Math.PI * 2 * i / Elements.Length;
        return new Point(cx + radius * Math.Cos(angle), cy + radius * Math.Sin(angle));
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        var width = ActualWidth <= 0 ? 340 : ActualWidth;
        var height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        // 92 is reserved below the graph for the legend and caption, yet the graph keeps at least
        // 140 even in a shorter control.
        var captionHeight = 92.0;
        var graphHeight = Math.Max(140, height - captionHeight);
        var cx = width / 2;
        var cy = graphHeight / 2 + 6;
        // Keeps 45 per side horizontally and 34 per side for the discs, with 60 as the minimum; at
        // 340 by 320, graphHeight is 228, so the radius is min(250, 228) / 2 - 34 = 80.
        var radius = Math.Max(60, Math.Min(width - 90, graphHeight) / 2 - 34);
        var generateColor = ChartColors.New("#22A06B");
        var overcomeColor = ChartColors.New("#D64545");

        // Arrows first so the element discs stay on top
        for (var i = 0; i < Elements.Length; i++)
        {
            var from = Vertex(cx, cy, radius, i);
            var to = Vertex(cx, cy, radius, (i + 1) % Elements.Length);
            // Only arrows leaving the selected element are lit; arrows arriving at it stay dim.
            var lit = _selected == i;
            // A shrink of 24 pulls both ends back from the disc centres so the line stops near the
            // disc edge, whose radius is 21 to 24.
            AddArrow(from, to, generateColor, lit ? 3.2 : 1.8, lit ? 1.0 : 0.55, 24);
        }
        for (var i = 0; i < Elements.Length; i++)
        {
            var from = Vertex(cx, cy, radius, i);
            // Stepping two vertices joins non-adjacent corners, which traces the star.
            var to = Vertex(cx, cy, radius, (i + 2) % Elements.Length);
            var lit = _selected == i;
            AddArrow(from, to, overcomeColor, lit ? 2.8 : 1.4, lit ? 0.95 : 0.4, 26);
        }

        for (var i = 0; i < Elements.Length; i++)
        {
            var point = Vertex(cx, cy, radius, i);
            var lit = _selected == i;
            var color = ChartColors.Element(Elements[i]);
            var disc = new Ellipse
            {
                Width = lit ? 48 : 42,
                Height = lit ? 48 : 42,
                Fill = lit ? new SolidColorBrush(Color.FromArgb(24, 79, 70, 229)) : Brushes.White,
                Stroke = color,
                StrokeThickness = lit ? 3 : 2,
                Cursor = System.Windows.Input.Cursors.Hand
            };
            // A per-iteration copy is needed because the for-loop variable is shared, so every
            // handler would otherwise see its final value of 5.
            var index = i;
            // Clicking the selected disc clears the selection, and clicking another disc moves it
            // there.
            disc.MouseLeftButtonDown += (_, _) => { _selected = _selected == index ? null : index; Redraw(); };
            Canvas.SetLeft(disc, point.X - disc.Width / 2);
            Canvas.SetTop(disc, point.Y - disc.Height / 2);
            _canvas.Children.Add(disc);
            // The glyph ignores hit testing so clicks on the character reach the disc beneath it.
            var label = new TextBlock { Text = Elements[i], FontSize = 18, FontWeight = FontWeights.Bold, Foreground = color, IsHitTestVisible = false };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, point.X - label.DesiredSize.Width / 2);
            Canvas.SetTop(label, point.Y - label.DesiredSize.Height / 2);
            _canvas.Children.Add(label);
        }

        // The legend starts 14 below the graph, and the caption begins 16 below the legend.
        var legendY = graphHeight + 14;
        AddLegendDot(10, legendY, generateColor);
        AddLabel("相生（生み出す）", 24, legendY - 7, ChartColors.Muted, 11.5);
        AddLegendDot(160, legendY, overcomeColor);
        AddLabel("相剋（抑える）", 174, legendY - 7, ChartColors.Muted, 11.5);
        // The caption wraps within the control width less 20, but never narrower than 220.
        var caption = new TextBlock { Text = CaptionText(), FontSize = 12.5, Foreground = ChartColors.Ink, TextWrapping = TextWrapping.Wrap, Width = Math.Max(220, width - 20) };
        Canvas.SetLeft(caption, 10);
        Canvas.SetTop(caption, legendY + 16);
        _canvas.Children.Add(caption);
    }

    private string CaptionText()
    {
        // With a selection, the text names the element, the one it generates and the one it
        // overcomes, which matches the lit arrows.
        if (_selected is not int i) return "五行（木・火・土・金・水）は、外周の矢印がお互いを生み出す「相生」、星形の矢印がお互いを抑える「相剋」の関係を表します。丸をクリックすると、その五行の相生・相剋の先を強調表示します。";
        var element = Elements[i];
        var generates = Elements[(i + 1) % Elements.Length];
        var overcomes = Elements[(i + 2) % Elements.Length];
        return $"「{element}」は「{generates}」を生み（相生）、「{overcomes}」を剋します（相剋）。もう一度クリックすると選択を解除します。";
    }

    private void AddLegendDot(double x, double y, Brush color)
    {
        // Subtracting 5 from y centres the 10-high dot vertically on the legend row.
        var dot = new Ellipse { Width = 10, Height = 10, Fill = color };
        Canvas.SetLeft(dot, x);
        Canvas.SetTop(dot, y - 5);
        _canvas.Children.Add(dot);
    }

    private void AddLabel(string text, double x, double y, Brush color, double fontSize)
    {
        var label = new TextBlock { Text = text, FontSize = fontSize, Foreground = color };
        Canvas.SetLeft(label, x);
        Canvas.SetTop(label, y);
        _canvas.Children.Add(label);
    }

    /// <summary>
    /// Draws a line between the points, shortened by shrink at both ends, with a triangular head at
    /// its midpoint pointing toward to; points closer than 0.01 draw nothing.
    /// </summary>
    private void AddArrow(Point from, Point to, Brush color, double thickness, double opacity, double shrink)
    {
        var dx = to.X - from.X;
        var dy = to.Y - from.Y;
        var length = Math.Sqrt(dx * dx + dy * dy);
        if (length < 0.01) return;
        var ux = dx / length;
        var uy = dy / length;
        // Capped at half the length minus 1 so the two ends never cross; with length 40 and shrink
        // 24, the cap is 19.
        var shrunk = Math.Min(shrink, length / 2 - 1);
        var start = new Point(from.X + ux * shrunk, from.Y + uy * shrunk);
        var end = new Point(to.X - ux * shrunk, to.Y - uy * shrunk);
        _canvas.Children.Add(new Line { X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y, Stroke = color, StrokeThickness = thickness, Opacity = opacity });
        // arrow head at the midpoint
        var normalX = -uy;
        var normalY = ux;
        var midX = (start.X + end.X) / 2;
        var midY = (start.Y + end.Y) / 2;
        var headBase = new Point(midX - ux * 8, midY - uy * 8);
        // The head is 0.2 more opaque than its line, capped at 1, so it stays visible on dim
        // arrows.
        var head = new System.Windows.Shapes.Polygon { Fill = color, Opacity = Math.Min(1, opacity + 0.2) };
        head.Points.Add(new Point(midX + ux * 8, midY + uy * 8));
        head.Points.Add(new Point(headBase.X + normalX * 5, headBase.Y + normalY * 5));
        head.Points.Add(new Point(headBase.X - normalX * 5, headBase.Y - normalY * 5));
        _canvas.Children.Add(head);
    }
}
