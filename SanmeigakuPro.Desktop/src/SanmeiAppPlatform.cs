/*
 * Holds where the app keeps its data and how the optional local AI and backups are set up. Fixed
 * file paths sit under a per-user local application data folder. Constants serve license
 * verification and AI text polishing. CreateDataOptions builds the SQLite database path and key,
 * letting environment variables override the folder and key. Without a key it derives one from the
 * user and machine names. The option types built here come from the FortuneKit libraries.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FortuneKit.Data.Sqlite;
using FortuneKit.LocalAi;
using FortuneKit.Security;

namespace SanmeigakuPro.Desktop;

/// <summary>算命学プロの実行基盤（データ保管先・軽量 AI の構成）。</summary>
internal static class SanmeiAppPlatform
{
    /// <summary>
    /// Every path property below is built from this name. The LocalAi options pass their own copy
    /// of the same literal rather than this constant.
    /// </summary>
    public const string AppDataFolderName = "SanmeigakuPro";

    /// <summary>
    /// ライセンス検証用 ECDSA P-256 公開鍵（SPKI PEM／秘密鍵は別途管理。配布物へ含めない）。
    /// </summary>
    public const string LicensePublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\n"
        + "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEIyd3bXVzR17ph/HPRGYPsGthcz6Z\n"
        + "r4Zt8n5rdw0VWAhFOUADOZuvU+WiHP4oLL7V69ln0GQqYDJBuZi6kVlsxg==\n"
        + "-----END PUBLIC KEY-----";

    /// <summary>
    /// 軽量 AI で鑑定文を整えるための固定のシステムプロンプト。
    /// </summary>
    public const string PolisherSystemPrompt =
        "あなたは算命学の鑑定文を整える日本語の編集者です。"
        + "渡された鑑定文を、意味・事実・占いの判断を一切変えずに、"
        + "より自然で読みやすい敬体の日本語へ整えてください。"
        + "貫索星・石門星・天将星・天中殺・元命・人体星図などの占い専門用語は"
        + "意味を解釈し直さず、そのままの表記で残すこと。"
        + "新しい主張・断定・運勢の予言・誇張は決して追加しないこと。"
        + "同じ内容を繰り返さないこと。"
        + "セクション見出し【...】と文章の構成はそのまま保つこと。"
        + "出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。";

    public const string OfflinePolisherTrailer = "本鑑定は算命学上の傾向整理としてお読みください。";

    /// <summary>軽量 AI が使えない場合に返す案内文。</summary>
    public const string ChatUnavailableGuidance =
        "このPCでは軽量AIが利用できないため、AIによる回答はできません。"
        + "操作方法は「お読みください」ガイド、占いの用語は「流派・マスタ」→「用語辞典」をご覧ください。";

    /// <summary>
    /// Computed on every access, so each path below always follows the current user's local
    /// application data folder.
    /// </summary>
    public static string LocalAppDataRoot =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), AppDataFolderName);

    /// <summary>ライセンスキーの保存先。</summary>
    public static string LicenseTokenPath => Path.Combine(LocalAppDataRoot, "license-premium.token");

    /// <summary>アプリ状態の保存先。</summary>
    public static string AppStatePath => Path.Combine(LocalAppDataRoot, "app-state.json");

    /// <summary>鑑定者プロフィールの保存先。</summary>
    public static string PractitionerProfilePath => Path.Combine(LocalAppDataRoot, "practitioner-profile.json");

    /// <summary>PDFレポート・デザインの保存先。</summary>
    public static string ReportLayoutPath => Path.Combine(LocalAppDataRoot, "report-layout.json");

    /// <summary>鑑定室メモの保存先。</summary>
    public static string CockpitNoteStorePath => Path.Combine(LocalAppDataRoot, "cockpit-notes.json");

    /// <summary>メール鑑定パックのひな形の保存先。</summary>
    public static string MailTemplateStorePath => Path.Combine(LocalAppDataRoot, "mail-templates.json");

    public static SqliteDataOptions CreateDataOptions()
    {
        // SANMEI_PRO_DATA_DIR / SANMEI_PRO_DB_KEY で保存先と鍵を切り替え可能。
        // キー未指定時はユーザー名・マシン名から鍵を派生する（開発用フォールバック）。
        var dataDirectory = Environment.GetEnvironmentVariable("SANMEI_PRO_DATA_DIR");
        // A variable holding only whitespace counts as unset; a set value is trimmed.
        var dataRoot = string.IsNullOrWhiteSpace(dataDirectory)
            ? Path.Combine(LocalAppDataRoot, "Data")
            : dataDirectory.Trim();
        // With nothing set, the database lives at <LocalAppDataRoot>\Data\sanmeigaku-pro.db.
        var databasePath = Path.Combine(dataRoot, "sanmeigaku-pro.db");

        var configuredKey = Environment.GetEnvironmentVariable("SANMEI_PRO_DB_KEY");
        var key = string.IsNullOrWhiteSpace(configuredKey) ? DeriveLocalDevelopmentKey() : configuredKey.Trim();
        return new SqliteDataOptions(databasePath, key);
    }

    /// <summary>
    /// The key is stable for one user on one machine. Renaming either one yields a different key
    /// for the same database file.
    /// </summary>
    private static string DeriveLocalDevelopmentKey()
    {
        var user = Environment.UserName;
        var machine = Environment.MachineName;
        var material = $"{user}|{machine}|SanmeigakuPro";
        // SHA-256 gives 32 bytes, which Convert.ToHexString turns into 64 uppercase hex
        // characters.
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(material));
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Created once. The two environment variable names let a user turn the local AI off or point
    /// it to another model file. The default model download is checked against the given SHA-256
    /// and a size of 1,117,320,736 bytes.
    /// </summary>
    public static LocalAiOptions LocalAi { get; } = new(
        AppDataFolderName: "SanmeigakuPro",
        EnvDisable: "SANMEI_PRO_DISABLE_LLM",
        EnvModelPath: "SANMEI_PRO_LLM_MODEL",
        DefaultModelFileName: "qwen2.5-1.5b-instruct-q4_k_m.gguf",
        DefaultModelDownloadUrl: "https://huggingface.co/Qwen/Qwen2.5-1.5B-Instruct-GGUF/resolve/main/qwen2.5-1.5b-instruct-q4_k_m.gguf",
        DefaultModelSha256: "6a1a2eb6d15622bf3c96857206351ba97e1af16c30d7a74ee38970e434e9407e",
        DefaultModelExpectedSize: 1_117_320_736L);

    /// <summary>バックアップファイル形式のパラメータ。</summary>
    public static BackupFormatOptions BackupFormat { get; } = new(
        BackupMagic: "SANMEI_BACKUP_V1",
        KeyDomain: "SanmeigakuProBackup",
        FileExtension: "sanmeigaku-pro");
}
