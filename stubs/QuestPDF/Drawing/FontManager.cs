// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: font registration. Every face registered here is served to PDFsharp through the one
// IFontResolver below (subset-embedded, Unicode) and to Svg.Skia through FontTypefaceProvider.
using PdfSharp.Fonts;
using SkiaSharp;
using Svg.Skia.TypefaceProviders;

namespace QuestPDF.Drawing;

public static class FontManager
{
    /// <summary>
    /// Registers one TrueType face under <paramref name="fontName"/>. Its weight (OS/2
    /// usWeightClass) and italic flag are read from the file, so several files can share a name.
    /// </summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        FontRegistry.Add(fontName, buffer.ToArray());
    }
}

internal sealed record FontFace(string Key, string Family, int Weight, bool Italic, byte[] Data);

internal static class FontRegistry
{
    private static readonly object Gate = new();
    private static readonly List<FontFace> Faces = new();
    private static readonly Dictionary<string, SKTypeface> Typefaces = new();

    static FontRegistry()
    {
        GlobalFontSettings.FontResolver = new Resolver();
    }

    /// <summary>Touching the class installs the resolver before PDFsharp asks for a font.</summary>
    public static void EnsureResolver()
    {
    }

    public static void Add(string family, byte[] data)
    {
        var (weight, italic) = ReadStyle(data);
        var face = new FontFace($"{family}@{weight}{(italic ? "i" : "")}", family, weight, italic, data);
        lock (Gate)
        {
            Faces.RemoveAll(f => f.Key == face.Key);
            Faces.Add(face);
        }
    }

    /// <summary>
    /// The face of <paramref name="family"/> nearest to <paramref name="weight"/>; an unknown or
    /// unset family falls back to the first registered one. With no font at all it throws, because
    /// a Latin fallback would leave every Japanese glyph blank.
    /// </summary>
    public static FontFace Find(string? family, int weight)
    {
        lock (Gate)
        {
            if (Faces.Count == 0)
                throw new InvalidOperationException("PDF用フォントが登録されていません（resources/fonts を確認してください）。");
            var candidates = Faces.Where(f => f.Family == family && !f.Italic).ToList();
            if (candidates.Count == 0)
                candidates = Faces.Where(f => f.Family == Faces[0].Family && !f.Italic).ToList();
            if (candidates.Count == 0)
                candidates = Faces.Where(f => f.Family == Faces[0].Family).ToList();
            return candidates.OrderBy(f => Math.Abs(f.Weight - weight)).ThenByDescending(f => f.Weight).First();
        }
    }

    public static FontFace? ByKey(string key)
    {
        lock (Gate)
            return Faces.FirstOrDefault(f => f.Key == key);
    }

    public static SKTypeface Typeface(FontFace face)
    {
        lock (Gate)
        {
            if (!Typefaces.TryGetValue(face.Key, out var typeface))
            {
                typeface = SKTypeface.FromData(SKData.CreateCopy(face.Data));
                Typefaces[face.Key] = typeface;
            }
            return typeface;
        }
    }

    /// <summary>Reads usWeightClass and the italic bit of fsSelection from the OS/2 table.</summary>
    private static (int Weight, bool Italic) ReadStyle(byte[] data)
    {
        int U16(int at) => (data[at] << 8) | data[at + 1];
        var tables = U16(4);
        for (var i = 0; i < tables; i++)
        {
            var entry = 12 + i * 16;
            if (data[entry] == 'O' && data[entry + 1] == 'S' && data[entry + 2] == '/' && data[entry + 3] == '2')
            {
                var offset = (data[entry + 8] << 24) | (data[entry + 9] << 16) | (data[entry + 10] << 8) | data[entry + 11];
                return (U16(offset + 4), (U16(offset + 62) & 1) != 0);
            }
        }
        return (400, false);
    }

    /// <summary>
    /// XFont family names are "family#weight" (see TextStyles.Font). The resolver picks the nearest
    /// registered face and lets PDFsharp simulate what the file lacks (bold, italic).
    /// </summary>
    private sealed class Resolver : IFontResolver
    {
        public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            var hash = familyName.LastIndexOf('#');
            var family = hash < 0 ? familyName : familyName[..hash];
            var weight = hash < 0 ? (isBold ? 700 : 400) : int.Parse(familyName[(hash + 1)..]);
            var face = Find(family, weight);
            return new FontResolverInfo(face.Key, weight >= 600 && face.Weight < 600, isItalic && !face.Italic);
        }

        public byte[]? GetFont(string faceName) => ByKey(faceName)?.Data;
    }
}

/// <summary>
/// Gives Svg.Skia the registered faces whatever family the SVG names ('serif' in the charts, whose
/// text is Japanese), by weight.
/// </summary>
internal sealed class FontTypefaceProvider(string? family) : ITypefaceProvider
{
    public SKTypeface? FromFamilyName(string fontFamily, SKFontStyleWeight fontWeight, SKFontStyleWidth fontWidth, SKFontStyleSlant fontStyle)
        => FontRegistry.Typeface(FontRegistry.Find(family, (int)fontWeight));
}
