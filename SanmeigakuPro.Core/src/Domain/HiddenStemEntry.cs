namespace SanmeigakuPro.Core.Domain;

/// <summary>One component of a branch's hidden stems (藏干).</summary>
public sealed record HiddenStemEntry(string Stem, string Kind, int Days);
