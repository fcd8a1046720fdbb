/*
 * Serves a random 300,000-byte model over HttpListener on a loopback port and runs the model
 * downloader against it. With the right SHA-256 and size, the exact bytes must land at TargetPath,
 * which is also the path the host reads. With a wrong hash, the models folder must be left with no
 * files at all.
 */
using System.Net;
using System.Security.Cryptography;
using FortuneKit.LocalAi;

namespace SanmeigakuPro.Tests.LocalAi;

public class LocalModelDownloaderTests
{
    /// <summary>
    /// The bytes are random for each run, so only a genuinely downloaded copy can match them.
    /// </summary>
    private static readonly byte[] Model = RandomNumberGenerator.GetBytes(300_000);

    /// <summary>Serves the model bytes on 127.0.0.1 until disposed.</summary>
    private static HttpListener Serve(out string url)
    {
        var port = LocalAiFixture.FreePort();
        url = $"http://127.0.0.1:{port}/model.gguf";
        var listener = new HttpListener();
        // HttpListener prefixes must end with '/'; the model URL sits under this prefix.
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The background loop answers every request with the whole model. When the listener is
        // disposed, the pending GetContextAsync fails and the task ends.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.ContentLength64 = Model.Length;
                await context.Response.OutputStream.WriteAsync(Model);
                context.Response.Close();
            }
        });
        return listener;
    }

    [Fact]
    public async Task Download_puts_a_checked_model_at_the_target_path()
    {
        using var server = Serve(out var url);
        // The expected hash is lowercase hex of SHA-256 over the served bytes, and the size is the
        // model length.
        using var env = new LocalAiFixture(false, url, Convert.ToHexString(SHA256.HashData(Model)).ToLowerInvariant(), Model.Length);
        var downloader = new LocalModelDownloader(env.Options);

        Assert.True(await downloader.DownloadAsync(null, env.Timeout));
        Assert.True(downloader.IsModelPresent());
        Assert.Equal(Model, File.ReadAllBytes(downloader.TargetPath));
        // The downloader's target must be the same file the host reports as ModelPath.
        Assert.Equal(downloader.TargetPath, env.Host.ModelPath);
    }

    [Fact]
    public async Task Download_with_a_wrong_hash_leaves_no_model()
    {
        using var server = Serve(out var url);
        // A well-formed 64-digit hex hash that differs from the model's.
        using var env = new LocalAiFixture(false, url, new string('0', 64), Model.Length);
        var downloader = new LocalModelDownloader(env.Options);

        Assert.False(await downloader.DownloadAsync(null, env.Timeout));
        Assert.False(downloader.IsModelPresent());
        // Checks the whole target folder, so no partial or temporary file may be left behind
        // either.
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(downloader.TargetPath)!));
    }
}
