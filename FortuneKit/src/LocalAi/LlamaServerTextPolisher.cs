/*
 * Polishes a reading with the local model: the system prompt and the reading go to the server,
 * and the reply is taken when it is not empty and holds the same 【…】 headings in the same order.
 * Otherwise (no model, a failure, an empty reply or lost headings) the fallback polishes it, and
 * Notes tell why.
 */
using System.Text.RegularExpressions;

namespace FortuneKit.LocalAi;

public sealed partial class LlamaServerTextPolisher : ILocalTextPolisher
{
    private readonly LlamaServerHost _host;
    private readonly string _systemPrompt;
    private readonly ILocalTextPolisher _fallback;

    public LlamaServerTextPolisher(LlamaServerHost host, string systemPrompt, ILocalTextPolisher fallback)
    {
        _host = host;
        _systemPrompt = systemPrompt;
        _fallback = fallback;
    }

    public async Task<LocalTextPolishResultDto> PolishAsync(string text, CancellationToken ct)
    {
        if (!_host.IsAvailable()) return await FallbackAsync(text, "軽量AIが利用できないため、オフライン整形で仕上げました。", ct);
        string output;
        try
        {
            output = (await _host.ChatAsync(_systemPrompt, text, ct)).Trim();
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            return await FallbackAsync(text, "軽量AIでの仕上げに失敗したため、オフライン整形で仕上げました: " + ex.Message, ct);
        }
        if (output.Length == 0) return await FallbackAsync(text, "軽量AIの出力が空だったため、オフライン整形で仕上げました。", ct);
        if (!Headings(output).SequenceEqual(Headings(text)))
        {
            return await FallbackAsync(text, "軽量AIの出力で見出し【…】が保たれなかったため、オフライン整形で仕上げました。", ct);
        }
        return new LocalTextPolishResultDto(output, "軽量AIで文章を整えました", true, "見出しと構成を保ったまま、軽量AIで表現を整えました。");
    }

    private async Task<LocalTextPolishResultDto> FallbackAsync(string text, string reason, CancellationToken ct)
        => await _fallback.PolishAsync(text, ct) with { Notes = reason };

    private static IEnumerable<string> Headings(string text) => HeadingPattern().Matches(text).Select(m => m.Value);

    [GeneratedRegex("【[^】\n]+】")]
    private static partial Regex HeadingPattern();
}
