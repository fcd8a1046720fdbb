/*
 * Builds the same report sections as a single plain-text string, with a ruled heading per section
 * instead of RTF styling.
 */
using System.Text;
using FortuneKit.Application.Operations;
namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// <see cref="TextReportExportRequest" /> からプレーンテキスト版の読み物風レポートを組み立てる純粋ロジック。
/// 見出し＋鑑定文＋主要表（命式・大運・年運）＋鑑定士向けプレースホルダを 1 本のテキストに収める。
/// </summary>
public static class PlainTextReportBuilder
{
    private const string HeadingRule = "────────────────────────────";

    /// <summary>指定の依頼情報からプレーンテキスト版読み物風レポートを組み立てる。</summary>
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();

        void Heading(string text)
        {
            sb.AppendLine(text);
            sb.AppendLine(HeadingRule);
        }

        Heading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        sb.AppendLine($"流派: {request.RuleSetName}");
        sb.AppendLine($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");
        sb.AppendLine();

        Heading("■鑑定文");
        // Trimmed, so leading and trailing blank lines of the reading collapse; inner line breaks
        // are kept as they are.
        sb.AppendLine(request.ReadingText.Trim());
        sb.AppendLine();

        Heading("■主要表データ（命式・大運・年運）");
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            // Groups follow the order of RelevantSummaryGroups. Lines in other groups are left
            // out, and empty groups print no heading.
            var lines = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (lines.Count == 0)
            {
                continue;
            }
            sb.AppendLine($"【{group}】");
            foreach (var l in lines)
            {
                // The note is added in full-width parentheses only when it has non-whitespace
                // text.
                var note = string.IsNullOrWhiteSpace(l.Note) ? "" : "（" + l.Note + "）";
                sb.AppendLine($"・{l.Label}：{l.Value}{note}");
            }
            sb.AppendLine();
        }

        Heading("■鑑定士からのメッセージ");
        sb.AppendLine(TextReportSections.MessagePlaceholderBody);
        sb.AppendLine();
        sb.AppendLine();
        sb.AppendLine();

        return sb.ToString();
    }
}
