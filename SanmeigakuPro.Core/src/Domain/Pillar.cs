/*
 * Immutable pillar record whose equality compares index, stem and branch, while Kanji is computed.
 */
namespace SanmeigakuPro.Core.Domain;

/// <summary>One of the four pillars (日柱/月柱/年柱/時柱) with its index, stem and branch.
/// <see cref="Kanji"/> joins stem and branch.</summary>
public sealed record Pillar(int Index, string Stem, string Branch)
{
    public string Kanji => Stem + Branch;
}
