using System.Net;
using System.Net.Sockets;
using FortuneKit.LocalAi;

namespace SanmeigakuPro.Tests.LocalAi;

/// <summary>
/// Options with their own environment variable names and a temp folder. With a model file the host
/// finds the llama-server stand-in beside the test assembly and starts it on 127.0.0.1.
/// </summary>
internal sealed class LocalAiFixture : IDisposable
{
    public const string Trailer = "本鑑定は算命学上の傾向整理としてお読みください。";
    public const string Guidance = "このPCでは軽量AIが利用できないため、AIによる回答はできません。";

    public string Folder { get; } = Directory.CreateTempSubdirectory("localai-").FullName;
    public LocalAiOptions Options { get; }
    public LlamaServerHost Host { get; }
    /// <summary>Bounds every call that may start the stand-in.</summary>
    public CancellationToken Timeout { get; } = new CancellationTokenSource(TimeSpan.FromSeconds(60)).Token;

    public LocalAiFixture(bool withModel, string url = "", string sha256 = "", long size = 0)
    {
        var id = Guid.NewGuid().ToString("N");
        Options = new LocalAiOptions("SanmeigakuPro", "SANMEI_TEST_DISABLE_" + id, "SANMEI_TEST_MODEL_" + id, "model.gguf", url, sha256, size);
        var modelPath = Path.Combine(Folder, "models", "model.gguf");
        Environment.SetEnvironmentVariable(Options.EnvModelPath, modelPath);
        if (withModel)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(modelPath)!);
            File.WriteAllText(modelPath, "GGUF stand-in");
        }
        Host = new LlamaServerHost(Options);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Host.Dispose();
        Environment.SetEnvironmentVariable(Options.EnvModelPath, null);
        Environment.SetEnvironmentVariable(Options.EnvDisable, null);
        Directory.Delete(Folder, true);
    }
}
