/*
 * Vendor-side command-line commands for offline licensing. GenerateKeys creates a P-256 ECDSA key
 * pair and writes it as PEM files. The two signing commands read that private key back and pass it
 * to LicenseService.IssueToken. IssueToken binds the result to the one machine hash decoded from a
 * customer's request code. GenerateBatch signs a numbered series of keys bound to no machine and
 * saves them as a TSV file. Every message goes through Log, which writes to both a temp-folder log
 * file and the console.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using FortuneKit.Licensing;

namespace SanmeigakuPro.Desktop;

internal static class LicenseCli
{
    public static void GenerateKeys(string dir)
    {
        Directory.CreateDirectory(Path.GetFullPath(dir));
        // Both PEMs are exported from this one key object, so the public key printed below is the
        // pair of the private key that the signing commands will import.
        using var ecdsa = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var privatePem = ecdsa.ExportPkcs8PrivateKeyPem();
        var publicPem = ecdsa.ExportSubjectPublicKeyInfoPem();
        // The file names are fixed, and File.WriteAllText replaces existing content, so running
        // this again in the same folder overwrites the previous pair.
        var privatePath = Path.Combine(dir, "license-private-key.pem");
        var publicPath = Path.Combine(dir, "license-public-key.pem");
        File.WriteAllText(privatePath, privatePem);
        File.WriteAllText(publicPath, publicPem);
        Log($"秘密鍵を書き出しました（販売者のみ保管・配布禁止）: {privatePath}");
        Log($"公開鍵を書き出しました（アプリへ埋め込む）: {publicPath}");
        Log("");
        Log("=== 公開鍵PEM（LicenseManager.PublicKeyPem へ貼り付け）===");
        Log(publicPem);
    }

    public static void IssueToken(string? privateKeyPath, string? requestCode, string reason, string? outPath)
    {
        // Bad arguments only log a message and return, with no exception.
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        if (string.IsNullOrWhiteSpace(requestCode))
        {
            Log("エラー: --request に顧客の申請コードを指定してください。");
            return;
        }

        // No curve is given here because ImportFromPem takes the curve from the PEM itself.
        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));

        // Trim drops whitespace pasted around the code. Missing fields come back from
        // DecodeRequest as empty strings and are passed on as they are.
        var (licenseKey, machineHash) = DecodeRequest(requestCode.Trim());
        var service = new LicenseService();
        // The single-element hash array ties this token to the requesting machine.
        var token = service.IssueToken(licenseKey, new[] { machineHash }, ecdsa, reason);

        // The token goes to a file only when an output path is given; it is always printed.
        if (!string.IsNullOrWhiteSpace(outPath))
        {
            File.WriteAllText(outPath, token.Compact);
            Log($"認証キーを書き出しました: {outPath}");
        }
        Log("=== 認証キー（顧客へ返送）===");
        Log(token.Compact);
        Log("");
        Log($"対象マシンハッシュ: {machineHash} / ライセンスキー: {licenseKey} / 事由: {reason}");
    }

    public static void GenerateBatch(string? privateKeyPath, int count, string? outPath, string? prefix)
    {
        if (string.IsNullOrWhiteSpace(privateKeyPath) || !File.Exists(privateKeyPath))
        {
            Log("エラー: --key に秘密鍵PEMのパスを指定してください。");
            return;
        }
        // The accepted range is 1 to 100000. The serial format pads to five digits, so 100000 is
        // the only serial with six.
        if (count <= 0 || count > 100000)
        {
            Log("エラー: --count は1〜100000で指定してください。");
            return;
        }

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportFromPem(File.ReadAllText(privateKeyPath));
        var service = new LicenseService();

        var lines = new System.Collections.Generic.List<string> { "serial\tlicense_key" };
        for (var i = 1; i <= count; i++)
        {
            // For example, prefix "ABC" and i = 7 give "ABC-00007". A null prefix interpolates as
            // empty and gives "-00007".
            var licenseKey = $"{prefix}-{i:D5}";
            // 機種未固定（PC非依存）: 同じキーを多数のPCに入力しても認証できる。
            var token = service.IssueToken(licenseKey, Array.Empty<string>(), ecdsa, "batch");
            lines.Add($"{licenseKey}\t{token.Compact}");
        }

        // By default the TSV goes to the temp folder, named with the local time as
        // yyyyMMdd_HHmmss.
        var path = string.IsNullOrWhiteSpace(outPath)
            ? Path.Combine(Path.GetTempPath(), $"license-keys-{DateTime.Now:yyyyMMdd_HHmmss}.tsv")
            : outPath!;
        // Rows are joined with the platform newline, and the file ends with one.
        File.WriteAllText(path, string.Join(Environment.NewLine, lines) + Environment.NewLine);
        Log($"汎用ライセンスキーを {count} 個生成しました（PC非固定・完全オフラインで認証可）。");
        Log($"書き出し先（TSV: 1列目=管理用シリアル, 2列目=お客様へ渡すキー）: {path}");
        Log("購入ごとに 2列目のキーを1個ずつコピーしてお渡しください。");
    }

    /// <summary>
    /// The request code is base64url text holding UTF-8 JSON with the license key and machine hash.
    /// Malformed input throws from Convert.FromBase64String or JsonDocument.Parse.
    /// </summary>
    private static (string LicenseKey, string MachineHash) DecodeRequest(string requestCode)
    {
        using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(FromBase64Url(requestCode)));
        var root = doc.RootElement;
        var license = GetProp(root, "licenseKey", "LicenseKey");
        var machine = GetProp(root, "machineHash", "MachineHash");
        return (license, machine);
    }

    /// <summary>
    /// Names are tried in order, so either camelCase or PascalCase is accepted. A missing or
    /// non-string property yields "".
    /// </summary>
    private static string GetProp(JsonElement root, params string[] names)
    {
        foreach (var name in names)
        {
            if (root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
            {
                return value.GetString() ?? "";
            }
        }
        return "";
    }

    private static byte[] FromBase64Url(string value)
    {
        var text = value.Replace('-', '+').Replace('_', '/');
        // Restores the padding that base64url drops. For example, length 10 gives (4 - 2) % 4 = 2
        // '=' signs, and length 12 gives 0.
        var pad = (4 - text.Length % 4) % 4;
        text = text.PadRight(text.Length + pad, '=');
        return Convert.FromBase64String(text);
    }

    private static void Log(string message)
    {
        // The log file is appended to and never cleared, so it collects the output of every run.
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "sanmei-license-cli.log"), message + Environment.NewLine);
        Console.WriteLine(message);
    }
}
