/*
 * Immutable record pairing one pillar with its void-period label and theme.
 */
namespace SanmeigakuPro.Core.Domain
{
    public sealed record ShukumeiChusatsuEntry(string Pillar, string Label, string Theme);
}
