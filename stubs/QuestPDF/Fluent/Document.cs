// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the document, its pages, and the PDF (PDFsharp) and PNG (PDFtoImage) output.
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using QuestPDF.Drawing;
using QuestPDF.Elements;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public static class PageExtensions
{
    public static void Page(this IDocumentContainer container, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((Document)container).Pages.Add(page);
    }
}

public sealed class Document : IDocumentContainer
{
    /// <summary>Text without any style of its own: 12pt black, weight 400, natural line height.</summary>
    private static readonly TextStyle RootStyle = new() { Size = 12, Color = "#000000", Weight = FontWeight.Normal, Italic = false };

    private readonly Action<IDocumentContainer> _compose;

    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    internal List<PageDescriptor> Pages { get; } = new();

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    public void GeneratePdf(string filePath) => File.WriteAllBytes(filePath, GeneratePdf());

    public byte[] GeneratePdf()
    {
        FontRegistry.EnsureResolver();
        var composed = new Document(_compose);
        _compose(composed);

        using var pdf = new PdfDocument();
        PageNumbers.Current = 0;
        foreach (var page in composed.Pages)
            Render(pdf, page);
        using var stream = new MemoryStream();
        pdf.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>One PNG per physical page, rendered from the finished PDF (PNG is the only format asked for).</summary>
    public IEnumerable<byte[]> GenerateImages(ImageGenerationSettings settings)
    {
        var pdf = GeneratePdf();
        foreach (var bitmap in PDFtoImage.Conversion.ToImages(pdf, options: new PDFtoImage.RenderOptions(Dpi: settings.RasterDpi)))
        {
            using (bitmap)
            using (var data = bitmap.Encode(SKEncodedImageFormat.Png, 100))
                yield return data.ToArray();
        }
    }

    /// <summary>
    /// Lays the page's content out page after page until nothing is left. Content that cannot be
    /// placed on an empty page (a ShowEntire block taller than the page, a table wider than it)
    /// stops the layout with an exception.
    /// </summary>
    private static void Render(PdfDocument pdf, PageDescriptor page)
    {
        var style = page.Style(RootStyle);
        page.ContentSlot.Resolve(style);
        page.FooterSlot.Resolve(style);
        page.ForegroundSlot.Resolve(style);

        double width = page.PageSize.Width, height = page.PageSize.Height, margin = page.PageMargin;
        var area = new XRect(margin, margin, width - 2 * margin, height - 2 * margin);
        Element? content = page.ContentSlot;
        while (content is not null)
        {
            PageNumbers.Current++;
            var footer = page.FooterSlot.Layout(area.Width, area.Height)
                ?? throw new DocumentLayoutException("フッターがページに収まりません。");
            var bodyHeight = area.Height - footer.Height;
            var body = content.Layout(area.Width, bodyHeight);
            if (body is null || (body.Height <= 0 && body.Rest is not null))
                throw new DocumentLayoutException("内容が1ページに収まりません（表の幅、またはまとめて置くブロックの高さがページを超えています）。");

            var pdfPage = pdf.AddPage();
            pdfPage.Width = XUnit.FromPoint(width);
            pdfPage.Height = XUnit.FromPoint(height);
            using (var g = XGraphics.FromPdfPage(pdfPage))
            {
                if (page.Color is not null)
                    Paint.Fill(g, page.Color, 0, 0, width, height);
                body.Draw(g, new XRect(area.X, area.Y, area.Width, bodyHeight));
                footer.Draw(g, new XRect(area.X, area.Y + bodyHeight, area.Width, footer.Height));
                page.ForegroundSlot.Layout(width, height)?.Draw(g, new XRect(0, 0, width, height));
            }
            content = body.Rest;
        }
    }
}
