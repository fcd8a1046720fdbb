/*
 * Pairs a catalog entry's id, label, category and edit flag with its calculation profile.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Rulesets;

public sealed record RuleSetDescriptor(
    string RuleSetId,
    string DisplayName,
    string Category,
    bool Editable,
    string Description,
    CalculationProfile Profile);
