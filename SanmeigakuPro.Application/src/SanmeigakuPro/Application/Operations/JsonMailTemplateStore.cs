/*
 * Keeps the mail reading pack's greeting, closing and disclaimer in one JSON file. The texts may
 * hold the placeholders {customerName} and {category}, which callers fill in. Load gives the
 * built-in set while no file has been saved, or when the file cannot be read; Save replaces the
 * whole file.
 */
using System.Text.Json;

namespace SanmeigakuPro.Application.Operations;

/// <summary>メール鑑定パックのひな形（挨拶・結び・注意書き）。</summary>
public sealed record MailTemplateSet(string Greeting, string Closing, string Disclaimer);

public interface IMailTemplateStore
{
    MailTemplateSet Load();

    void Save(MailTemplateSet templates);
}

public sealed class JsonMailTemplateStore : IMailTemplateStore
{
    private static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private static readonly MailTemplateSet Defaults = new(
        "{customerName} 様\nこのたびは「{category}」のご依頼をいただき、誠にありがとうございます。鑑定結果をお届けいたします。",
        "ご不明な点がございましたら、どうぞお気軽にお問い合わせください。{customerName} 様の毎日が実り多いものとなりますよう願っております。",
        "本鑑定は算命学に基づく傾向の整理であり、将来の結果を保証するものではありません。医療・法律・税務・投資など専門領域の判断は各分野の専門家へご相談ください。");

    private readonly string _path;

    public JsonMailTemplateStore(string path) => _path = path;

    public MailTemplateSet Load()
    {
        try
        {
            return File.Exists(_path)
                ? JsonSerializer.Deserialize<MailTemplateSet>(File.ReadAllText(_path), Options) ?? Defaults
                : Defaults;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return Defaults;
        }
    }

    public void Save(MailTemplateSet templates)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        File.WriteAllText(_path, JsonSerializer.Serialize(templates, Options));
    }
}
