/*
 * What every page builder of a PDF report needs besides its data: the practitioner's branding, the
 * trial flag with its two marks (the watermark over each page and the prefix of page headings and
 * footers), the font family registered through PdfFonts, and the design theme whose palette and
 * paper colour the pages are drawn in.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

public sealed record PdfReportContext(
    PractitionerProfile Profile,
    bool IsTrial,
    string FontName,
    ReportDesignTheme Theme,
    string TrialWatermarkText,
    string TrialPrefix)
{
    public PdfPalette Palette => Theme.Palette;

    public string PaperColor => Theme.PaperColor;
}
