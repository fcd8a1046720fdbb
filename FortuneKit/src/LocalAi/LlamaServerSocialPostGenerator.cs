/*
 * Drafts a social post with the local model from the topic summary and the hashtag seeds. The
 * client's name is never sent, and any forbidden term in the reply is masked. Without a model, or
 * on a failure or an empty reply, the offline composer drafts it.
 */
namespace FortuneKit.LocalAi;

public sealed class LlamaServerSocialPostGenerator : ISocialPostGenerator
{
    private const string SystemPrompt =
        "あなたは占い師のSNS投稿を下書きする日本語の編集者です。"
        + "渡された占いの要点だけを使い、読み手に語りかける敬体の短い投稿文（200字程度）にまとめてください。"
        + "個人名や個人を特定できる情報は書かないこと。断定的な予言や不安をあおる表現は避けること。"
        + "最後の行に、渡されたハッシュタグを並べること。出力は投稿文のみとすること。";

    private readonly LlamaServerHost _host;
    private readonly OfflineSocialPostComposer _offline;

    public LlamaServerSocialPostGenerator(LlamaServerHost host, OfflineSocialPostComposer offline)
    {
        _host = host;
        _offline = offline;
    }

    public async Task<SocialPostDraftDto> GenerateAsync(SocialPostRequest request, CancellationToken ct)
    {
        if (!_host.IsAvailable()) return await _offline.GenerateAsync(request, ct);
        var material = OfflineSocialPostComposer.Redact(request.TopicSummary, request.ForbiddenTerms).Trim()
            + "\nハッシュタグ: " + OfflineSocialPostComposer.Hashtags(request.HashtagSeeds);
        try
        {
            var draft = OfflineSocialPostComposer.Redact((await _host.ChatAsync(SystemPrompt, material, ct)).Trim(), request.ForbiddenTerms);
            if (draft.Length > 0) return new SocialPostDraftDto(draft, "軽量AIで下書きを作成しました", true);
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            // The offline draft below stands in.
        }
        return await _offline.GenerateAsync(request, ct);
    }
}
