// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: text. Lines wrap per character (Japanese has no spaces; a Latin word is kept whole
// where a space allows), "\n" forces a break, and a block breaks between lines across pages.
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements;

internal sealed class TextSpan
{
    public string Text = "";
    public bool PageNumber;
    public TextStyle Style = new();
    public TextStyle Effective = new();
}

internal sealed class Text : Element
{
    private sealed class Piece(TextSpan span)
    {
        public TextSpan Span { get; } = span;
        public StringBuilder Chars { get; } = new();
        public double Width { get; set; }
    }

    private sealed class TextLine
    {
        public List<Piece> Pieces { get; } = new();
        public TextStyle Style = new();
        public double Height, Ascent, Descent;
    }

    public List<TextSpan> Spans { get; } = new();
    public Func<TextStyle, TextStyle>? BlockStyle { get; set; }

    private Dictionary<double, List<TextLine>?> _wrapped = new();
    private int _firstLine;

    public override void Resolve(TextStyle style)
    {
        var block = BlockStyle?.Invoke(style) ?? style;
        foreach (var span in Spans)
            span.Effective = span.Style.Over(block);
    }

    public override Placed? Layout(double width, double height)
    {
        var lines = Wrap(width);
        if (lines is null)
            return null;
        var y = 0.0;
        var next = _firstLine;
        while (next < lines.Count && y + lines[next].Height <= height + 0.01)
            y += lines[next++].Height;
        if (next == _firstLine && next < lines.Count)
            return null;
        var shown = lines.Skip(_firstLine).Take(next - _firstLine).ToList();
        var rest = next < lines.Count ? new Text { _wrapped = _wrapped, _firstLine = next, BlockStyle = BlockStyle } : null;
        rest?.Spans.AddRange(Spans);
        return new Placed(y, (g, r) => Draw(g, r, shown), rest);
    }

    public override double ContentWidth()
        => Wrap(double.PositiveInfinity)?.Select(l => l.Pieces.Sum(p => p.Width)).DefaultIfEmpty(0).Max() ?? 0;

    private static void Draw(XGraphics g, XRect r, List<TextLine> lines)
    {
        var y = r.Y;
        foreach (var line in lines)
        {
            var baseline = y + (line.Height - line.Ascent - line.Descent) / 2 + line.Ascent;
            // Every line starts at the box's left edge because the stub has no alignment or
            // justification within a text block. QuestPDF's text descriptor offers AlignCenter,
            // AlignRight and Justify.
            var x = r.X;
            foreach (var piece in line.Pieces)
            {
                var style = piece.Span.Effective;
                g.DrawString(piece.Chars.ToString(), Fonts.Font(style), new XSolidBrush(Paint.Color(style.Color)), x, baseline, XStringFormats.BaseLineLeft);
                x += piece.Width;
            }
            y += line.Height;
        }
    }

    /// <summary>The lines for a width, or null when a single character is wider than it.</summary>
    private List<TextLine>? Wrap(double width)
    {
        var dynamic = Spans.Any(s => s.PageNumber);
        if (!dynamic && _wrapped.TryGetValue(width, out var cached))
            return cached;

        var lines = new List<TextLine>();
        TextLine? line = null;
        var x = 0.0;
        foreach (var span in Spans)
        {
            var text = span.PageNumber ? PageNumbers.Current.ToString() : span.Text;
            foreach (var rune in text.EnumerateRunes().Select(r => Fonts.Drawable(span.Effective, r)))
            {
                if (rune.Value == '\r')
                    continue;
                if (line is null)
                {
                    line = new TextLine { Style = span.Effective };
                    lines.Add(line);
                    x = 0;
                }
                if (rune.Value == '\n')
                {
                    line = new TextLine { Style = span.Effective };
                    lines.Add(line);
                    x = 0;
                    continue;
                }
                var w = Fonts.Width(span.Effective, rune);
                if (w > width + 0.01)
                    return Remember(width, null, dynamic);
                if (x + w > width + 0.01)
                {
                    var carried = CarryWord(line, rune);
                    line = new TextLine { Style = span.Effective };
                    lines.Add(line);
                    x = 0;
                    if (carried is not null)
                    {
                        line.Pieces.Add(carried);
                        x = carried.Width;
                    }
                    if (rune.Value == ' ')
                        continue;
                }
                var piece = line.Pieces.LastOrDefault();
                if (piece is null || piece.Span != span)
                {
                    piece = new Piece(span);
                    line.Pieces.Add(piece);
                }
                piece.Chars.Append(rune.ToString());
                piece.Width += w;
                x += w;
            }
        }
        foreach (var l in lines)
            Measure(l);
        return Remember(width, lines, dynamic);
    }

