/*
 * Fetches the default model from the options' address into <TargetPath>.part, hashing while it
 * writes, and moves it into place only when the size and SHA-256 match the options. A mismatch
 * removes the part file and leaves no model. TargetPath is the model file LlamaServerHost uses.
 */
using System.Security.Cryptography;

namespace FortuneKit.LocalAi;

public sealed class LocalModelDownloader
{
    private readonly LocalAiOptions _options;

    public LocalModelDownloader(LocalAiOptions options) => _options = options;

    public string TargetPath => _options.ResolveModelPath();

    public bool IsModelPresent() => File.Exists(TargetPath);

    /// <summary>Reports progress as a fraction from 0 to 1. True when the checked model is in place.</summary>
    public async Task<bool> DownloadAsync(IProgress<double>? progress, CancellationToken ct)
    {
        if (IsModelPresent()) return true;
        var target = TargetPath;
        var partPath = target + ".part";
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target))!);
        var expected = _options.DefaultModelExpectedSize;
        try
        {
            using var http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            using var response = await http.GetAsync(_options.DefaultModelDownloadUrl, HttpCompletionOption.ResponseHeadersRead, ct);
            response.EnsureSuccessStatusCode();
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            long received = 0;
            await using (var source = await response.Content.ReadAsStreamAsync(ct))
            await using (var file = new FileStream(partPath, FileMode.Create, FileAccess.Write, FileShare.None, 1 << 16, useAsync: true))
            {
                var buffer = new byte[1 << 16];
                int read;
                while ((read = await source.ReadAsync(buffer, ct)) > 0)
                {
                    received += read;
                    if (received > expected) return false;
                    hash.AppendData(buffer, 0, read);
                    await file.WriteAsync(buffer.AsMemory(0, read), ct);
                    progress?.Report((double)received / expected);
                }
            }
            var sha256 = Convert.ToHexString(hash.GetHashAndReset());
            if (received != expected || !sha256.Equals(_options.DefaultModelSha256, StringComparison.OrdinalIgnoreCase)) return false;
            File.Move(partPath, target, overwrite: true);
            return true;
        }
        finally
        {
            if (File.Exists(partPath)) File.Delete(partPath);
        }
    }
}
