// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the colour and page-size constants SanmeigakuPro.Pdf names from QuestPDF.Helpers.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers;

public static class Colors
{
    public const string White = "#FFFFFF";
}

public static class PageSizes
{
    public static PageSize A4 { get; } = new(595.4f, 842f);
}
