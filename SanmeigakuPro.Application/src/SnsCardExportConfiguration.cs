using System;
using FortuneKit.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Operations;

/// <summary>SNS用カード画像の書き出し要求。</summary>
public sealed record SnsCardExportRequest(
    SnsCardTemplateKind Template,
    ChartResult ReferenceChart,
    DateOnly Date,
    SnsCardSizeKind Size,
    SnsCardColorThemeKind ColorTheme,
    PractitionerProfile Profile,
    string OutputDirectory);

/// <summary>SNS用カード画像の書き出し結果。</summary>
public sealed record SnsCardExportResult(
    string OutputPath,
    int Width,
    int Height,
    long FileSizeBytes);
