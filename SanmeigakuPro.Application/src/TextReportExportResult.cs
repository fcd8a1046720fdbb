namespace SanmeigakuPro.Application.Operations;

/// <summary>テキスト版読み物風レポートの保存完了結果。</summary>
public sealed record TextReportExportResult(
    string OutputPath,
    long BytesWritten,
    DateTimeOffset CreatedAt,
    string Message);
