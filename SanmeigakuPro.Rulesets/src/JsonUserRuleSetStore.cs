/*
 * Reads and writes the single editable profile as JSON, by default in the per-user local
 * application data folder. Both directions stamp it with the USER_DEFINED id and name.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Rulesets;

/// <summary>IUserRuleSetStore の JSON 実装。ユーザー定義流派のカスタム設定を端末内に保存する。</summary>
public sealed class JsonUserRuleSetStore : IUserRuleSetStore
{
    public const string RuleSetId = "USER_DEFINED";
    public const string DisplayName = "ユーザー定義";

    private readonly string _path;

    public JsonUserRuleSetStore(string? path = null)
    {
        _path = path ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "SanmeigakuPro",
            "user-ruleset.json");
    }

    public CalculationProfile? Load()
    {
        try
        {
            if (!File.Exists(_path)) { return null; }
            var profile = JsonSerializer.Deserialize<CalculationProfile>(File.ReadAllText(_path), Options);
            // A JSON null literal gives null, and the id and name in the file are always replaced.
            return profile is null ? null : profile with { RuleSetId = RuleSetId, DisplayName = DisplayName };
        }
        catch
        {
            // Missing permissions, malformed JSON or an unknown enum name all return null instead
            // of throwing.
            return null;
        }
    }

    public void Save(CalculationProfile profile)
    {
        var normalized = profile with { RuleSetId = RuleSetId, DisplayName = DisplayName };
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(normalized, Options));
    }

    /// <summary>
    /// Web defaults use camelCase names and case-insensitive matching on read, and enums are
    /// written as their names.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };
}
