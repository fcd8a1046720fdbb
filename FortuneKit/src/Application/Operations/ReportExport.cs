/*
 * The request, kind and result of a PDF reading report, and the two services that turn a request
 * into a PDF file or into page images for the preview.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定書の種類。Standard は標準版鑑定書。</summary>
public enum ReportExportKind
{
    Standard,
    Summary,
    AnnualFortune,
    Compatibility,
    Lifetime,
}

public sealed record ReportExportRequest(
    string CustomerName,
    string? Theme,
    string RuleSetName,
    string ReadingText,
    IReadOnlyList<ReadingLineDto> SummaryLines,
    string OutputDirectory,
    ReportExportKind Kind,
    PractitionerProfile? Profile,
    IReadOnlyList<string>? ChartSvgs,
    bool IsTrial,
    string? DayCalendarSvg,
    string? DayCalendarTitle,
    string? BirthOldCalendar,
    string? DesignThemeId,
    string? BirthGregorian,
    string? GenderLabel);

public sealed record ReportExportResultDto(string FilePath, long FileSizeBytes, DateTimeOffset CreatedAt, string Message);

/// <summary>PDFデザインの選択肢（ID と表示名）。</summary>
public sealed record ReportDesignThemeInfo(string Id, string DisplayName);

public interface IReadingReportExporter
{
    Task<ReportExportResultDto> ExportAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}

public interface IReadingReportPreviewer
{
    /// <summary>鑑定書をページごとの PNG 画像にする。</summary>
    Task<IReadOnlyList<byte[]>> RenderPagesAsync(ReportExportRequest request, CancellationToken cancellationToken = default);
}
