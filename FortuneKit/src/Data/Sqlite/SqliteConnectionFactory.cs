/*
 * Opens connections to the program's one SQLite database file. The native library is SQLite3
 * Multiple Ciphers, so the key goes into the connection string as Password and the whole file is
 * encrypted with it; opening the file with another key fails with "file is not a database" at the
 * first statement. The folder of the database file is created on first use.
 */
using Microsoft.Data.Sqlite;

namespace FortuneKit.Data.Sqlite;

/// <summary>データベースファイルの場所と暗号化キー。</summary>
public sealed record SqliteDataOptions(string DatabasePath, string Key);

public interface ISqliteConnectionFactory
{
    /// <summary>開いた接続を返す。呼び出し側で破棄する。</summary>
    SqliteConnection Open();
}

public sealed class SqliteConnectionFactory : ISqliteConnectionFactory
{
    private readonly SqliteDataOptions _options;

    static SqliteConnectionFactory() => SQLitePCL.Batteries_V2.Init();

    public SqliteConnectionFactory(SqliteDataOptions options) => _options = options;

    public SqliteConnection Open()
    {
        var folder = Path.GetDirectoryName(Path.GetFullPath(_options.DatabasePath));
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = _options.DatabasePath,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Password = _options.Key,
        }.ToString());
        connection.Open();
        return connection;
    }
}
