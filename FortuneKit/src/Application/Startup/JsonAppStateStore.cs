/*
 * Remembers small settings between runs in one JSON file: the folder the last PDF went to and
 * whether to ask for the folder before each PDF. Without a file there is no remembered folder and
 * no prompt. Each setter reads the file, changes its one value and writes the file back.
 */
using System.Text.Json;

namespace FortuneKit.Application.Startup;

public interface IAppStateStore
{
    string? GetLastPdfFolder();

    void SetLastPdfFolder(string folder);

    bool GetAskPdfLocationEachTime();

    void SetAskPdfLocationEachTime(bool ask);
}

public sealed class JsonAppStateStore : IAppStateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;

    public JsonAppStateStore(string path) => _path = path;

    public string? GetLastPdfFolder() => Read().LastPdfFolder;

    public void SetLastPdfFolder(string folder) => Write(Read() with { LastPdfFolder = folder });

    public bool GetAskPdfLocationEachTime() => Read().AskPdfLocationEachTime;

    public void SetAskPdfLocationEachTime(bool ask) => Write(Read() with { AskPdfLocationEachTime = ask });

    private AppState Read()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<AppState>(File.ReadAllText(_path), Options) ?? new AppState()
                : new AppState();
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return new AppState();
        }
    }

    private void Write(AppState state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(state, Options));
    }

    private sealed record AppState(string? LastPdfFolder = null, bool AskPdfLocationEachTime = false);
}
