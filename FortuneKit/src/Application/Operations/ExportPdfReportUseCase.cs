/*
 * Writes a reading report PDF through the registered exporter (the PDF screen's 作成 button).
 */
namespace FortuneKit.Application.Operations;

public sealed class ExportPdfReportUseCase
{
    private readonly IReadingReportExporter _exporter;

    public ExportPdfReportUseCase(IReadingReportExporter exporter) => _exporter = exporter;

    public Task<ReportExportResultDto> ExecuteAsync(ReportExportRequest request, CancellationToken ct = default)
        => _exporter.ExportAsync(request, ct);
}
