// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the layout engine's base types.
//
// Each element is laid out against the space left on the current page: Layout(width, height)
// returns null when nothing of it fits there, or a Placed with the height it takes, how to draw it
// into a box (which can be taller than that height: row items and page content are stretched),
// and the rest that goes on the next page (null when it is complete). Styles are resolved once, in
// Resolve, before the first layout.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed record Placed(double Height, Action<XGraphics, XRect> Draw, Element? Rest);

internal abstract class Element
{
    public abstract Placed? Layout(double width, double height);

    /// <summary>The width the element wants when nothing wraps (shrink-to-fit for AutoItem and the Align* wrappers).</summary>
    public virtual double ContentWidth() => double.PositiveInfinity;

    public virtual void Resolve(TextStyle style)
    {
    }

    protected static readonly Action<XGraphics, XRect> Nothing = (_, _) => { };
}

/// <summary>
/// What an IContainer is: a slot holding at most one element. <see cref="Bounded"/> marks slots
/// inside a fixed Height, where an SVG shrinks to fit instead of moving to the next page.
/// </summary>
internal class Slot : Element, IContainer
{
    public Element? Child { get; set; }
    /// <summary>The wrapper this slot sits in; chained Border calls find their border through it.</summary>
    public Element? Owner { get; set; }
    public bool Bounded { get; init; }

    public override Placed? Layout(double width, double height)
        => Child is null ? new Placed(0, Nothing, null) : Child.Layout(width, height);

    public override double ContentWidth() => Child?.ContentWidth() ?? 0;

    public override void Resolve(TextStyle style) => Child?.Resolve(style);
}

/// <summary>An element wrapping one child slot (padding, border, background, size, alignment…).</summary>
internal abstract class Wrapper : Element
{
    public Element Inner { get; protected set; } = null!;

    public override double ContentWidth() => Inner.ContentWidth();

    public override void Resolve(TextStyle style) => Inner.Resolve(style);

    /// <summary>The same wrapper around the part of the child left for the next page.</summary>
    protected abstract Wrapper With(Element rest);

    protected Element? Continue(Placed placed) => placed.Rest is null ? null : With(placed.Rest);
}

internal static class Paint
{
    /// <summary>Accepts #RGB, #RRGGBB and #AARRGGBB (alpha first).</summary>
    public static XColor Color(string? hex)
    {
        var s = (hex ?? "#000000").TrimStart('#');
        if (s.Length == 3)
            s = string.Concat(s.Select(c => $"{c}{c}"));
        var v = Convert.ToUInt32(s, 16);
        return s.Length == 8
            ? XColor.FromArgb((int)(v >> 24), (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255)
            : XColor.FromArgb(255, (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
    }

    public static void Fill(XGraphics g, string? color, double x, double y, double w, double h)
    {
        if (w > 0 && h > 0)
            g.DrawRectangle(new XSolidBrush(Color(color)), x, y, w, h);
    }
}

/// <summary>Thrown when a block cannot be placed even on an empty page.</summary>
internal sealed class DocumentLayoutException(string message) : Exception(message);
