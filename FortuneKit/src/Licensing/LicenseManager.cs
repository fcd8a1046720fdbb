/*
 * Holds this installation's activation state. A compact token is accepted when its signature
 * checks out against the embedded public key and it is bound to no machine or to this machine's
 * hash. An accepted token is saved to the token file; the state is read back from that file, so
 * it survives a restart and a copied file from another PC stays refused.
 */
using System.Security.Cryptography;

namespace FortuneKit.Licensing;

public sealed record LicenseStatusDto(bool IsActivated, string Detail);

public interface ILicenseManager
{
    string PublicKeyPem { get; }

    LicenseStatusDto GetStatus();

    LicenseStatusDto Activate(string compact);
}

public sealed class LicenseManager : ILicenseManager
{
    private readonly ILicenseService _service;
    private readonly ECDsa _publicKey;
    private readonly string _tokenPath;

    /// <param name="machineLabel">This machine's label; null means machine name + "|" + user name, as the request code uses.</param>
    public LicenseManager(ILicenseService service, string publicKeyPem, string tokenPath, string? machineLabel = null)
    {
        _service = service;
        PublicKeyPem = publicKeyPem;
        _tokenPath = tokenPath;
        _publicKey = ECDsa.Create();
        _publicKey.ImportFromPem(publicKeyPem);
        MachineHash = service.ComputeMachineHash(machineLabel ?? Environment.MachineName + "|" + Environment.UserName);
    }

    public string PublicKeyPem { get; }

    private string MachineHash { get; }

    public LicenseStatusDto GetStatus()
    {
        string compact;
        try
        {
            if (!File.Exists(_tokenPath))
            {
                return new LicenseStatusDto(false, "未認証（体験版）");
            }
            compact = File.ReadAllText(_tokenPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return new LicenseStatusDto(false, "認証情報を読み込めませんでした: " + ex.Message);
        }
        return Check(compact);
    }

    public LicenseStatusDto Activate(string compact)
    {
        var status = Check(compact);
        if (status.IsActivated)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_tokenPath))!);
            File.WriteAllText(_tokenPath, compact.Trim());
        }
        return status;
    }

    private LicenseStatusDto Check(string compact)
    {
        if (!_service.TryVerify(compact, _publicKey, out var payload, out var error))
        {
            return new LicenseStatusDto(false, error);
        }
        if (payload!.MachineHashes.Count > 0
            && !payload.MachineHashes.Any(hash => string.Equals(hash, MachineHash, StringComparison.OrdinalIgnoreCase)))
        {
            return new LicenseStatusDto(false, "この認証キーは別のPC用に発行されています。このPCの申請コードで発行し直してください。");
        }
        return new LicenseStatusDto(true, $"認証済み（ライセンスキー: {payload.LicenseKey}）");
    }
}
