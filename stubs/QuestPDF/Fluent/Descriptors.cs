// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the descriptors handed to the Column/Row/Table/Layers/Text/Page lambdas.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent;

public sealed class ColumnDescriptor
{
    internal Column Column { get; } = new(new List<Element>());

    public IContainer Item()
    {
        var slot = new Slot();
        Column.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal RowDescriptor(bool bounded) => Bounded = bounded;

    private bool Bounded { get; }
    internal Row Row { get; } = new(new List<(Sizing, double, Element)>());

    public IContainer RelativeItem(float size = 1) => Add(Sizing.Relative, size);

    public IContainer ConstantItem(float size) => Add(Sizing.Constant, size);

    public IContainer AutoItem() => Add(Sizing.Auto, 0);

    private IContainer Add(Sizing kind, double size)
    {
        var slot = new Slot { Bounded = Bounded };
        Row.Items.Add((kind, size, slot));
        return slot;
    }
}

public sealed class TableDescriptor
{
    internal Table Table { get; } = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

    public void Header(Action<TableCellDescriptor> handler) => handler(new TableCellDescriptor(Table.HeaderCells));

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Table.Cells.Add(cell);
        return cell;
    }
}

public sealed class TableColumnsDefinitionDescriptor
{
    private readonly Table _table;

    internal TableColumnsDefinitionDescriptor(Table table) => _table = table;

    public void ConstantColumn(float width) => _table.Columns.Add((Sizing.Constant, width));

    public void RelativeColumn(float size = 1) => _table.Columns.Add((Sizing.Relative, size));
}

public sealed class TableCellDescriptor
{
    private readonly List<TableCell> _cells;

    internal TableCellDescriptor(List<TableCell> cells) => _cells = cells;

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        _cells.Add(cell);
        return cell;
    }
}

public sealed class LayersDescriptor
{
    internal LayersDescriptor(bool bounded) => Bounded = bounded;

    private bool Bounded { get; }
    internal Layers Layers { get; } = new();

    public IContainer PrimaryLayer()
    {
        var slot = new Slot { Bounded = Bounded };
        Layers.Primary = slot;
        return slot;
    }

    public IContainer Layer()
    {
        var slot = new Slot { Bounded = Bounded };
        Layers.Others.Add(slot);
        return slot;
    }
}

/// <summary>The style calls chained after Text(...) or Span(...).</summary>
public class TextSpanDescriptor
{
    internal TextSpanDescriptor(TextSpan span) => Span = span;

    internal TextSpan Span { get; }
}

public sealed class TextDescriptor
{
    internal Text Text { get; } = new();

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Text.BlockStyle = style;

    public TextSpanDescriptor Span(string? text)
    {
        var span = new TextSpan { Text = text ?? "" };
        Text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public TextSpanDescriptor CurrentPageNumber()
    {
        var span = new TextSpan { PageNumber = true };
        Text.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }
}

public sealed class LineDescriptor
{
    private readonly Line _line;

    internal LineDescriptor(Line line) => _line = line;

    public LineDescriptor LineColor(string color)
    {
        _line.Color = color;
        return this;
    }
}

/// <summary>
/// One Page call: its content flows onto as many physical pages as it needs, each with the same
/// size, margin, colour, footer and foreground.
/// </summary>
public sealed class PageDescriptor
{
    internal PageSize PageSize { get; private set; } = Helpers.PageSizes.A4;
    internal float PageMargin { get; private set; }
    internal string? Color { get; private set; }
    internal Func<TextStyle, TextStyle> Style { get; private set; } = s => s;
    internal Slot ContentSlot { get; } = new();
    internal Slot ForegroundSlot { get; } = new();
    internal Slot FooterSlot { get; } = new();

    public void Size(PageSize size) => PageSize = size;

    public void Margin(float value) => PageMargin = value;

    public void PageColor(string color) => Color = color;

    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style;

    public IContainer Content() => ContentSlot;

    public IContainer Foreground() => ForegroundSlot;

    public IContainer Footer() => FooterSlot;
}
