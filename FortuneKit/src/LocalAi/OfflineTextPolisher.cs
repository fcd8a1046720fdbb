/*
 * Polishes a reading without any model: line ends are trimmed, runs of blank lines become one,
 * and the trailer is appended once (a text that already holds it gets no second copy). Headings
 * and wording stay as they are.
 */
using System.Text.RegularExpressions;

namespace FortuneKit.LocalAi;

public sealed partial class OfflineTextPolisher : ILocalTextPolisher
{
    private readonly string _trailer;

    public OfflineTextPolisher(string trailer) => _trailer = trailer;

    public Task<LocalTextPolishResultDto> PolishAsync(string text, CancellationToken ct)
    {
        var lines = text.ReplaceLineEndings("\n").Split('\n').Select(line => line.TrimEnd());
        var cleaned = BlankRuns().Replace(string.Join("\n", lines), "\n\n").Trim();
        if (!cleaned.Contains(_trailer, StringComparison.Ordinal))
        {
            cleaned = cleaned.Length == 0 ? _trailer : cleaned + "\n\n" + _trailer;
        }
        return Task.FromResult(new LocalTextPolishResultDto(cleaned, "オフライン整形（軽量AIなし）", false, "行末の空白と連続する空行を整え、注意書きを添えました。"));
    }

    [GeneratedRegex(@"\n{3,}")]
    private static partial Regex BlankRuns();
}
