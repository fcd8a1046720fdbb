/*
 * Immutable display rows as positional records: equality compares every field by value, and
 * ToString lists each property. Every value except BarWidth arrives as preformatted text.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record ShinkanViewRow(string Relative, string Primary, string Method, string Resolved, string Location, string Reading);

/// <summary>
/// The record checks no range on BarWidth, so callers must supply a usable width.
/// </summary>
public sealed record ElementRoleViewRow(string Element, string Role, string Score, double BarWidth);

public sealed record SpecialPatternViewRow(string Name, string Detail);

public sealed record ShukumeiChusatsuEntryRow(string Pillar, string Label, string Theme);

public sealed record KokusenLineRow(string FromLabel, string ToLabel, string Relation, string Note);
