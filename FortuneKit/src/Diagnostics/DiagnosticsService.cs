/*
 * Turns the environment facts into the lines shown on the first-run screen and a recommended AI
 * mode: the local AI when the model is there and the PC has at least 8 GB of memory and 4 cores,
 * the download when only the model is missing, else the offline templates. The first run counts
 * as done once its result has been saved as first-run-diagnostics.json in the data folder.
 */
using System.Text.Json;

namespace FortuneKit.Diagnostics;

public sealed record DiagnosticsReport(IReadOnlyList<string> Lines, string RecommendedAiMode, bool CanWriteDataFolder);

public interface IDiagnosticsService
{
    DiagnosticsReport Run();

    bool IsFirstRun();

    void MarkFirstRunCompleted(DiagnosticsReport report);
}

public sealed class DiagnosticsService : IDiagnosticsService
{
    private const long Gigabyte = 1024L * 1024 * 1024;
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly IEnvironmentProbe _probe;

    public DiagnosticsService(IEnvironmentProbe probe) => _probe = probe;

    private string MarkerPath => Path.Combine(_probe.DataFolder, "first-run-diagnostics.json");

    public DiagnosticsReport Run()
    {
        var facts = _probe.Capture();
        var capable = facts.TotalMemoryBytes >= 8 * Gigabyte && facts.ProcessorCount >= 4;
        var mode = !capable ? "オフライン（定型文で整形）"
            : facts.LocalModelPresent ? "ローカルAI（このPCで実行）"
            : "ローカルAI（モデルのダウンロードが必要）";
        var lines = new List<string>
        {
            $"OS: {facts.OsDescription}",
            $"ランタイム: {facts.RuntimeDescription}",
            $"メモリ: {facts.TotalMemoryBytes / (double)Gigabyte:0.0} GB",
            $"CPUコア数: {facts.ProcessorCount}",
            facts.FreeDiskBytes is long free ? $"空きディスク: {free / (double)Gigabyte:0.0} GB" : "空きディスク: 取得できませんでした",
            $"データフォルダ: {facts.DataFolder}（{(facts.CanWriteDataFolder ? "書き込み可" : "書き込み不可")}）",
            $"軽量AIモデル: {(facts.LocalModelPresent ? "あり" : "未導入")}",
            $"推奨AIモード: {mode}",
        };
        return new DiagnosticsReport(lines, mode, facts.CanWriteDataFolder);
    }

    public bool IsFirstRun() => !File.Exists(MarkerPath);

    public void MarkFirstRunCompleted(DiagnosticsReport report)
    {
        Directory.CreateDirectory(_probe.DataFolder);
        File.WriteAllText(MarkerPath, JsonSerializer.Serialize(new { CompletedAt = DateTimeOffset.Now, report.RecommendedAiMode, report.Lines }, Options));
    }
}
