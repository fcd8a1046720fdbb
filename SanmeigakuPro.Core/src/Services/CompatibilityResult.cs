using System.Collections.Generic;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>相性判断の二人分の条件間にある関係1件。</summary>
public sealed record CompatibilityRelation(string Category, string Relation, string Members, string Note);

/// <summary>視点ごとの評価。</summary>
public sealed record CompatibilityTheme(string Theme, int Score, string Grade, string Comment);

/// <summary>相性判断の結果全体。</summary>
public sealed record CompatibilityResult(
    string NameA,
    string NameB,
    int TotalScore,
    string Summary,
    IReadOnlyList<CompatibilityRelation> Relations,
    IReadOnlyList<CompatibilityTheme> Themes,
    string ElementComplementNote,
    string TenchusatsuNote,
    IReadOnlyList<string> Findings,
    string CenterStarA,
    string CenterStarB);
