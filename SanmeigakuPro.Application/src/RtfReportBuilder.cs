/*
 * Turns a report request into a minimal RTF string that Word can open, built in one StringBuilder:
 * header and font table, a heading with rule-set name and creation time, the reading text one
 * paragraph per line, the summary lines grouped in the fixed order of
 * TextReportSections.RelevantSummaryGroups, and the message placeholder. All request text goes
 * through EscapeRtfText before it is appended.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Operations;
namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// <see cref="TextReportExportRequest" /> をリッチテキスト（.rtf）文字列へ組み立てる純粋ロジック。Word で開ける
/// 最小構成の RTF（ヘッダ＋段落＋表は使わず、主要表は行テキスト列として出力）。表の詳細罫線は実装しない。
/// </summary>
public static class RtfReportBuilder
{
    /// <summary>指定の依頼情報から RTF 文字列を組み立てる。</summary>
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();
        sb.Append(@"{\rtf1\ansi\ansicpg932\deff0\deflang1041\uc1").Append("\r\n");
        sb.Append(@"{\fonttbl{\f0\fnil\fcharset128\fprq2 MS Mincho;}{\f1\fnil\fcharset128\fprq2 MS Gothic;}}").Append("\r\n");
        sb.Append(@"{\info{\title ").Append(EscapeRtfText(request.CustomerName + "様 鑑定書")).Append("}}").Append("\r\n");
        // Headings switch font and size inside their own braces, so the change ends when the group
        // closes.
        sb.Append(@"\pard\plain\f0\fs20");
        sb.Append("\r\n");

        void ParPlain(string raw)
            => sb.Append(EscapeRtfText(raw)).Append(@"\par").Append("\r\n");

        void ParHeading(string raw)
            => sb.Append(@"{\f1\fs28\b ").Append(EscapeRtfText(raw)).Append(@"\b0\par}").Append("\r\n");

        // Reading lines that begin with '【' get the same style as the group headings below, font 1
        // in bold; all other lines are plain paragraphs.
        void ParBody(string raw)
        {
            if (raw.StartsWith('【'))
            {
                sb.Append(@"{\f1\b ").Append(EscapeRtfText(raw)).Append(@"\b0\par}").Append("\r\n");
            }
            else
            {
                sb.Append(EscapeRtfText(raw)).Append(@"\par").Append("\r\n");
            }
        }

        ParHeading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        ParPlain("流派: " + request.RuleSetName);
        ParPlain($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");
        sb.Append(@"\par").Append("\r\n");

        ParHeading("■鑑定文");
        foreach (var line in SplitLines(request.ReadingText))
        {
            ParBody(line);
        }
        sb.Append(@"\par").Append("\r\n");

        ParHeading("■主要表データ（命式・大運・年運）");
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            // Summary lines whose group is not in the list are never written, and a group with no
            // lines gets no heading.
            var lines = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (lines.Count == 0)
            {
                continue;
            }
            sb.Append(@"{\f1\b ").Append(EscapeRtfText("【" + group + "】")).Append(@"\b0\par}").Append("\r\n");
            foreach (var l in lines)
            {
                var note = string.IsNullOrWhiteSpace(l.Note) ? "" : "（" + l.Note + "）";
                ParPlain($"・{l.Label}：{l.Value}{note}");
            }
            sb.Append(@"\par").Append("\r\n");
        }

        ParHeading("■鑑定士からのメッセージ");
        ParPlain(TextReportSections.MessagePlaceholderBody);

        sb.Append(@"\par").Append("\r\n")
            .Append(@"\par").Append("\r\n")
            .Append(@"\par").Append("\r\n");
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// CRLF is turned into LF before splitting; any lone CR left in a line is dropped by
    /// EscapeRtfText. Empty text yields one empty line and so one empty paragraph.
    /// </summary>
    private static IEnumerable<string> SplitLines(string text)
        => text.Replace("\r\n", "\n").Split('\n');

    /// <summary>RTF の本文は特殊文字（<c>\</c> <c>{</c> <c>}</c>）をエスケープし、非 ASCII は <c>\u###?</c> 形式。</summary>
    public static string EscapeRtfText(string text)
    {
        var sb = new StringBuilder(text.Length + 8);
        foreach (char ch in text)
        {
            switch (ch)
            {
                case '\\':
                    sb.Append(@"\\");
                    break;
                case '{':
                    sb.Append(@"\{");
                    break;
                case '}':
                    sb.Append(@"\}");
                    break;
                // Line breaks are dropped rather than escaped, because Build has already split the
                // text into paragraphs.
                case '\n':
                    break;
                case '\r':
                    break;
                case '\t':
                    sb.Append(@"\tab ");
                    break;
                default:
                    if (ch >= ' ' && ch < 127)
                    {
                        sb.Append(ch);
                    }
                    else
                    {
                        // RTF の非 ASCII は \uN? 。N は符号付き 16bit。
                        int n = ch > 32767 ? ch - 65536 : ch;
                        sb.Append(@"\u").Append(n.ToString(CultureInfo.InvariantCulture)).Append('?');
                    }
                    break;
            }
        }
        return sb.ToString();
    }
}
