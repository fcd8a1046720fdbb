/*
 * Plots a series of luck points as a line chart on a private canvas, picking the presenter's
 * life-period, annual or monthly curve according to Mode. The control hosts one Canvas as its only
 * visual and logical child. It clears and rebuilds every shape on that canvas whenever Mode, the
 * data context or the size changes, and after each arrange. Energy maps to a fixed 0 to 12
 * vertical scale with grid lines at 12, 8 and 4, then the curve, one dot per point and two text
 * rows per point.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Controls;

public sealed class EnergyCurve : Control
{
    /// <summary>
    /// Any string other than "annual" or "monthly", including the default "luck", selects the
    /// life-period curve; the change callback redraws at once because the chart is built from
    /// canvas children.
    /// </summary>
    public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
        nameof(Mode), typeof(string), typeof(EnergyCurve),
        new FrameworkPropertyMetadata("luck", FrameworkPropertyMetadataOptions.AffectsRender, (d, _) => ((EnergyCurve)d).Redraw()));

    public string Mode { get => (string)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

    private readonly Canvas _canvas = new();

    public EnergyCurve()
    {
        // Adding the canvas as a visual child, together with the VisualChildrenCount and
        // GetVisualChild overrides below, is what makes it render and receive layout.
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
        MinHeight = 230;
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;
    protected override Size MeasureOverride(Size constraint)
    {
        // Under unbounded space the control asks for 640 wide and MinHeight tall, because layout
        // rejects an infinite desired size.
        var size = new Size(double.IsInfinity(constraint.Width) ? 640 : constraint.Width, double.IsInfinity(constraint.Height) ? MinHeight : constraint.Height);
        _canvas.Measure(size);
        return size;
    }
    protected override Size ArrangeOverride(Size arrangeBounds)
    {
        _canvas.Arrange(new Rect(arrangeBounds));
        // Redraws on every arrange, so the canvas is rebuilt on each layout pass as well as on the
        // size and data-context events.
        Redraw();
        return arrangeBounds;
    }

    private void Redraw()
    {
        _canvas.Children.Clear();
        // The canvas is already emptied, so a data context that is not a ShellViewModel with a
        // Presenter leaves the chart blank.
        if (DataContext is not ShellViewModel { Presenter: { } presenter }) return;
        IReadOnlyList<LuckCurvePoint> points = Mode switch { "annual" => presenter.AnnualCurve, "monthly" => presenter.MonthlyCurve, _ => presenter.LuckCurve };
        if (points.Count == 0) return;
        // Before the first layout the actual size is zero, so the same fallbacks as
        // MeasureOverride apply.
        var width = ActualWidth <= 0 ? 640 : ActualWidth;
        var height = ActualHeight <= 0 ? MinHeight : ActualHeight;
        // The bottom margin holds the age labels below the plot.
        const double left = 18, top = 18, right = 14, bottom = 48;
        var plotW = width - left - right;
        var plotH = height - top - bottom;
        // X spreads points evenly and centres a lone point; Y puts energy 12 at the top and 0 at
        // the baseline, clamping outside values. With height 230, plotH is 164, so energy 6 sits
        // at 18 + 164 * 0.5 = 100.
        double X(int i) => points.Count == 1 ? left + plotW / 2 : left + plotW * i / (points.Count - 1);
        double Y(int energy) => top + plotH * (1 - Math.Clamp(energy / 12d, 0, 1));

        foreach (var tick in new[] { 12, 8, 4 })
        {
            // Uses the same formula as Y, so grid lines line up with the energies they label.
            double ty = top + plotH * (1 - tick / 12d);
            _canvas.Children.Add(new Line { X1 = left, Y1 = ty, X2 = width - right, Y2 = ty, Stroke = ChartColors.Grid, StrokeThickness = 1 });
            var label = new TextBlock { Text = tick.ToString(), FontSize = 9.5, Foreground = ChartColors.Muted };
            // Measuring first fills DesiredSize, which is needed to centre the label vertically on
            // its line.
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(label, 2);
            Canvas.SetTop(label, ty - label.DesiredSize.Height / 2);
            _canvas.Children.Add(label);
        }

        var line = new Polyline { Stroke = ChartColors.Accent, StrokeThickness = 2.4 };
        for (var i = 0; i < points.Count; i++) line.Points.Add(new Point(X(i), Y(points[i].Energy)));
        _canvas.Children.Add(line);

        for (var i = 0; i < points.Count; i++)
        {
            var point = points[i];
            double x = X(i), y = Y(point.Energy);
            // Current takes precedence over the tenchusatsu flag when both are set, and the
            // current dot is also drawn larger.
            var color = point.IsCurrent ? ChartColors.Current : point.IsTenchusatsu ? ChartColors.Tenchu : ChartColors.Accent;
            var knob = new Ellipse { Width = point.IsCurrent ? 13 : 9, Height = point.IsCurrent ? 13 : 9, Fill = color, Stroke = Brushes.White, StrokeThickness = 1.5 };
            Canvas.SetLeft(knob, x - knob.Width / 2);
            Canvas.SetTop(knob, y - knob.Height / 2);
            _canvas.Children.Add(knob);

            var juseiLabel = new TextBlock { Text = $"{point.Jusei} {point.Energy}", FontSize = 10, Foreground = point.IsCurrent ? ChartColors.Current : ChartColors.Muted, FontWeight = point.IsCurrent ? FontWeights.SemiBold : FontWeights.Normal };
            juseiLabel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Labels are centred on the point but clamped inside the control; a 50-wide label at x
            // = 18 would start at -7 and is moved to 0.
            Canvas.SetLeft(juseiLabel, Math.Clamp(x - juseiLabel.DesiredSize.Width / 2, 0, Math.Max(0, width - juseiLabel.DesiredSize.Width)));
            Canvas.SetTop(juseiLabel, y - 22);
            _canvas.Children.Add(juseiLabel);

            var age = new TextBlock { Text = point.Ages, FontSize = 10, Foreground = point.IsCurrent ? ChartColors.Ink : ChartColors.Muted, FontWeight = point.IsCurrent ? FontWeights.SemiBold : FontWeights.Normal };
            age.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(age, Math.Clamp(x - age.DesiredSize.Width / 2, 0, Math.Max(0, width - age.DesiredSize.Width)));
            // Ages sit 8 below the plot area, inside the bottom margin.
            Canvas.SetTop(age, height - bottom + 8);
            _canvas.Children.Add(age);
        }
    }
}
