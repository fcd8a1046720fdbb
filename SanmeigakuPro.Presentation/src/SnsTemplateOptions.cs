/*
 * Three immutable records each pair an SNS card enum value with a display label, so option lists
 * can show text and return the kind.
 */
using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record SnsTemplateOption(SnsCardTemplateKind Kind, string Label);

public sealed record SnsSizeOption(SnsCardSizeKind Kind, string Label);

public sealed record SnsColorThemeOption(SnsCardColorThemeKind Kind, string Label);
