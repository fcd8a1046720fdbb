/*
 * The request for the text version of a reading report and its two formats: plain text (.txt) and
 * rich text (.rtf). Label gives the format's short name, the one the format picker lists.
 */
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

public enum TextReportFormat
{
    PlainText,
    Rtf,
}

public static class TextReportFormatExtensions
{
    public static string Label(this TextReportFormat format) => format == TextReportFormat.Rtf ? "rtf" : "txt";
}

public sealed record TextReportExportRequest(
    string CustomerName,
    string Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    TextReportFormat Format,
    PractitionerProfile? Profile);
