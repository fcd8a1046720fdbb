/*
 * Drafts a social post without any model: the topic summary's lines as bullet points, a closing
 * line inviting readings, and the hashtags. Every forbidden term (the client's name, with or
 * without its spaces) is masked as 〇〇, here and in LlamaServerSocialPostGenerator.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace FortuneKit.LocalAi;

public sealed partial class OfflineSocialPostComposer : ISocialPostGenerator
{
    public Task<SocialPostDraftDto> GenerateAsync(SocialPostRequest request, CancellationToken ct)
    {
        var sb = new StringBuilder();
        sb.AppendLine("【今日の鑑定メモ】");
        foreach (var line in request.TopicSummary.ReplaceLineEndings("\n").Split('\n'))
        {
            if (!string.IsNullOrWhiteSpace(line)) sb.AppendLine("・" + line.Trim());
        }
        sb.AppendLine();
        sb.AppendLine("星の巡りは一人ひとり違います。ご自身の命式が気になる方は、鑑定のご予約をお待ちしています。");
        sb.Append(Hashtags(request.HashtagSeeds));
        var text = Redact(sb.ToString().Trim(), request.ForbiddenTerms);
        return Task.FromResult(new SocialPostDraftDto(text, "定型文で下書きを作成しました（軽量AIなし）", false));
    }

    internal static string Hashtags(IReadOnlyList<string> seeds)
        => string.Join(" ", seeds.Select(s => Whitespace().Replace(s, "").TrimStart('#', '＃')).Where(s => s.Length > 0).Distinct().Select(s => "#" + s));

    internal static string Redact(string text, IReadOnlyList<string> forbiddenTerms)
    {
        foreach (var term in forbiddenTerms.SelectMany(t => new[] { t.Trim(), Whitespace().Replace(t, "") }).Where(t => t.Length > 0))
        {
            text = text.Replace(term, "〇〇", StringComparison.Ordinal);
        }
        return text;
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();
}
