/*
 * Registers the bundled font files for PDF output under one family name. Every export calls it
 * first, possibly from several threads at once, so each file is read and registered once per
 * process and later calls return at once. A missing file is an error: falling back to another font
 * would print blank boxes for every Japanese character.
 */
using QuestPDF.Drawing;

namespace FortuneKit.Pdf;

public static class PdfFonts
{
    private static readonly object Gate = new();
    private static readonly HashSet<string> Registered = new(StringComparer.Ordinal);

    public static void EnsureRegistered(string familyName, string fontDirectory, IReadOnlyList<string> fileNames)
    {
        lock (Gate)
        {
            foreach (var fileName in fileNames)
            {
                var path = Path.GetFullPath(Path.Combine(fontDirectory, fileName));
                var key = familyName + "|" + path;
                if (Registered.Contains(key))
                    continue;
                if (!File.Exists(path))
                    throw new FileNotFoundException($"PDF用フォントが見つかりません: {path}", path);
                using (var stream = File.OpenRead(path))
                    FontManager.RegisterFontWithCustomName(familyName, stream);
                Registered.Add(key);
            }
        }
    }
}
