// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the fluent calls on containers, text spans and text styles. Each container call puts
// an element into the slot and, for one-child elements, returns the slot inside it.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public static class ElementExtensions
{
    private static Slot Put(IContainer container, Element element)
    {
        var slot = (Slot)container;
        slot.Child = element;
        return slot;
    }

    /// <summary>Puts <paramref name="make"/>'s wrapper into the slot and returns the slot inside it.</summary>
    private static IContainer Wrap(IContainer container, Func<Slot, Wrapper> make, bool bounded = false)
    {
        var outer = (Slot)container;
        var inner = new Slot { Bounded = bounded || outer.Bounded };
        inner.Owner = make(inner);
        Put(outer, inner.Owner);
        return inner;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var descriptor = new ColumnDescriptor();
        handler(descriptor);
        Put(container, descriptor.Column);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var descriptor = new RowDescriptor(((Slot)container).Bounded);
        handler(descriptor);
        Put(container, descriptor.Row);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var descriptor = new TableDescriptor();
        handler(descriptor);
        Put(container, descriptor.Table);
    }

    public static void Layers(this IContainer container, Action<LayersDescriptor> handler)
    {
        var descriptor = new LayersDescriptor(((Slot)container).Bounded);
        handler(descriptor);
        Put(container, descriptor.Layers);
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var descriptor = new TextDescriptor();
        Put(container, descriptor.Text);
        return descriptor.Span(text);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var descriptor = new TextDescriptor();
        handler(descriptor);
        Put(container, descriptor.Text);
    }

    public static void Svg(this IContainer container, string svgMarkup) => Put(container, new Elements.Svg(svgMarkup, ((Slot)container).Bounded));

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
    {
        var line = new Line(thickness);
        Put(container, line);
        return new LineDescriptor(line);
    }

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) => Wrap(container, s => new DefaultStyle(s, style));

    public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
    public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
    public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
    public static IContainer PaddingLeft(this IContainer container, float value) => Pad(container, value, 0, 0, 0);
    public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
    public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom)
        => Wrap(container, s => new Elements.Padding(s, left, top, right, bottom));

    public static IContainer Background(this IContainer container, string color) => Wrap(container, s => new Background(s, color));

    public static IContainer Border(this IContainer container, float value) => Stroke(container, b => b.Left = b.Top = b.Right = b.Bottom = value);
    public static IContainer BorderTop(this IContainer container, float value) => Stroke(container, b => b.Top = value);
    public static IContainer BorderBottom(this IContainer container, float value) => Stroke(container, b => b.Bottom = value);
    public static IContainer BorderColor(this IContainer container, string color) => Stroke(container, b => b.Color = color);

    /// <summary>Border calls chained one after another set up the same border.</summary>
    private static IContainer Stroke(IContainer container, Action<Elements.Border> set)
    {
        var slot = (Slot)container;
        if (slot is { Child: null, Owner: Elements.Border border })
        {
            set(border);
            return slot;
        }
        var inner = Wrap(container, s => new Elements.Border(s));
        set((Elements.Border)((Slot)inner).Owner!);
        return inner;
    }

    public static IContainer AlignCenter(this IContainer container) => Wrap(container, s => new Align(s, 0.5, null));
    public static IContainer AlignRight(this IContainer container) => Wrap(container, s => new Align(s, 1, null));
    public static IContainer AlignMiddle(this IContainer container) => Wrap(container, s => new Align(s, null, 0.5));
    public static IContainer AlignBottom(this IContainer container) => Wrap(container, s => new Align(s, null, 1));

    public static IContainer Width(this IContainer container, float value) => Wrap(container, s => new Size(s, value, null));
    public static IContainer Height(this IContainer container, float value) => Wrap(container, s => new Size(s, null, value), bounded: true);

    public static IContainer ShowEntire(this IContainer container) => Wrap(container, s => new Elements.ShowEntire(s));

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, int columns)
    {
        ((TableCell)cell).Span = columns;
        return cell;
    }
}

public static class TextSpanExtensions
{
    private static TextSpanDescriptor Set(TextSpanDescriptor d, Func<TextStyle, TextStyle> set)
    {
        d.Span.Style = set(d.Span.Style);
        return d;
    }

    public static TextSpanDescriptor FontSize(this TextSpanDescriptor d, float value) => Set(d, s => s.FontSize(value));
    public static TextSpanDescriptor FontColor(this TextSpanDescriptor d, string color) => Set(d, s => s.FontColor(color));
    public static TextSpanDescriptor FontFamily(this TextSpanDescriptor d, string family) => Set(d, s => s.FontFamily(family));
    public static TextSpanDescriptor LineHeight(this TextSpanDescriptor d, float factor) => Set(d, s => s.LineHeight(factor));
    public static TextSpanDescriptor SemiBold(this TextSpanDescriptor d) => Set(d, s => s.Weight(FontWeight.SemiBold));
    public static TextSpanDescriptor Bold(this TextSpanDescriptor d) => Set(d, s => s.Weight(FontWeight.Bold));
    /// <summary>
    /// Always turns italic on; QuestPDF's Italic takes an optional bool that can also turn it off,
    /// and this one has no such argument.
    /// </summary>
    public static TextSpanDescriptor Italic(this TextSpanDescriptor d) => Set(d, s => s with { Italic = true });
}

public static class TextStyleExtensions
{
    public static TextStyle FontSize(this TextStyle style, float value) => style with { Size = value };
    public static TextStyle FontColor(this TextStyle style, string color) => style with { Color = color };
    public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
    /// <summary>A multiple of the font size.</summary>
    public static TextStyle LineHeight(this TextStyle style, float factor) => style with { LineHeight = factor };
    public static TextStyle Weight(this TextStyle style, FontWeight weight) => style with { Weight = weight };
}
