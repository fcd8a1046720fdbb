namespace SanmeigakuPro.Core.Services;

/// <summary>2名の組み合わせとその得点・ラベル。</summary>
public sealed record GroupPair(string NameA, string NameB, int Score, string Label);
