/*
 * Writes booked appointments to an iCalendar file. IcsCalendarBuilder turns the appointments,
 * start date and day count into file text plus an event count. That text is saved under a
 * timestamped name and returned with its size.
 */
using System.Text;
using SanmeigakuPro.Application.Operations;
using FortuneKit.Pdf;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 予約のカレンダー（.ics）書き出し。
/// iCalendar 形式のファイルを UTF-8（BOM なし）で書き出す。
/// </summary>
public sealed class IcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        // The reported count comes from the builder, so it reflects the events written rather than
        // the size of Appointments.
        var built = IcsCalendarBuilder.Build(request.Appointments, request.FromDate, request.Days);

        // ファイル名には起点日・日数・書き出し日時を入れる。
        var fileName = PdfReportComponents.MakeSafeFileName(
            $"予約カレンダー_{request.FromDate:yyyyMMdd}_{request.Days}日間_{DateTime.Now:yyyyMMdd_HHmmss}.ics");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        File.WriteAllText(outputPath, built.Content, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));

        var fileSize = new FileInfo(outputPath).Length;
        return new IcsExportResult(outputPath, fileSize, built.EventCount, DateTimeOffset.Now,
            $"予約 {built.EventCount} 件をカレンダー形式（.ics）で書き出しました。");
    }
}
