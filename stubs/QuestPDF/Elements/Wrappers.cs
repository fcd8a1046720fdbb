// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the one-child elements (padding, border, background, size, alignment, ShowEntire,
// DefaultTextStyle).
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class Padding : Wrapper
{
    public double Left, Top, Right, Bottom;

    public Padding(Element inner, double left, double top, double right, double bottom)
    {
        Inner = inner;
        (Left, Top, Right, Bottom) = (left, top, right, bottom);
    }

    public override Placed? Layout(double width, double height)
    {
        if (width < Left + Right || height < Top + Bottom)
            return null;
        var placed = Inner.Layout(width - Left - Right, height - Top - Bottom);
        if (placed is null)
            return null;
        return new Placed(placed.Height + Top + Bottom,
            (g, r) => placed.Draw(g, new XRect(r.X + Left, r.Y + Top, r.Width - Left - Right, r.Height - Top - Bottom)),
            Continue(placed));
    }

    public override double ContentWidth() => Inner.ContentWidth() + Left + Right;

    protected override Wrapper With(Element rest) => new Padding(rest, Left, Top, Right, Bottom);
}

/// <summary>Lines drawn over the child, centred on the box edges; they take no space.</summary>
internal sealed class Border : Wrapper
{
    public double Left, Top, Right, Bottom;
    public string Color = "#000000";

    public Border(Element inner) => Inner = inner;

    public override Placed? Layout(double width, double height)
    {
        var placed = Inner.Layout(width, height);
        if (placed is null)
            return null;
        return new Placed(placed.Height, (g, r) =>
        {
            placed.Draw(g, r);
            Paint.Fill(g, Color, r.X - Left / 2, r.Y - Top / 2, r.Width + (Left + Right) / 2, Top);
            Paint.Fill(g, Color, r.X - Left / 2, r.Bottom - Bottom / 2, r.Width + (Left + Right) / 2, Bottom);
            Paint.Fill(g, Color, r.X - Left / 2, r.Y - Top / 2, Left, r.Height + (Top + Bottom) / 2);
            Paint.Fill(g, Color, r.Right - Right / 2, r.Y - Top / 2, Right, r.Height + (Top + Bottom) / 2);
        }, Continue(placed));
    }

    protected override Wrapper With(Element rest) => new Border(rest) { Left = Left, Top = Top, Right = Right, Bottom = Bottom, Color = Color };
}

internal sealed class Background : Wrapper
{
    private readonly string _color;

    public Background(Element inner, string color)
    {
        Inner = inner;
        _color = color;
    }

    public override Placed? Layout(double width, double height)
    {
        var placed = Inner.Layout(width, height);
        if (placed is null)
            return null;
        return new Placed(placed.Height, (g, r) =>
        {
            Paint.Fill(g, _color, r.X, r.Y, r.Width, r.Height);
            placed.Draw(g, r);
        }, Continue(placed));
    }

    protected override Wrapper With(Element rest) => new Background(rest, _color);
}

/// <summary>Width(x) and Height(x). A box wider or taller than the space left does not fit there.</summary>
internal sealed class Size : Wrapper
{
    private readonly double? _width, _height;

    public Size(Element inner, double? width, double? height)
    {
        Inner = inner;
        (_width, _height) = (width, height);
    }

    public override Placed? Layout(double width, double height)
    {
        if (_width > width + 0.01 || _height > height + 0.01)
            return null;
        var w = _width ?? width;
        if (_height is { } fixedHeight)
        {
            // The box keeps its height; content taller than the box is cut at its foot.
            var inner = Inner.Layout(w, fixedHeight);
            // When the content does not fit the box at all, its Layout gives null and the box
            // still takes its height but draws nothing, with no error; QuestPDF instead fails the
            // layout when content cannot fit a constrained height even on an empty page.
            return new Placed(fixedHeight, (g, r) => inner?.Draw(g, new XRect(r.X, r.Y, w, fixedHeight)), null);
        }
        var placed = Inner.Layout(w, height);
        if (placed is null)
            return null;
        return new Placed(placed.Height, (g, r) => placed.Draw(g, new XRect(r.X, r.Y, w, r.Height)), Continue(placed));
    }

    public override double ContentWidth() => _width ?? Inner.ContentWidth();

    protected override Wrapper With(Element rest) => new Size(rest, _width, null);
}

/// <summary>
/// AlignCenter/Right shrink the child to its content width and place it across; AlignMiddle/Bottom
/// place it at its own height down a taller box.
/// </summary>
internal sealed class Align : Wrapper
{
    private readonly double? _x, _y;

    public Align(Element inner, double? x, double? y)
    {
        Inner = inner;
        (_x, _y) = (x, y);
    }

    public override Placed? Layout(double width, double height)
    {
        var w = _x is null ? width : Math.Min(Inner.ContentWidth(), width);
        var placed = Inner.Layout(w, height);
        if (placed is null)
            return null;
        return new Placed(placed.Height, (g, r) =>
        {
            var x = r.X + (r.Width - w) * (_x ?? 0);
            var y = _y is null ? r.Y : r.Y + (r.Height - placed.Height) * _y.Value;
            placed.Draw(g, new XRect(x, y, w, _y is null ? r.Height : placed.Height));
        }, Continue(placed));
    }

    protected override Wrapper With(Element rest) => new Align(rest, _x, _y);
}

/// <summary>Places the child only whole; what does not fit on an empty page stops the layout.</summary>
internal sealed class ShowEntire : Wrapper
{
    public ShowEntire(Element inner) => Inner = inner;

    public override Placed? Layout(double width, double height)
    {
        var placed = Inner.Layout(width, height);
        return placed is { Rest: null } ? placed : null;
    }

    protected override Wrapper With(Element rest) => new ShowEntire(rest);
}

internal sealed class DefaultStyle : Wrapper
{
    private readonly Func<TextStyle, TextStyle> _style;

    public DefaultStyle(Element inner, Func<TextStyle, TextStyle> style)
    {
        Inner = inner;
        _style = style;
    }

    public override Placed? Layout(double width, double height) => Inner.Layout(width, height);

    public override void Resolve(TextStyle style) => Inner.Resolve(_style(style));

    protected override Wrapper With(Element rest) => new DefaultStyle(rest, s => s);
}
