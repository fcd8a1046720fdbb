namespace SanmeigakuPro.Core.Domain;

/// <summary>納音同士の立体型。暦/姓名の両タブで共有する。</summary>
public sealed record NayinRichinHit(string Kind, string Members, string Note);
