/*
 * What the app asks of the local AI: polishing a reading, answering an assistant question and
 * drafting a social post. Each has an offline answer, so a caller always gets text back.
 * Mode is a Japanese label the screens show as the status of the run.
 */
namespace FortuneKit.LocalAi;

public sealed record LocalTextPolishResultDto(string Text, string Mode, bool UsedLocalModel, string Notes);

public interface ILocalTextPolisher
{
    Task<LocalTextPolishResultDto> PolishAsync(string text, CancellationToken ct);
}

public interface ILocalAiChat
{
    Task<string> AskAsync(string systemPrompt, string question, CancellationToken ct);
}

/// <summary>ForbiddenTerms (the client's name) never appear in the draft.</summary>
public sealed record SocialPostRequest(string TopicSummary, IReadOnlyList<string> HashtagSeeds, IReadOnlyList<string> ForbiddenTerms);

public sealed record SocialPostDraftDto(string Text, string Mode, bool UsedLocalModel);

public interface ISocialPostGenerator
{
    Task<SocialPostDraftDto> GenerateAsync(SocialPostRequest request, CancellationToken ct);
}
