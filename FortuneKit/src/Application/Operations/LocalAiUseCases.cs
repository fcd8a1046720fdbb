/*
 * The local AI jobs as the screens call them: polishing a reading or mail draft, answering an
 * assistant question, and drafting a social post from the shell's topic hooks. Each returns text
 * even without a model (the offline polisher, the fixed guidance, the offline composer).
 */
using FortuneKit.LocalAi;

namespace FortuneKit.Application.Operations;

public sealed class PolishReadingTextUseCase
{
    private readonly ILocalTextPolisher _polisher;

    public PolishReadingTextUseCase(ILocalTextPolisher polisher) => _polisher = polisher;

    public Task<LocalTextPolishResultDto> ExecuteAsync(string text, CancellationToken ct = default) => _polisher.PolishAsync(text, ct);
}

public sealed class AskAiAssistantUseCase
{
    private readonly ILocalAiChat _chat;

    public AskAiAssistantUseCase(ILocalAiChat chat) => _chat = chat;

    /// <summary>systemPrompt is the shell's BuildAssistantSystemPrompt(question).</summary>
    public Task<string> ExecuteAsync(string question, string systemPrompt, CancellationToken ct = default)
        => _chat.AskAsync(systemPrompt, question.Trim(), ct);
}

public sealed class GenerateSocialPostUseCase
{
    private readonly ISocialPostGenerator _generator;

    public GenerateSocialPostUseCase(ISocialPostGenerator generator) => _generator = generator;

    /// <summary>
    /// Takes the shell's BuildSocialPostTopicSummary(), SocialPostHashtagSeeds and
    /// SocialPostForbiddenTerms as they are. A null summary means no chart has been computed.
    /// </summary>
    public async Task<SocialPostDraftDto> ExecuteAsync(
        string? topicSummary, IReadOnlyList<string>? hashtagSeeds, IReadOnlyList<string>? forbiddenTerms, CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(topicSummary))
        {
            return new SocialPostDraftDto("", "投稿の材料になる命式がありません。先に鑑定を実行してください。", false);
        }
        return await _generator.GenerateAsync(new SocialPostRequest(topicSummary, hashtagSeeds ?? [], forbiddenTerms ?? []), ct);
    }
}
