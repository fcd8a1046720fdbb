/*
 * Keeps the practitioner profile in one JSON file. Load gives the fallback profile while no file
 * has been saved, or when the file cannot be read; Save replaces the whole file.
 */
using System.Text.Json;

namespace FortuneKit.Application.Operations;

public interface IPractitionerProfileStore
{
    PractitionerProfile Load();

    void Save(PractitionerProfile profile);
}

public sealed class JsonPractitionerProfileStore : IPractitionerProfileStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _path;
    private readonly PractitionerProfile _fallback;

    public JsonPractitionerProfileStore(string path, PractitionerProfile fallback)
    {
        _path = path;
        _fallback = fallback;
    }

    public PractitionerProfile Load()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<PractitionerProfile>(File.ReadAllText(_path), Options) ?? _fallback
                : _fallback;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return _fallback;
        }
    }

    public void Save(PractitionerProfile profile)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(profile, Options));
    }
}
