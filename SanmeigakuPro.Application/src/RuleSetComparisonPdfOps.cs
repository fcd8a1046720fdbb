using System;
using System.Collections.Generic;
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>個々のルールセットでの命式結果 1 名分。</summary>
public sealed record RuleSetComparisonEntry(
    string RuleSetId,
    string DisplayName,
    string Category,
    string? Description,
    ChartResult Chart);

/// <summary>ルールセット横断比較 PDF の入力。</summary>
public sealed record RuleSetComparisonPdfRequest(
    string CustomerName,
    IReadOnlyList<RuleSetComparisonEntry> Entries,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>比較 PDF の出力結果。</summary>
public sealed record RuleSetComparisonPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
