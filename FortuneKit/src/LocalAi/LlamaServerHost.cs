/*
 * Runs llama.cpp's llama-server for the local model and talks to it over HTTP on 127.0.0.1.
 * The server program is looked for beside the app (AppContext.BaseDirectory), then in each folder
 * of PATH, as llama-server (llama-server.exe on Windows). It is started on first use with the
 * model file on a free loopback port, waited for through GET /health, and asked through the
 * OpenAI-style POST /v1/chat/completions. Dispose ends the process.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;

namespace FortuneKit.LocalAi;

public sealed class LlamaServerHost : IDisposable
{
    private static readonly TimeSpan StartTimeout = TimeSpan.FromMinutes(2);
    private readonly LocalAiOptions _options;
    private readonly SemaphoreSlim _startLock = new(1, 1);
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromMinutes(5) };
    private Process? _process;
    private Uri? _baseAddress;

    public LlamaServerHost(LocalAiOptions options) => _options = options;

    /// <summary>The model file in use, or null when none is there.</summary>
    public string? ModelPath
    {
        get
        {
            var path = _options.ResolveModelPath();
            return File.Exists(path) ? path : null;
        }
    }

    public bool IsAvailable() => !_options.IsDisabled && ModelPath is not null && FindServerProgram() is not null;

    /// <summary>Sends one system and one user message and returns the assistant's reply text.</summary>
    public async Task<string> ChatAsync(string systemPrompt, string userMessage, CancellationToken ct)
    {
        var baseAddress = await EnsureStartedAsync(ct);
        var body = new
        {
            messages = new[]
            {
                new { role = "system", content = systemPrompt },
                new { role = "user", content = userMessage },
            },
            stream = false,
        };
        using var response = await _http.PostAsJsonAsync(new Uri(baseAddress, "v1/chat/completions"), body, ct);
        response.EnsureSuccessStatusCode();
        using var json = JsonDocument.Parse(await response.Content.ReadAsStringAsync(ct));
        return json.RootElement.GetProperty("choices")[0].GetProperty("message").GetProperty("content").GetString() ?? "";
    }

    private async Task<Uri> EnsureStartedAsync(CancellationToken ct)
    {
        await _startLock.WaitAsync(ct);
        try
        {
            if (_process is { HasExited: false } && _baseAddress is not null) return _baseAddress;
            StopProcess();
            var program = FindServerProgram() ?? throw new InvalidOperationException("llama-server が見つかりません。");
            var model = ModelPath ?? throw new InvalidOperationException("モデルファイルが見つかりません。");
            var port = FreeLoopbackPort();
            var start = new ProcessStartInfo(program)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { "-m", model, "--host", "127.0.0.1", "--port", port.ToString() }) start.ArgumentList.Add(arg);
            var process = Process.Start(start) ?? throw new InvalidOperationException("llama-server を起動できませんでした。");
            // The server logs a lot; the pipes are drained so it never blocks on a full buffer.
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            _process = process;
            var baseAddress = new Uri($"http://127.0.0.1:{port}/");
            await WaitForHealthAsync(process, baseAddress, ct);
            return _baseAddress = baseAddress;
        }
        finally
        {
            _startLock.Release();
        }
    }

    /// <summary>/health answers 503 while the model loads and 200 once the server takes requests.</summary>
    private async Task WaitForHealthAsync(Process process, Uri baseAddress, CancellationToken ct)
    {
        var deadline = DateTime.UtcNow + StartTimeout;
        while (DateTime.UtcNow < deadline)
        {
            if (process.HasExited) throw new InvalidOperationException($"llama-server が終了しました（終了コード {process.ExitCode}）。");
            try
            {
                using var response = await _http.GetAsync(new Uri(baseAddress, "health"), ct);
                if (response.StatusCode == HttpStatusCode.OK) return;
            }
            catch (HttpRequestException)
            {
                // Not listening yet.
            }
            await Task.Delay(200, ct);
        }
        StopProcess();
        throw new TimeoutException("llama-server の起動が時間内に完了しませんでした。");
    }

    private static string? FindServerProgram()
    {
        var name = OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server";
        var folders = new[] { AppContext.BaseDirectory }
            .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries));
        return folders.Select(folder => Path.Combine(folder, name)).FirstOrDefault(File.Exists);
    }

    private static int FreeLoopbackPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void StopProcess()
    {
        if (_process is null) return;
        try
        {
            if (!_process.HasExited)
            {
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit(5000);
            }
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }
        _process.Dispose();
        _process = null;
        _baseAddress = null;
    }

    public void Dispose()
    {
        StopProcess();
        _http.Dispose();
        _startLock.Dispose();
    }
}
