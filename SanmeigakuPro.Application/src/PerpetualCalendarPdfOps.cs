using System;
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>万年カレンダー PDF の入力。</summary>
public sealed record PerpetualCalendarPdfRequest(
    int Year,
    string OutputDirectory,
    ChartResult? PersonChart,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);

/// <summary>万年カレンダー PDF の出力結果。</summary>
public sealed record PerpetualCalendarPdfResult(
    string OutputPath,
    long BytesWritten,
    int PageCount,
    DateTimeOffset CreatedAt,
    string Message);
