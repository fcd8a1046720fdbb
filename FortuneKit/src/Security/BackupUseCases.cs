/*
 * The application backup steps, bound to this PC and user (see EncryptedBackupService).
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Security;

/// <summary>
/// Passes the output folder straight to the service's machine-bound backup and returns that task
/// unchanged.
/// </summary>
public sealed class CreateBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public CreateBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public Task<BackupResultDto> ExecuteAsync(string outputDirectory) => _backup.CreateBackupAsync(outputDirectory);
}

/// <summary>
/// Passes the backup path to the service's restore. Any failure comes back through the returned
/// task.
/// </summary>
public sealed class RestoreBackupUseCase
{
    private readonly IApplicationBackupService _backup;

    public RestoreBackupUseCase(IApplicationBackupService backup) => _backup = backup;

    public Task<BackupResultDto> ExecuteAsync(string backupPath) => _backup.RestoreBackupAsync(backupPath);
}