    private List<TextLine>? Remember(double width, List<TextLine>? lines, bool dynamic)
    {
        if (!dynamic)
            _wrapped[width] = lines;
        return lines;
    }

    /// <summary>When a Latin word overflows and its line has a space before it, the word moves down whole.</summary>
    private static Piece? CarryWord(TextLine line, Rune next)
    {
        static bool Latin(char c) => c < 128 && char.IsLetterOrDigit(c);
        if (!Latin((char)next.Value) || line.Pieces.LastOrDefault() is not { } last)
            return null;
        var chars = last.Chars.ToString();
        var space = chars.LastIndexOf(' ');
        if (space < 0 || space == chars.Length - 1 || !chars[(space + 1)..].All(Latin))
            return null;
        var word = chars[(space + 1)..];
        var carried = new Piece(last.Span);
        carried.Chars.Append(word);
        carried.Width = word.Sum(c => Fonts.Width(last.Span.Effective, new Rune(c)));
        last.Chars.Length = space;
        last.Width -= carried.Width + Fonts.Width(last.Span.Effective, new Rune(' '));
        return carried;
    }

    private static void Measure(TextLine line)
    {
        var styles = line.Pieces.Count == 0 ? [line.Style] : line.Pieces.Select(p => p.Span.Effective).ToList();
        foreach (var style in styles)
        {
            var (ascent, descent, natural) = Fonts.Metrics(style);
            line.Ascent = Math.Max(line.Ascent, ascent);
            line.Descent = Math.Max(line.Descent, descent);
            line.Height = Math.Max(line.Height, style.LineHeight is { } factor ? (style.Size ?? 12) * factor : natural);
        }
    }
}

/// <summary>The physical page being laid out, for CurrentPageNumber spans (footers).</summary>
internal static class PageNumbers
{
    [ThreadStatic]
    public static int Current;
}

/// <summary>XFonts and character widths for resolved styles (family, weight, italic, size).</summary>
internal static class Fonts
{
    private static readonly object Gate = new();
    private static readonly Dictionary<(string, bool, double), XFont> Cache = new();
    private static readonly Dictionary<(string, bool, int), double> Widths = new();
    private static XGraphics? _measure;

    public static XFont Font(TextStyle style) => Get(style, style.Size ?? 12);

    /// <summary>Advance width in points of one character at the style's size.</summary>
    public static double Width(TextStyle style, Rune rune)
    {
        var key = (Family(style), style.Italic ?? false, rune.Value);
        lock (Gate)
        {
            if (!Widths.TryGetValue(key, out var perEm))
            {
                _measure ??= XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
                perEm = _measure.MeasureString(rune.ToString(), Get(style, 1000)).Width / 1000;
                Widths[key] = perEm;
            }
            return perEm * (style.Size ?? 12);
        }
    }

    /// <summary>
    /// A full-width form the face lacks (＿ ｜ in Shippori Mincho) is drawn as its ASCII form rather
    /// than as a missing-glyph box; there is no second font to fall back to.
    /// </summary>
    public static Rune Drawable(TextStyle style, Rune rune)
        => rune.Value is >= 0xFF01 and <= 0xFF5E && !FontRegistry.Typeface(FontRegistry.Find(style.Family, (int)(style.Weight ?? FontWeight.Normal))).ContainsGlyph(rune.Value)
            ? new Rune(rune.Value - 0xFEE0) : rune;

    /// <summary>Ascent, descent and natural line spacing in points.</summary>
    public static (double Ascent, double Descent, double LineSpacing) Metrics(TextStyle style)
    {
        var font = Font(style);
        var em = (double)font.Metrics.UnitsPerEm;
        return (font.Size * font.Metrics.Ascent / em, font.Size * Math.Abs(font.Metrics.Descent) / em, font.GetHeight());
    }

    private static XFont Get(TextStyle style, double size)
    {
        var key = (Family(style), style.Italic ?? false, size);
        lock (Gate)
        {
            if (!Cache.TryGetValue(key, out var font))
            {
                font = new XFont(key.Item1, size, key.Item2 ? XFontStyleEx.Italic : XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                Cache[key] = font;
            }
            return font;
        }
    }

    /// <summary>"family#weight", the name the font resolver in FontRegistry understands.</summary>
    private static string Family(TextStyle style) => $"{style.Family}#{(int)(style.Weight ?? FontWeight.Normal)}";
}
