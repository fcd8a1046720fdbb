namespace FortuneKit.Security;

/// <summary>
/// BackupMagic starts every backup file, KeyDomain separates this product's keys from others',
/// and backup files are named *.{FileExtension}.backup.
/// </summary>
public sealed record BackupFormatOptions(string BackupMagic, string KeyDomain, string FileExtension);
