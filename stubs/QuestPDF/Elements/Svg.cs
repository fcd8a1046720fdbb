// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: Svg(markup). The SVG is rasterised with Svg.Skia (its text in the registered Mincho
// font) and drawn as a PNG image, scaled to the available width with its aspect ratio kept.
using PdfSharp.Drawing;
using QuestPDF.Drawing;
using QuestPDF.Infrastructure;
using SkiaSharp;
using Svg.Skia;

namespace QuestPDF.Elements;

internal sealed class Svg(string markup, bool bounded) : Element
{
    /// <summary>Pixels per point of the raster (3 → 216 dpi).</summary>
    private const float Oversample = 3f;

    private string? _family;
    private SKRect? _bounds;

    public override void Resolve(TextStyle style) => _family = style.Family;

    public override Placed? Layout(double width, double height)
    {
        var bounds = Bounds();
        if (bounds.Width <= 0 || bounds.Height <= 0)
            return new Placed(0, Nothing, null);
        var w = width;
        var h = width * bounds.Height / bounds.Width;
        if (h > height + 0.01)
        {
            // Inside a fixed Height the picture shrinks to fit; in a flow it moves to the next page.
            if (!bounded)
                return null;
            (w, h) = (height * bounds.Width / bounds.Height, height);
        }
        return new Placed(h, (g, r) =>
        {
            using var png = new MemoryStream(Rasterise(w, h));
            g.DrawImage(XImage.FromStream(png), r.X + (r.Width - w) / 2, r.Y, w, h);
        }, null);
    }

    private SKSvg Load()
    {
        var svg = new SKSvg();
        svg.Settings.TypefaceProviders = [new FontTypefaceProvider(_family)];
        svg.FromSvg(markup);
        return svg;
    }

    private SKRect Bounds()
    {
        if (_bounds is null)
        {
            using var svg = Load();
            _bounds = svg.Picture?.CullRect ?? SKRect.Empty;
        }
        return _bounds.Value;
    }

    private byte[] Rasterise(double width, double height)
    {
        using var svg = Load();
        var bounds = _bounds!.Value;
        var info = new SKImageInfo(Math.Max(1, (int)Math.Ceiling(width * Oversample)), Math.Max(1, (int)Math.Ceiling(height * Oversample)), SKColorType.Rgba8888, SKAlphaType.Premul);
        using var surface = SKSurface.Create(info);
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.Transparent);
        canvas.Scale(info.Width / bounds.Width, info.Height / bounds.Height);
        canvas.Translate(-bounds.Left, -bounds.Top);
        canvas.DrawPicture(svg.Picture);
        using var image = surface.Snapshot();
        using var data = image.Encode(SKEncodedImageFormat.Png, 100);
        return data.ToArray();
    }
}
