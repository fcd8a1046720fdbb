/*
 * Signs and checks offline licence tokens. A token's compact form is one line,
 * base64url(payload JSON) + "." + base64url(signature), where the signature is ECDSA P-256 with
 * SHA-256 over the ASCII of the first part. The payload names the licence key, the machine hashes
 * it is bound to (none means any PC), the reason and the issue time. A machine hash is the SHA-256
 * of a machine label (machine name + "|" + user name), as uppercase hex.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace FortuneKit.Licensing;

public sealed record LicensePayload(
    string LicenseKey,
    IReadOnlyList<string> MachineHashes,
    string Reason,
    DateTimeOffset IssuedAt);

public sealed record LicenseToken(string Compact);

public interface ILicenseService
{
    LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason);

    /// <summary>Checks the signature and the form; machine binding is left to the caller.</summary>
    bool TryVerify(string compact, ECDsa publicKey, out LicensePayload? payload, out string error);

    string ComputeMachineHash(string machineLabel);
}

public sealed class LicenseService : ILicenseService
{
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public LicenseToken IssueToken(string licenseKey, IReadOnlyList<string> machineHashes, ECDsa signingKey, string reason)
    {
        var payload = new LicensePayload(licenseKey, machineHashes.ToArray(), reason, DateTimeOffset.UtcNow);
        var body = ToBase64Url(JsonSerializer.SerializeToUtf8Bytes(payload, Json));
        var signature = signingKey.SignData(Encoding.ASCII.GetBytes(body), HashAlgorithmName.SHA256);
        return new LicenseToken(body + "." + ToBase64Url(signature));
    }

    public bool TryVerify(string compact, ECDsa publicKey, out LicensePayload? payload, out string error)
    {
        payload = null;
        var parts = (compact ?? "").Trim().Split('.');
        try
        {
            if (parts.Length != 2
                || !publicKey.VerifyData(Encoding.ASCII.GetBytes(parts[0]), FromBase64Url(parts[1]), HashAlgorithmName.SHA256))
            {
                error = "認証キーの署名を確認できませんでした。キーを正しく貼り付けてください。";
                return false;
            }
            payload = JsonSerializer.Deserialize<LicensePayload>(FromBase64Url(parts[0]), Json);
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            error = "認証キーの形式が正しくありません。";
            return false;
        }
        if (payload is null || string.IsNullOrWhiteSpace(payload.LicenseKey) || payload.MachineHashes is null)
        {
            payload = null;
            error = "認証キーの内容が正しくありません。";
            return false;
        }
        error = "";
        return true;
    }

    public string ComputeMachineHash(string machineLabel) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machineLabel)));

    internal static string ToBase64Url(byte[] data) =>
        Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    internal static byte[] FromBase64Url(string value)
    {
        var text = value.Replace('-', '+').Replace('_', '/');
        return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
    }
}
