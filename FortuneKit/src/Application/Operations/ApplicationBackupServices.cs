/*
 * Backup contracts. The portable backup is locked with a password the user chooses, so it can be
 * restored on another PC; the application backup is locked with a key bound to this PC and user.
 * A restore copies the current data to a rollback folder first, reported as OutputPath.
 */
namespace FortuneKit.Application.Operations;

public sealed record BackupResultDto(string Message, string OutputPath);

public interface IApplicationBackupService
{
    Task<BackupResultDto> CreateBackupAsync(string outputDirectory);

    Task<BackupResultDto> RestoreBackupAsync(string backupPath);
}

public interface IPortableApplicationBackupService
{
    Task<BackupResultDto> CreatePortableBackupAsync(string outputDirectory, string password);

    Task<BackupResultDto> RestorePortableBackupAsync(string backupPath, string dataRoot, string password);
}
