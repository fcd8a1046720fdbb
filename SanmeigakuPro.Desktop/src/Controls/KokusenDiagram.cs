/*
 * Draws the presenter chart's directed lines between five body positions on a private canvas. Each
 * entry becomes one translucent line coloured by its source element, with a filled arrowhead at
 * the midpoint pointing toward the destination. The canvas is cleared and rebuilt on data-context
 * change, size change and every arrange pass, so nothing carries over between draws.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Controls;

public sealed class KokusenDiagram : Control
{
    /// <summary>
    /// Values are fractions of the control's width and height, placing the keys on a cross in a 3×3
    /// grid; a 300×300 control puts the top key at (150, 50) and the centre key at (150, 150).
    /// </summary>
    private static readonly Dictionary<string, (double X, double Y)> Positions = new()
    {
        ["頭"] = (0.5, 1.0 / 6.0),
        ["右手"] = (1.0 / 6.0, 0.5),
        ["胸"] = (0.5, 0.5),
        ["左手"] = (5.0 / 6.0, 0.5),
        ["腹"] = (0.5, 5.0 / 6.0),
    };

    private readonly Canvas _canvas;

    public KokusenDiagram()
    {
        _canvas = new Canvas { Background = Brushes.Transparent };
        // Registering the canvas as visual and logical child, together with the two overrides
        // below, makes it the control's only rendered child.
        AddVisualChild(_canvas);
        AddLogicalChild(_canvas);
        // Clicks pass through the diagram to whatever lies beneath it.
        IsHitTestVisible = false;
        DataContextChanged += (_, _) => Redraw();
        SizeChanged += (_, _) => Redraw();
    }

    protected override int VisualChildrenCount => 1;
    protected override Visual GetVisualChild(int index) => _canvas;

    protected override Size MeasureOverride(Size constraint)
    {
        // An unbounded constraint falls back to 300 so the control never reports an infinite
        // desired size.
        var size = new Size(
            double.IsInfinity(constraint.Width) ? 300 : constraint.Width,
            double.IsInfinity(constraint.Height) ? 300 : constraint.Height);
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
        // Without a ShellViewModel that has a non-null Presenter, the cleared canvas stays empty.
        if (DataContext is not ShellViewModel { Presenter: { } p })
        {
            return;
        }

        var lines = p.Chart.Kokusen;
        if (lines.Count == 0)
        {
            return;
        }

        // ActualWidth and ActualHeight are 0 before the first layout, so the same 300 fallback as
        // in measuring is used.
        var w = ActualWidth <= 0 ? 300 : ActualWidth;
        var h = ActualHeight <= 0 ? 300 : ActualHeight;
        Point Center(string position)
        {
            if (!Positions.TryGetValue(position, out var v))
            {
                // A position missing from the table maps to the centre instead of throwing.
                return new Point(w / 2, h / 2);
            }
            return new Point(v.X * w, v.Y * h);
        }

        foreach (var line in lines)
        {
            var a = Center(line.FromPosition);
            var b = Center(line.ToPosition);
            var brush = ChartColors.Element(line.FromElement);
            _canvas.Children.Add(new Line
            {
                X1 = a.X,
                Y1 = a.Y,
                X2 = b.X,
                Y2 = b.Y,
                Stroke = brush,
                StrokeThickness = 2.4,
                Opacity = 0.65,
            });

            var dx = b.X - a.X;
            var dy = b.Y - a.Y;
            var len = Math.Sqrt(dx * dx + dy * dy);
            // When both ends resolve to the same point, for example two unknown positions, the
            // direction is undefined, so only the line is kept and the arrowhead is skipped.
            if (len < 0.01)
            {
                continue;
            }

            var ux = dx / len;
            var uy = dy / len;
            // (px, py) is the unit direction rotated by 90°, used to spread the arrowhead's base.
            var px = -uy;
            var py = ux;
            var mx = (a.X + b.X) / 2;
            var my = (a.Y + b.Y) / 2;
            const double arrowLength = 9;
            const double arrowHalfWidth = 5.5;
            // The triangle is centred on the midpoint, 18 px long and 11 px wide; a line from
            // (50,150) to (250,150) gives tip (159,150) and base corners (141,155.5) and
            // (141,144.5).
            var tip = new Point(mx + ux * arrowLength, my + uy * arrowLength);
            var baseX = mx - ux * arrowLength;
            var baseY = my - uy * arrowLength;
            var left = new Point(baseX + px * arrowHalfWidth, baseY + py * arrowHalfWidth);
            var right = new Point(baseX - px * arrowHalfWidth, baseY - py * arrowHalfWidth);
            var polygon = new Polygon
            {
                Fill = brush,
                Opacity = 0.9,
            };
            polygon.Points.Add(tip);
            polygon.Points.Add(left);
            polygon.Points.Add(right);
            _canvas.Children.Add(polygon);
        }
    }
}
