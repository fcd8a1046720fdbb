/*
 * Writes the reading text as a .txt or .rtf file into the output directory and returns the path,
 * size, time and a description. The requested format picks the builder, the extension and the
 * encoding. Validation matches the PDF exporter: a blank customer name or directory throws before
 * any file work.
 */
using System.Text;
using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Pdf;

/// <summary>
/// 鑑定文の整形テキスト（.txt）／編集用リッチテキスト（.rtf）書き出し。
/// </summary>
public sealed class TextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.CustomerName))
        {
            throw new ArgumentException("Customer name is required.", nameof(request));
        }

        if (string.IsNullOrWhiteSpace(request.OutputDirectory))
        {
            throw new ArgumentException("Output directory is required.", nameof(request));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        // Any format other than Rtf is written as plain text.
        var isRtf = request.Format == TextReportFormat.Rtf;
        var content = isRtf
            ? RtfReportBuilder.Build(request)
            : PlainTextReportBuilder.Build(request);
        var extension = isRtf ? "rtf" : "txt";
        // Uses the same file-name sanitiser and second-resolution timestamp as the PDF exporter.
        var fileName = FortuneKit.Pdf.PdfReportComponents.MakeSafeFileName($"{request.CustomerName}_{DateTime.Now:yyyyMMdd_HHmmss}_鑑定文.{extension}");
        var outputPath = Path.Combine(request.OutputDirectory, fileName);
        // .txt は日本語 Windows のメモ帳（Shift_JIS 前提）でも文字化けしないよう BOM 付き UTF-8。
        // .rtf は BOM なしの UTF-8。
        var encoding = isRtf ? new UTF8Encoding(encoderShouldEmitUTF8Identifier: false) : new UTF8Encoding(encoderShouldEmitUTF8Identifier: true);
        File.WriteAllText(outputPath, content, encoding);
        // The size is read back from disk, so for .txt it includes the BOM bytes.
        var fileInfo = new FileInfo(outputPath);
        var description = isRtf
            ? "Wordで開けるリッチテキスト（.rtf）を作成しました。"
            : "整形テキスト（.txt）を作成しました。";
        return new TextReportExportResult(outputPath, fileInfo.Length, DateTimeOffset.Now, description);
    }
}
