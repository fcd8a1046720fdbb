namespace SanmeigakuPro.Core.Domain;

/// <summary>異相(天合地合・天剋地冲)の立体型。暦/姓名の両タブで共有する。</summary>
public sealed record IsouHit(string Kind, string Members, string Note);
