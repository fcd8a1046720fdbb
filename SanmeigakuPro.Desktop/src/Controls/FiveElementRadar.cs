/*
 * Draws a five-axis radar of element strengths from the presenter's ElementRadar list onto a
 * private canvas that is the control's only child. The canvas is cleared and rebuilt on
 * data-context and size changes and after each arrange. Each rebuild lays down grid rings and
 * spokes, labels every axis with its element and score, and then adds the filled data shape and
 * one coloured dot per corner. Children added later paint over earlier ones, so the data shape
 * covers the grid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Controls;

/// <summary>The five-element structure radar: one axis per element, fed presenter data stored as normalised 0..1 ratios.</summary>
public sealed class FiveElementRadar : Control
{
    private readonly Canvas _canvas = new();

    public FiveElementRadar()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 240;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;
    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size(double.IsInfinity(constraint.Width) ? 280 : constraint.Width, double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(size);
        return size;
    }
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        Redraw();
        return arrangeBounds;
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        // Without a ShellViewModel that has a Presenter, the already cleared canvas stays empty.
        if (DataContext is not ShellViewModel { Presenter: { } presenter }) return;
        IReadOnlyList<ElementRadarPoint> points = presenter.ElementRadar;
        // Fewer than five entries draws nothing; with more, only the first five are used.
        if (points.Count < 5) return;
        var width = ActualWidth <= 0 ? 280 : ActualWidth;
        var height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        var cx = width / 2;
        var cy = height / 2 + 4;
        // Leaves 34 on each side for labels but never goes below 40; at 280 by 240 this gives 240
        // / 2 - 34 = 86.
        var radius = Math.Max(40, Math.Min(width, height) / 2 - 34);

        // the wheel: first axis at the top, then clockwise
        Point Vertex(double ratio, int i)
        {
            // Each axis is 72 degrees further round, starting from minus 90, which points up
            // because canvas y grows downward. The ratio scales the distance, so 1.0 lands on the
            // outer ring.
            var angle = -Math.PI / 2 + Math.PI * 2 * i / 5;
            return new Point(cx + radius * ratio * Math.Cos(angle), cy + radius * ratio * Math.Sin(angle));
        }

        // Draws a regular pentagon at the given fraction of the radius; a null fill becomes
        // transparent.
        void Polygon(double ratio, System.Windows.Media.Brush stroke, double thickness, System.Windows.Media.Brush? fillBrush)
        {
            var poly = new System.Windows.Shapes.Polygon { Stroke = stroke, StrokeThickness = thickness, Fill = fillBrush ?? System.Windows.Media.Brushes.Transparent };
            for (var i = 0; i < 5; i++) poly.Points.Add(Vertex(ratio, i));
            _canvas.Children.Add(poly);
        }

        foreach (var level in new[] { 0.25, 0.5, 0.75, 1.0 }) Polygon(level, ChartColors.Grid, 1, null);
        for (var i = 0; i < 5; i++)
        {
            var spoke = Vertex(1.0, i);
            _canvas.Children.Add(new Line { X1 = cx, Y1 = cy, X2 = spoke.X, Y2 = spoke.Y, Stroke = ChartColors.Grid, StrokeThickness = 1 });
            // Labels are centred at 1.18 of the radius, just outside the outer ring, and each
            // score is placed 9 below its label's centre.
            var labelPoint = Vertex(1.18, i);
            var label = new TextBlock { Text = points[i].Element, FontSize = 14, FontWeight = FontWeights.SemiBold, Foreground = ChartColors.Element(points[i].Element) };
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, labelPoint.X - label.DesiredSize.Width / 2);
            Canvas.SetTop(label, labelPoint.Y - label.DesiredSize.Height / 2);
            _canvas.Children.Add(label);
            // The "0.#" format drops a zero decimal, so 3.0 shows as "3" and 2.46 as "2.5".
            var scoreLabel = new TextBlock { Text = points[i].Score.ToString("0.#"), FontSize = 9.5, Foreground = ChartColors.Muted };
            scoreLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(scoreLabel, labelPoint.X - scoreLabel.DesiredSize.Width / 2);
            Canvas.SetTop(scoreLabel, labelPoint.Y + 9);
            _canvas.Children.Add(scoreLabel);
        }

        var shape = new System.Windows.Shapes.Polygon { Stroke = ChartColors.Accent, StrokeThickness = 2, Fill = ChartColors.New("#4F46E5") };
        // Only the fill brush is made translucent, so the outline keeps full strength.
        shape.Fill.Opacity = 0.16;
        // Clamping to 0.04..1 keeps a zero element as a visible corner just off the centre and
        // holds values above 1 on the outer ring.
        for (var i = 0; i < 5; i++) shape.Points.Add(Vertex(Math.Clamp(points[i].Ratio, 0.04, 1), i));
        _canvas.Children.Add(shape);
        for (var i = 0; i < 5; i++)
        {
            // The same clamp as the shape, so every dot sits exactly on a corner.
            var point = Vertex(Math.Clamp(points[i].Ratio, 0.04, 1), i);
            var dot = new Ellipse { Width = 7, Height = 7, Fill = ChartColors.Element(points[i].Element) };
            Canvas.SetLeft(dot, point.X - 3.5);
            Canvas.SetTop(dot, point.Y - 3.5);
            _canvas.Children.Add(dot);
        }
    }
}
