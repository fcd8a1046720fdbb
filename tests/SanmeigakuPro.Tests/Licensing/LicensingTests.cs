/*
 * Tests licence activation with a fresh P-256 vendor key and a temp token path for each test
 * instance. A token bound to the hash inside this machine's request code must activate and still
 * read as activated through a newly built manager. Tokens bound to another machine, tokens with a
 * swapped payload and tokens signed by another key must all be refused. After those refusals, no
 * token file may exist.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace SanmeigakuPro.Tests.Licensing;

public sealed class LicensingTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("sanmei-licence-");
    private readonly ECDsa _vendorKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly LicenseService _service = new();

    public void Dispose()
    {
        _vendorKey.Dispose();
        _dir.Delete(true);
    }

    /// <summary>
    /// Both NewManager and the file-existence checks use this one path, so a second manager reads
    /// back whatever activation wrote here.
    /// </summary>
    private string TokenPath => Path.Combine(_dir.FullName, "license-premium.token");

    // As App.ConfigureServices builds it, with the test's own public key.
    private LicenseManager NewManager() => new(_service, _vendorKey.ExportSubjectPublicKeyInfoPem(), TokenPath, null);

    // As LicenseCli.DecodeRequest reads a request code.
    private static string MachineHashOf(string requestCode)
    {
        // Turns base64url into standard base64: '-' becomes '+' and '_' becomes '/'.
        var text = requestCode.Replace('-', '+').Replace('_', '/');
        // Restores the '=' padding that base64url drops. For example, a length of 10 gives (4 - 2)
        // % 4 = 2 pad characters, and a length of 12 gives (4 - 0) % 4 = 0.
        var json = Encoding.UTF8.GetString(Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '=')));
        return JsonDocument.Parse(json).RootElement.GetProperty("machineHash").GetString()!;
    }

    [Fact]
    public void TokenForThisMachinesRequestCode_Activates_AndSurvivesRestart()
    {
        // The token below is bound to the machineHash read back out of the request code rather
        // than to a hash recomputed here.
        var machineLabel = Environment.MachineName + "|" + Environment.UserName;
        var request = new CreateManualActivationRequestUseCase(_service).Execute("PRO-LICENSE", machineLabel);
        var token = _service.IssueToken("PRO-LICENSE", new[] { MachineHashOf(request.RequestCode) }, _vendorKey, "purchase");

        // Detail is passed as the assertion message, so a refusal shows its reason.
        var status = new ActivateLicenseUseCase(NewManager()).Execute(token.Compact);

        Assert.True(status.IsActivated, status.Detail);
        // A new manager built on the same path must see the activation, which acts as the restart
        // check.
        Assert.True(new GetLicenseStatusUseCase(NewManager()).Execute().IsActivated);
    }

    [Fact]
    public void ForeignTamperedOrOtherKeyTokens_AreRefused_AndStateStaysNotActivated()
    {
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Signed by the right key but bound to the hash of a different machine label.
        var otherMachine = _service.IssueToken("PRO-LICENSE", new[] { _service.ComputeMachineHash("OTHER-PC|someone") }, _vendorKey, "purchase").Compact;
        // A valid token with no machine hashes; only the part from its first '.' onward is reused
        // below.
        var good = _service.IssueToken("SMP-00001", Array.Empty<string>(), _vendorKey, "batch").Compact;
        // A payload with the same field names but a different licence key.
        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { licenseKey = "SMP-99999", machineHashes = Array.Empty<string>(), reason = "batch", issuedAt = DateTimeOffset.UtcNow }));
        // Encodes the new payload as unpadded base64url and appends the good token's '.' and
        // signature, so the signature no longer matches the payload.
        var tampered = Convert.ToBase64String(body).TrimEnd('=').Replace('+', '-').Replace('/', '_') + good[good.IndexOf('.')..];
        // A token of the right shape, signed by a key the manager does not hold.
        var otherSigner = _service.IssueToken("SMP-00001", Array.Empty<string>(), otherKey, "batch").Compact;

        var activate = new ActivateLicenseUseCase(NewManager());
        foreach (var compact in new[] { otherMachine, tampered, otherSigner })
        {
            Assert.False(activate.Execute(compact).IsActivated);
        }
        // None of the refused tokens may be written to disk.
        Assert.False(File.Exists(TokenPath));
        Assert.False(new GetLicenseStatusUseCase(NewManager()).Execute().IsActivated);
    }
}
