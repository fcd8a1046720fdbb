namespace SanmeigakuPro.Application.Operations;

/// <summary>iCalendar（.ics）エクスポートの保存完了結果。</summary>
public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
