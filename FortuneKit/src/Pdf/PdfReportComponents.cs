/*
 * The parts every inner page of a PDF report shares: the page setup (A4, margin, paper colour,
 * the registered font in the ink colour, and the trial watermark over the page), the footer with
 * the practitioner's name and the page number, the page heading (footer and heading carry the
 * trial prefix on a trial), the key/value row of a two-column table, a file name safe on Windows,
 * and the reading text cut into its 【見出し】 sections.
 */
using System.Text;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

public static class PdfReportComponents
{
    /// <summary>The trial watermark colour: gold at about 10 % opacity (alpha first).</summary>
    private const string WatermarkColor = "#18C2A266";

    /// <summary>Characters Windows forbids in file names, plus what this system forbids.</summary>
    private static readonly char[] InvalidFileNameChars = "\\/:*?\"<>|".Concat(Path.GetInvalidFileNameChars()).Distinct().ToArray();

    public static void ConfigurePage(this PageDescriptor page, PdfReportContext ctx)
    {
        page.Size(PageSizes.A4);
        page.Margin(36);
        page.PageColor(ctx.PaperColor);
        page.DefaultTextStyle(x => x.FontFamily(ctx.FontName).FontSize(10).FontColor(ctx.Palette.Ink));
        if (ctx.IsTrial)
        {
            page.Foreground().AlignCenter().AlignMiddle().Text(ctx.TrialWatermarkText).FontSize(64).Bold().FontColor(WatermarkColor);
        }
    }

    public static void AddFooter(this PageDescriptor page, PdfReportContext ctx)
    {
        page.Footer().PaddingTop(8).BorderTop(0.6f).BorderColor(ctx.Palette.Line).PaddingTop(4).Row(row =>
        {
            row.RelativeItem().Text((ctx.IsTrial ? ctx.TrialPrefix : "") + ctx.Profile.Brand).FontSize(7.5f).FontColor(ctx.Palette.SubInk);
            row.AutoItem().Text(text =>
            {
                text.DefaultTextStyle(x => x.FontSize(7.5f).FontColor(ctx.Palette.SubInk));
                text.CurrentPageNumber();
            });
        });
    }

    /// <summary>Title, optional subtitle and a gold rule; a trial report prefixes the title with its mark.</summary>
    public static void AddHeading(this ColumnDescriptor column, PdfReportContext ctx, string title, string? subtitle = null)
    {
        column.Item().Text((ctx.IsTrial ? ctx.TrialPrefix : "") + title).FontSize(17).Bold().FontColor(ctx.Palette.Navy);
        if (!string.IsNullOrWhiteSpace(subtitle))
        {
            column.Item().PaddingTop(3).Text(subtitle).FontSize(9.5f).FontColor(ctx.Palette.SubInk);
        }
        column.Item().PaddingTop(6).LineHorizontal(1f).LineColor(ctx.Palette.Gold);
    }

    /// <summary>Two cells, key on washi and value beside it, so a two-column table gets one row per call.</summary>
    public static void AddKeyValueRow(this TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        table.Cell().Background(ctx.Palette.Washi).BorderBottom(0.8f).BorderColor(ctx.Palette.Line).Padding(6)
            .Text(key).FontSize(9.5f).SemiBold().FontColor(ctx.Palette.Navy);
        table.Cell().BorderBottom(0.8f).BorderColor(ctx.Palette.Line).Padding(6)
            .Text(value).FontSize(9.5f).LineHeight(1.4f).FontColor(ctx.Palette.Ink);
    }

    /// <summary>Replaces each character Windows or this system forbids in a file name with "_"; the extension stays.</summary>
    public static string MakeSafeFileName(string fileName)
        => new(fileName.Select(c => char.IsControl(c) || InvalidFileNameChars.Contains(c) ? '_' : c).ToArray());

    /// <summary>
    /// Cuts reading text into sections in their order. A line starting with 【 and holding 】 opens a
    /// section whose heading is the text between them (brackets dropped); what follows on that line
    /// and the lines after it, trimmed, are its body. Text before the first heading is dropped.
    /// </summary>
    public static IReadOnlyList<(string Heading, string Body)> SplitReadingTextOrdered(string? text)
    {
        var sections = new List<(string Heading, string Body)>();
        string? heading = null;
        var body = new StringBuilder();
        foreach (var line in (text ?? "").Replace("\r\n", "\n").Split('\n'))
        {
            var trimmed = line.Trim();
            var close = trimmed.IndexOf('】');
            if (trimmed.StartsWith('【') && close > 0)
            {
                if (heading is not null)
                    sections.Add((heading, body.ToString().Trim()));
                heading = trimmed[1..close].Trim();
                body.Clear().Append(trimmed[(close + 1)..]).Append('\n');
            }
            else
            {
                body.Append(line).Append('\n');
            }
        }
        if (heading is not null)
            sections.Add((heading, body.ToString().Trim()));
        return sections;
    }
}
