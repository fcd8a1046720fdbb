// Small replacement for QuestPDF written for this project: only the members SanmeigakuPro calls.
// This file: the types SanmeigakuPro.Pdf names from QuestPDF.Infrastructure.
namespace QuestPDF.Infrastructure;

/// <summary>A slot in the element tree; the extension methods in QuestPDF.Fluent fill it.</summary>
public interface IContainer
{
}

/// <summary>Receives the pages of a document (see <c>PageExtensions.Page</c>).</summary>
public interface IDocumentContainer
{
}

public enum FontWeight
{
    Normal = 400,
    Medium = 500,
    SemiBold = 600,
    Bold = 700,
}

/// <summary>
/// A text style whose unset fields are taken from the style around it (page → container → text
/// block → span). The setters live in QuestPDF.Fluent.TextStyleExtensions.
/// </summary>
public sealed record TextStyle
{
    internal float? Size { get; init; }
    internal string? Color { get; init; }
    internal string? Family { get; init; }
    internal FontWeight? Weight { get; init; }
    internal bool? Italic { get; init; }
    internal float? LineHeight { get; init; }

    /// <summary>The fields set here win over those of <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Family = Family ?? parent.Family,
        Weight = Weight ?? parent.Weight,
        Italic = Italic ?? parent.Italic,
        LineHeight = LineHeight ?? parent.LineHeight,
    };
}

public sealed class PageSize
{
    public PageSize(float width, float height)
    {
        Width = width;
        Height = height;
    }

    public float Width { get; }
    public float Height { get; }
}

public enum ImageFormat
{
    Png,
}

public enum ImageCompressionQuality
{
    High,
}

public sealed class ImageGenerationSettings
{
    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
    public int RasterDpi { get; set; } = 288;
}

/// <summary>A table cell; <c>ColumnSpan</c> widens it.</summary>
public interface ITableCellContainer : IContainer
{
}
