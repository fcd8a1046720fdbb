/*
 * Persists session notes in one JSON file that maps each customer id to that customer's list of
 * notes. Every public operation reads the whole file, changes the map in memory and, when
 * something changed, writes the whole map back, so nothing but the file path is kept between
 * calls. Notes stored without an id get one derived from their content on every read, which lets
 * Update and Delete find them by id. Writes go to a sibling temporary file that is then moved over
 * the target.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// EnsureId replaces a blank or whitespace EntryId whenever an entry is read or stored.
/// </summary>
public sealed record CockpitNoteEntry(
    DateTimeOffset SavedAt,
    string Theme,
    int ElapsedSeconds,
    string Text,
    string EntryId = "");

public sealed class JsonCockpitNoteStore : ICockpitNoteStore
{
    /// <summary>
    /// Web defaults write camelCase property names and match names case-insensitively when reading.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string path;

    public JsonCockpitNoteStore(string path)
    {
        this.path = path;
    }

    public IReadOnlyList<CockpitNoteEntry> Load(string customerId)
    {
        // A missing file or an unknown customer yields an empty list, not an error.
        return ReadAll().GetValueOrDefault(customerId, []);
    }

    public void Append(string customerId, CockpitNoteEntry entry)
    {
        Dictionary<string, List<CockpitNoteEntry>> all = ReadAll();
        List<CockpitNoteEntry> list = all.TryGetValue(customerId, out List<CockpitNoteEntry>? current) ? [.. current] : [];
        list.Add(EnsureId(entry));
        all[customerId] = list;
        WriteAll(all);
    }

    public void Update(string customerId, CockpitNoteEntry entry)
    {
        Dictionary<string, List<CockpitNoteEntry>> all = ReadAll();
        if (!all.TryGetValue(customerId, out List<CockpitNoteEntry>? current))
        {
            throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        }

        List<CockpitNoteEntry> updated = current.Select(EnsureId).ToList();
        // The incoming entry's id is compared as given, so it must carry the id that Load
        // returned; a blank id never matches.
        int index = updated.FindIndex(x => x.EntryId == entry.EntryId);
        if (index < 0)
        {
            throw new InvalidOperationException("更新対象の鑑定メモが見つかりません。");
        }

        updated[index] = EnsureId(entry);
        all[customerId] = updated;
        WriteAll(all);
    }

    public void Delete(string customerId, string entryId)
    {
        Dictionary<string, List<CockpitNoteEntry>> all = ReadAll();
        if (!all.TryGetValue(customerId, out List<CockpitNoteEntry>? current))
        {
            return;
        }

        // An unknown id leaves the list unchanged but the file is still rewritten; an emptied list
        // drops its customer key so no empty lists are stored.
        all[customerId] = current.Select(EnsureId).Where(x => x.EntryId != entryId).ToList();
        if (all[customerId].Count == 0)
        {
            all.Remove(customerId);
        }

        WriteAll(all);
    }

    public void DeleteAll(string customerId)
    {
        Dictionary<string, List<CockpitNoteEntry>> all = ReadAll();
        // Nothing is written when the customer had no notes.
        if (!all.Remove(customerId))
        {
            return;
        }

        WriteAll(all);
    }

    private Dictionary<string, List<CockpitNoteEntry>> ReadAll()
    {
        if (!File.Exists(path))
        {
            return [];
        }

        try
        {
            // A file holding the JSON literal null deserializes to null and is treated as empty.
            return JsonSerializer.Deserialize<Dictionary<string, List<CockpitNoteEntry>>>(File.ReadAllText(path), Options)?
                .ToDictionary(pair => pair.Key, pair => pair.Value.Select(EnsureId).ToList()) ?? [];
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            // Every change reads first, so a file that cannot be parsed stops the operation here
            // and is never overwritten by a fresh map.
            throw new InvalidDataException("鑑定メモファイルを読み込めません。ファイルを保護したまま復旧してください: " + path, ex);
        }
    }

    private void WriteAll(Dictionary<string, List<CockpitNoteEntry>> map)
    {
        // GetDirectoryName returns null for a root path, which is rejected; a missing directory is
        // created.
        Directory.CreateDirectory(Path.GetDirectoryName(path) ?? throw new InvalidOperationException("鑑定メモの保存先が不正です。"));
        string temp = path + ".tmp";
        // A failure while writing the temporary file leaves the existing notes file as it was.
        File.WriteAllText(temp, JsonSerializer.Serialize(map, Options));
        File.Move(temp, path, overwrite: true);
    }

    private static CockpitNoteEntry EnsureId(CockpitNoteEntry entry)
    {
        if (!string.IsNullOrWhiteSpace(entry.EntryId))
        {
            return entry;
        }

        // The round-trip "O" format keeps the offset and fractional seconds, so an unchanged note
        // always hashes to the same id.
        string material = $"{entry.SavedAt:O}|{entry.Theme}|{entry.ElapsedSeconds}|{entry.Text}";
        string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(material))).ToLowerInvariant();
        // The id is "N-legacy-" followed by the first 20 of the 64 lowercase hex digits of the
        // SHA-256 hash, which is 80 bits.
        return entry with { EntryId = $"N-legacy-{hash[..20]}" };
    }
}
