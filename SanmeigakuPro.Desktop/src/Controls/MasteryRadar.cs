/*
 * Draws a radar chart from the dashboard's MasterySummary. It draws one spoke per category, four
 * concentric grid rings, a name and average-percent label beyond each spoke tip, and a filled
 * polygon with a dot at each category's average. The control subscribes to the current shell's
 * Dashboard PropertyChanged so that a MasterySummary change triggers a full redraw. Size changes
 * and every arrange pass also clear and rebuild the canvas.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Controls;

public sealed class MasteryRadar : Control
{
    private readonly Canvas _canvas = new();
    /// <summary>
    /// Kept so the handler can be detached from the previous dashboard when the data context
    /// changes.
    /// </summary>
    private ShellViewModel? _shell;

    public MasteryRadar()
    {
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += OnDataContextChanged;
        SizeChanged += (_, _) => Redraw();
        // MinHeight also serves as the fallback height when measuring and redrawing.
        MinHeight = 260;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        var size = new Size(double.IsInfinity(constraint.Width) ? 320 : constraint.Width, double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(size);
        return size;
    }

    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        Redraw();
        return arrangeBounds;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Detaching first stops the previous dashboard from driving redraws of this control once
        // the data context has moved on.
        if (_shell is not null) _shell.Dashboard.PropertyChanged -= OnDashboardPropertyChanged;
        _shell = e.NewValue as ShellViewModel;
        if (_shell is not null) _shell.Dashboard.PropertyChanged += OnDashboardPropertyChanged;
        Redraw();
    }
    /// <summary>
    /// A null property name signals that all properties changed, so it is handled like a
    /// MasterySummary change.
    /// </summary>
    private void OnDashboardPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) { if (e.PropertyName is null or "MasterySummary") Redraw(); }

    private void Redraw()
    {
        _canvas.Children.Clear();
        var summaries = _shell?.Dashboard.MasterySummary;
        if (summaries is null || summaries.Count == 0) return;

        var count = summaries.Count;
        var w = ActualWidth <= 0 ? 320 : ActualWidth;
        var h = ActualHeight <= 0 ? MinHeight : ActualHeight;
        var cx = w / 2;
        var cy = h / 2 + 2;
        // The 48 px margin leaves room for the labels drawn at 1.16× radius, and the radius never
        // drops below 50; a 320×260 control gives 260/2 − 48 = 82.
        var radius = Math.Max(50, Math.Min(w, h) / 2 - 48);
        Point Vertex(double ratio, int index)
        {
            // Index 0 sits at the top (−π/2), and later indices go clockwise because y grows
            // downward; four categories give spokes at top, right, bottom and left.
            var angle = -Math.PI / 2 + Math.PI * 2 * index / count;
            return new Point(cx + radius * ratio * Math.Cos(angle), cy + radius * ratio * Math.Sin(angle));
        }
        foreach (var ratio in new[] { 0.25, 0.5, 0.75, 1.0 })
        {
            var poly = new Polygon { Stroke = ChartColors.Grid, StrokeThickness = 1, Fill = Brushes.Transparent };
            for (var i = 0; i < count; i++) poly.Points.Add(Vertex(ratio, i));
            _canvas.Children.Add(poly);
        }
        for (var i = 0; i < count; i++)
        {
            var edge = Vertex(1, i);
            _canvas.Children.Add(new Line { X1 = cx, Y1 = cy, X2 = edge.X, Y2 = edge.Y, Stroke = ChartColors.Grid, StrokeThickness = 1 });
            // Each label is measured with unbounded size so DesiredSize gives its natural extent,
            // which centres it on the point beyond the spoke tip.
            var label = Vertex(1.16, i);
            var tb = new TextBlock { Text = summaries[i].CategoryDisplayName, FontSize = 12, FontWeight = FontWeights.SemiBold, Foreground = ChartColors.Ink };
            tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(tb, label.X - tb.DesiredSize.Width / 2);
            Canvas.SetTop(tb, label.Y - tb.DesiredSize.Height / 2);
            _canvas.Children.Add(tb);
            var percentage = AveragePercent(summaries[i]);
            var pct = new TextBlock { Text = $"{percentage:0}%", FontSize = 9.5, Foreground = ChartColors.Muted };
            pct.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(pct, label.X - pct.DesiredSize.Width / 2);
            // The percentage sits 13 px below the label's centre point, under the category name.
            Canvas.SetTop(pct, label.Y + 13);
            _canvas.Children.Add(pct);
        }
        var shape = new Polygon { Stroke = ChartColors.Accent, StrokeThickness = 2, Fill = ChartColors.New("#4F46E5") };
        // Opacity is set on the fill brush only, so the accent outline stays fully opaque.
        shape.Fill.Opacity = 0.16;
        // Clamping to [0.03, 1] keeps a 0% category visibly off the centre (about 2.5 px at radius
        // 82) and keeps values above 100 on the outer ring.
        for (var i = 0; i < count; i++) shape.Points.Add(Vertex(Math.Clamp(AveragePercent(summaries[i]) / 100d, 0.03, 1), i));
        _canvas.Children.Add(shape);
        for (var i = 0; i < count; i++)
        {
            var p = Vertex(Math.Clamp(AveragePercent(summaries[i]) / 100d, 0.03, 1), i);
            var dot = new Ellipse { Width = 7, Height = 7, Fill = ChartColors.Accent };
            Canvas.SetLeft(dot, p.X - 3.5); Canvas.SetTop(dot, p.Y - 3.5);
            _canvas.Children.Add(dot);
        }
    }

    /// <summary>
    /// Takes the unweighted mean of topic percentages, and a category without topics counts as 0%;
    /// the polygon, the dots and the percent labels all use this value.
    /// </summary>
    private static double AveragePercent(CategoryMasterySummary summary)
        => summary.Topics.Count == 0 ? 0 : summary.Topics.Average(t => t.PercentCorrect);
}
