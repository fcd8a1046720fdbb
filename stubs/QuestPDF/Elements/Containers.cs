// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the elements with several children (column, row, table, layers) and the line.
using PdfSharp.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

/// <summary>Items stacked downwards; the column breaks between items (or inside one that breaks).</summary>
internal sealed class Column(List<Element> items) : Element
{
    public List<Element> Items { get; } = items;

    public override Placed? Layout(double width, double height)
    {
        var placed = new List<(double Y, Placed Item)>();
        var y = 0.0;
        List<Element>? rest = null;
        for (var i = 0; i < Items.Count; i++)
        {
            var item = Items[i].Layout(width, height - y);
            if (item is null)
            {
                // Nothing of substance placed yet: the whole column moves on.
                if (y <= 0)
                    return null;
                rest = Items.Skip(i).ToList();
                break;
            }
            placed.Add((y, item));
            y += item.Height;
            if (item.Rest is not null)
            {
                rest = Items.Skip(i + 1).Prepend(item.Rest).ToList();
                break;
            }
        }
        return new Placed(y, (g, r) =>
        {
            foreach (var (top, item) in placed)
                item.Draw(g, new XRect(r.X, r.Y + top, r.Width, item.Height));
        }, rest is null ? null : new Column(rest));
    }

    public override double ContentWidth() => Items.Count == 0 ? 0 : Items.Max(i => i.ContentWidth());

    public override void Resolve(TextStyle style) => Items.ForEach(i => i.Resolve(style));
}

internal enum Sizing { Constant, Relative, Auto }

/// <summary>Splits a width among constant, auto and relative (weighted) parts; null when the fixed parts overflow.</summary>
internal static class Widths
{
    public static double[]? Split(double width, IReadOnlyList<(Sizing Kind, double Size, Element? Content)> parts)
    {
        var widths = new double[parts.Count];
        var fixedWidth = 0.0;
        for (var i = 0; i < parts.Count; i++)
        {
            if (parts[i].Kind == Sizing.Relative)
                continue;
            widths[i] = parts[i].Kind == Sizing.Constant ? parts[i].Size : Math.Min(parts[i].Content!.ContentWidth(), Math.Max(0, width - fixedWidth));
            fixedWidth += widths[i];
        }
        if (fixedWidth > width + 0.01)
            return null;
        var weights = parts.Where(p => p.Kind == Sizing.Relative).Sum(p => p.Size);
        for (var i = 0; i < parts.Count; i++)
        {
            if (parts[i].Kind == Sizing.Relative)
                widths[i] = weights > 0 ? (width - fixedWidth) * parts[i].Size / weights : 0;
        }
        return widths;
    }
}

/// <summary>Items side by side, each stretched to the row's height.</summary>
internal sealed class Row(List<(Sizing Kind, double Size, Element Content)> items) : Element
{
    public List<(Sizing Kind, double Size, Element Content)> Items { get; } = items;

    public override Placed? Layout(double width, double height)
    {
        var widths = Widths.Split(width, Items.Select(i => (i.Kind, i.Size, (Element?)i.Content)).ToList());
        if (widths is null)
            return null;
        var placed = new Placed[Items.Count];
        for (var i = 0; i < Items.Count; i++)
        {
            var item = Items[i].Content.Layout(widths[i], height);
            if (item is null)
                return null;
            placed[i] = item;
        }
        var rowHeight = placed.Length == 0 ? 0 : placed.Max(p => p.Height);
        // A row that breaks keeps its widths on the next page; finished items stay empty there.
        var rest = placed.Any(p => p.Rest is not null)
            ? new Row(placed.Select((p, i) => (Sizing.Constant, widths[i], p.Rest ?? new Slot())).ToList())
            : null;
        return new Placed(rowHeight, (g, r) =>
        {
            var x = r.X;
            for (var i = 0; i < placed.Length; i++)
            {
                placed[i].Draw(g, new XRect(x, r.Y, widths[i], r.Height));
                x += widths[i];
            }
        }, rest);
    }

    public override double ContentWidth() => Items.Sum(i => i.Kind == Sizing.Constant ? i.Size : i.Content.ContentWidth());

    public override void Resolve(TextStyle style) => Items.ForEach(i => i.Content.Resolve(style));
}

internal sealed class TableCell : Slot, ITableCellContainer
{
    /// <summary>
    /// Cells only span columns. Each cell takes the next free place left to right, and there is no
    /// row span or explicit row and column position. QuestPDF's table cells offer RowSpan, Row and
    /// Column.
    /// </summary>
    public int Span { get; set; } = 1;
}

