/*
 * Writes and restores password-protected backups of the customer database and the JSON settings
 * at the top of the data folder (profile, templates, notes, layout, app state, learning progress).
 * The files are zipped, then sealed with AES-GCM under a key derived from the password by
 * PBKDF2-SHA256. File layout: magic (ASCII) | salt 16 | nonce 12 | tag 16 | ciphertext; the magic
 * and the key domain are bound in as associated data. A wrong password or a damaged file fails
 * before anything is touched. A restore first copies the current files into
 * <dataRoot>/rollback/<time>, and on any failure writes them back before rethrowing.
 * The application (non-portable) backup uses a password made from the key domain and this PC's
 * machine and user names, so only this user on this PC can restore it.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Application.Operations;

namespace FortuneKit.Security;

public sealed class EncryptedBackupService : IApplicationBackupService, IPortableApplicationBackupService
{
    private const int SaltSize = 16;
    private const int NonceSize = 12;
    private const int TagSize = 16;
    private const int Iterations = 600_000;
    private const string DatabaseEntry = "database/database.db";
    private const string DataEntryPrefix = "data/";

    private readonly string _databasePath;
    private readonly BackupFormatOptions _format;
    private readonly string _dataRoot;

    public EncryptedBackupService(string databasePath, BackupFormatOptions format, string dataRoot)
    {
        _databasePath = databasePath;
        _format = format;
        _dataRoot = dataRoot;
    }

    private string MachinePassword => $"{_format.KeyDomain}|{Environment.MachineName}|{Environment.UserName}";

    private byte[] AssociatedData => Encoding.UTF8.GetBytes(_format.BackupMagic + "|" + _format.KeyDomain);

    public Task<BackupResultDto> CreateBackupAsync(string outputDirectory) =>
        CreatePortableBackupAsync(outputDirectory, MachinePassword);

    public Task<BackupResultDto> RestoreBackupAsync(string backupPath) =>
        RestorePortableBackupAsync(backupPath, _dataRoot, MachinePassword);

    public Task<BackupResultDto> CreatePortableBackupAsync(string outputDirectory, string password) => Task.Run(() =>
    {
        var files = CollectCurrent(_dataRoot);
        using var archive = new MemoryStream();
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (entry, path) in files)
            {
                using var target = zip.CreateEntry(entry).Open();
                using var source = OpenShared(path);
                source.CopyTo(target);
            }
        }
        Directory.CreateDirectory(outputDirectory);
        var outputPath = Path.Combine(outputDirectory, $"SanmeigakuPro_{DateTime.Now:yyyyMMdd_HHmmss}.{_format.FileExtension}.backup");
        File.WriteAllBytes(outputPath, Encrypt(archive.ToArray(), password));
        return new BackupResultDto($"バックアップを作成しました（顧客DB・設定 {files.Count} ファイル）。", outputPath);
    });

    public Task<BackupResultDto> RestorePortableBackupAsync(string backupPath, string dataRoot, string password) => Task.Run(() =>
    {
        var restored = new Dictionary<string, byte[]>();
        using (var zip = new ZipArchive(new MemoryStream(Decrypt(File.ReadAllBytes(backupPath), password)), ZipArchiveMode.Read))
        {
            foreach (var entry in zip.Entries)
            {
                using var source = entry.Open();
                using var buffer = new MemoryStream();
                source.CopyTo(buffer);
                restored[TargetPath(entry.FullName, dataRoot)] = buffer.ToArray();
            }
        }

        var current = CollectCurrent(dataRoot);
        var rollback = Path.Combine(dataRoot, "rollback", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
        foreach (var (entry, path) in current)
        {
            var copy = Path.Combine(rollback, entry);
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            using var source = OpenShared(path);
            using var target = File.Create(copy);
            source.CopyTo(target);
        }
        try
        {
            Replace(current.Values, restored);
        }
        catch
        {
            Replace(restored.Keys, current.ToDictionary(file => file.Value, file => File.ReadAllBytes(Path.Combine(rollback, file.Key))));
            throw;
        }
        return new BackupResultDto($"バックアップから復元しました（{restored.Count} ファイル）。復元前のデータは {rollback} に退避しました。", rollback);
    });

    /// <summary>Entry name → file: the database, then every *.json at the top of the data folder.</summary>
    private Dictionary<string, string> CollectCurrent(string dataRoot)
    {
        var files = new Dictionary<string, string>();
        if (File.Exists(_databasePath))
        {
            files[DatabaseEntry] = _databasePath;
        }
        if (Directory.Exists(dataRoot))
        {
            foreach (var path in Directory.GetFiles(dataRoot, "*.json"))
            {
                files[DataEntryPrefix + Path.GetFileName(path)] = path;
            }
        }
        return files;
    }

    private string TargetPath(string entry, string dataRoot) => entry == DatabaseEntry
        ? _databasePath
        : entry.StartsWith(DataEntryPrefix, StringComparison.Ordinal)
            ? Path.Combine(dataRoot, Path.GetFileName(entry))
            : throw new InvalidDataException($"バックアップに不明な項目があります: {entry}");

    /// <summary>Deletes the files that the new set lacks, then writes the new set in place.</summary>
    private static void Replace(IEnumerable<string> existing, Dictionary<string, byte[]> files)
    {
        foreach (var path in existing.Where(path => !files.ContainsKey(path)))
        {
            File.Delete(path);
        }
        foreach (var (path, bytes) in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // Overwritten in place with shared access, so an open database handle does not block it.
            using var target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            target.Write(bytes);
        }
    }

    private static FileStream OpenShared(string path) =>
        new(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

    private byte[] Encrypt(byte[] plain, string password)
    {
        var salt = RandomNumberGenerator.GetBytes(SaltSize);
        var nonce = RandomNumberGenerator.GetBytes(NonceSize);
        var tag = new byte[TagSize];
        var cipher = new byte[plain.Length];
        using (var aes = new AesGcm(DeriveKey(password, salt), TagSize))
        {
            aes.Encrypt(nonce, plain, cipher, tag, AssociatedData);
        }
        return [.. Encoding.ASCII.GetBytes(_format.BackupMagic), .. salt, .. nonce, .. tag, .. cipher];
    }

    private byte[] Decrypt(byte[] file, string password)
    {
        var magic = Encoding.ASCII.GetBytes(_format.BackupMagic);
        var header = magic.Length + SaltSize + NonceSize + TagSize;
        if (file.Length < header || !file.AsSpan(0, magic.Length).SequenceEqual(magic))
        {
            throw new InvalidDataException("算命学プロのバックアップファイルではありません。");
        }
        var salt = file.AsSpan(magic.Length, SaltSize).ToArray();
        var nonce = file.AsSpan(magic.Length + SaltSize, NonceSize);
        var tag = file.AsSpan(magic.Length + SaltSize + NonceSize, TagSize);
        var plain = new byte[file.Length - header];
        try
        {
            using var aes = new AesGcm(DeriveKey(password, salt), TagSize);
            aes.Decrypt(nonce, file.AsSpan(header), tag, plain, AssociatedData);
        }
        catch (CryptographicException)
        {
            throw new InvalidDataException("復元パスワードが違うか、バックアップファイルが壊れています。");
        }
        return plain;
    }

    private static byte[] DeriveKey(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
}
