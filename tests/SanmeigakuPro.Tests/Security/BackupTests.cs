/*
 * Exercises the encrypted backup service on a throwaway data folder. Each test seeds a version-one
 * database and profile, takes a portable backup under a password, changes the data, and then
 * restores. With the right password the backed-up files return, files made after the backup are
 * removed, and the replaced data is kept under the folder the restore result names. With a wrong
 * password the restore throws InvalidDataException and leaves the live data and the data root as
 * they were.
 */
using System.Text;
using FortuneKit.Security;

namespace SanmeigakuPro.Tests.Security;

public sealed class BackupTests : IDisposable
{
    private const string Password = "correct horse 8+";
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own folder, and
    /// Dispose deletes it recursively.
    /// </summary>
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("sanmei-backup-");
    /// <summary>
    /// The magic is exactly 16 ASCII characters, which is why the first test decodes only the first
    /// 16 bytes of the backup.
    /// </summary>
    private readonly BackupFormatOptions _format = new(BackupMagic: "SANMEI_BACKUP_V1", KeyDomain: "SanmeigakuProBackup", FileExtension: "sanmeigaku-pro");

    public void Dispose() => _dir.Delete(true);

    private string DataRoot => Path.Combine(_dir.FullName, "SanmeigakuPro");
    private string DbPath => Path.Combine(DataRoot, "Data", "sanmeigaku-pro.db");
    private string ProfilePath => Path.Combine(DataRoot, "practitioner-profile.json");

    private EncryptedBackupService NewService()
    {
        // The version-one files are written before the service exists. DataRoot is passed as the
        // data root, so the profile beside the Data folder is inside the backup.
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        File.WriteAllText(DbPath, "customers v1");
        File.WriteAllText(ProfilePath, "{\"name\":\"v1\"}");
        return new EncryptedBackupService(DbPath, _format, DataRoot);
    }

    [Fact]
    public async Task PortableBackup_IsCreatedAndRestoredWithItsPassword()
    {
        var service = NewService();
        var created = await service.CreatePortableBackupAsync(Path.Combine(_dir.FullName, "Backups"), Password);
        File.WriteAllText(DbPath, "customers v2");
        File.WriteAllText(ProfilePath, "{\"name\":\"v2\"}");
        File.WriteAllText(Path.Combine(DataRoot, "mail-templates.json"), "{}");

        var restored = await service.RestorePortableBackupAsync(created.OutputPath, DataRoot, Password);

        Assert.EndsWith(".sanmeigaku-pro.backup", created.OutputPath);
        Assert.StartsWith("SANMEI_BACKUP_V1", Encoding.ASCII.GetString(File.ReadAllBytes(created.OutputPath), 0, 16));
        Assert.Equal("customers v1", File.ReadAllText(DbPath));
        Assert.Equal("{\"name\":\"v1\"}", File.ReadAllText(ProfilePath));
        // This file was created only after the backup was taken, so the restore must delete it.
        Assert.False(File.Exists(Path.Combine(DataRoot, "mail-templates.json")));
        // The restore result's OutputPath holds the data that the restore replaced, so the
        // version-two database is found there.
        Assert.Equal("customers v2", File.ReadAllText(Path.Combine(restored.OutputPath, "database", "database.db")));
    }

    [Fact]
    public async Task WrongPassword_IsRefused_AndLeavesDataUntouched()
    {
        var service = NewService();
        var created = await service.CreatePortableBackupAsync(Path.Combine(_dir.FullName, "Backups"), Password);
        File.WriteAllText(DbPath, "customers v2");

        await Assert.ThrowsAsync<InvalidDataException>(() => service.RestorePortableBackupAsync(created.OutputPath, DataRoot, "wrong password"));

        Assert.Equal("customers v2", File.ReadAllText(DbPath));
        // A refused restore must not even start a rollback copy.
        Assert.False(Directory.Exists(Path.Combine(DataRoot, "rollback")));
    }
}