/// <summary>
/// Cells fill the columns left to right and wrap after the last one; cells of one row share its
/// height. The table breaks between rows and repeats its header rows on every page.
/// </summary>
internal sealed class Table : Element
{
    public List<(Sizing Kind, double Size)> Columns { get; } = new();
    public List<TableCell> HeaderCells { get; } = new();
    public List<TableCell> Cells { get; } = new();

    private List<List<(int Column, TableCell Cell)>>? _header, _rows;
    private int _firstRow;

    public override Placed? Layout(double width, double height)
    {
        var widths = Widths.Split(width, Columns.Select(c => (c.Kind, c.Size, (Element?)null)).ToList());
        if (widths is null)
            return null;
        _header ??= Arrange(HeaderCells);
        _rows ??= Arrange(Cells);
        var placed = new List<(double Y, double Height, List<(double X, double W, Placed P)> Cells)>();
        var y = 0.0;
        foreach (var header in _header)
        {
            if (LayoutRow(header, widths, height - y) is not { } row)
                return null;
            placed.Add((y, row.Height, row.Cells));
            y += row.Height;
        }
        var next = _firstRow;
        while (next < _rows.Count && LayoutRow(_rows[next], widths, height - y) is { } row)
        {
            placed.Add((y, row.Height, row.Cells));
            y += row.Height;
            next++;
        }
        if (next == _firstRow && next < _rows.Count)
            return null;
        var rest = next < _rows.Count ? new Table { _header = _header, _rows = _rows, _firstRow = next } : null;
        rest?.Columns.AddRange(Columns);
        return new Placed(y, (g, r) =>
        {
            foreach (var (top, rowHeight, cells) in placed)
                foreach (var (x, w, cell) in cells)
                    cell.Draw(g, new XRect(r.X + x, r.Y + top, w, rowHeight));
        }, rest);
    }

    private static (double Height, List<(double X, double W, Placed P)> Cells)? LayoutRow(
        List<(int Column, TableCell Cell)> row, double[] widths, double height)
    {
        var cells = new List<(double X, double W, Placed P)>();
        foreach (var (column, cell) in row)
        {
            var x = widths.Take(column).Sum();
            var w = widths.Skip(column).Take(cell.Span).Sum();
            if (cell.Layout(w, height) is not { Rest: null } placed)
                return null;
            cells.Add((x, w, placed));
        }
        return (cells.Count == 0 ? 0 : cells.Max(c => c.P.Height), cells);
    }

    private List<List<(int Column, TableCell Cell)>> Arrange(List<TableCell> cells)
    {
        var rows = new List<List<(int, TableCell)>>();
        var column = Columns.Count;
        foreach (var cell in cells)
        {
            var span = Math.Clamp(cell.Span, 1, Math.Max(1, Columns.Count));
            if (column + span > Columns.Count)
            {
                rows.Add(new List<(int, TableCell)>());
                column = 0;
            }
            cell.Span = span;
            rows[^1].Add((column, cell));
            column += span;
        }
        return rows;
    }

    public override void Resolve(TextStyle style)
    {
        HeaderCells.ForEach(c => c.Resolve(style));
        Cells.ForEach(c => c.Resolve(style));
    }
}

/// <summary>The primary layer sets the size; the other layers are laid over the same box.</summary>
internal sealed class Layers : Element
{
    public Element Primary { get; set; } = new Slot();
    public List<Element> Others { get; } = new();

    public override Placed? Layout(double width, double height)
    {
        var placed = Primary.Layout(width, height);
        if (placed is null)
            return null;
        return new Placed(placed.Height, (g, r) =>
        {
            placed.Draw(g, r);
            // Each non-primary layer is drawn after the primary one, so on top of it, whatever its
            // place in the list. QuestPDF draws layers in the order they are declared, so there a
            // layer declared before the primary layer lies beneath it.
            foreach (var layer in Others)
                layer.Layout(r.Width, r.Height)?.Draw(g, r);
        }, placed.Rest is null ? null : new Layers { Primary = placed.Rest });
    }

    public override double ContentWidth() => Primary.ContentWidth();

    public override void Resolve(TextStyle style)
    {
        Primary.Resolve(style);
        Others.ForEach(o => o.Resolve(style));
    }
}

/// <summary>
/// Only a horizontal rule. It takes its thickness as height and fills the full box width. QuestPDF
/// also has LineVertical, which takes width instead, and this element has no such form.
/// </summary>
internal sealed class Line(double thickness) : Element
{
    public string Color { get; set; } = "#000000";

    public override Placed? Layout(double width, double height)
        => thickness > height + 0.01 ? null : new Placed(thickness, (g, r) => Paint.Fill(g, Color, r.X, r.Y, r.Width, thickness), null);
}
