/*
 * Answers an assistant question with the local model. When the model can't be used, or gives no
 * answer, the fixed guidance comes back instead.
 */
namespace FortuneKit.LocalAi;

public sealed class LocalAiChatService : ILocalAiChat
{
    private readonly LlamaServerHost _host;
    private readonly string _unavailableGuidance;

    public LocalAiChatService(LlamaServerHost host, string unavailableGuidance)
    {
        _host = host;
        _unavailableGuidance = unavailableGuidance;
    }

    public async Task<string> AskAsync(string systemPrompt, string question, CancellationToken ct)
    {
        if (!_host.IsAvailable()) return _unavailableGuidance;
        try
        {
            var answer = (await _host.ChatAsync(systemPrompt, question, ct)).Trim();
            return answer.Length == 0 ? _unavailableGuidance : answer;
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
            return _unavailableGuidance;
        }
    }
}
