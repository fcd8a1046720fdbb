namespace SanmeigakuPro.Application.Operations;

/// <summary>テキスト版読み物風レポートの見出し（純粋ロジック、テスト可）。</summary>
public static class TextReportSections
{
    /// <summary><see cref="TextReportExportRequest.SummaryLines" /> のうち、読み物風レポートに反映する表グループ名の列挙。</summary>
    public static readonly IReadOnlyList<string> RelevantSummaryGroups = new[] { "陰占", "陽占", "従星", "大運", "年運" };

    /// <summary>「鑑定士からのメッセージ」欄の見出し文字列。</summary>
    public const string MessagePlaceholderHeading = "■鑑定士からのメッセージ";

    /// <summary>「鑑定士からのメッセージ」本文の既定プレースホルダ。</summary>
    public const string MessagePlaceholderBody = "（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）";
}
