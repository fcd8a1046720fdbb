/*
 * The rule-set screens' three use cases: list the catalog schools, read the user-defined profile
 * (the saved one, or the catalog's USER_DEFINED defaults while nothing is saved) and save it.
 */
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Rulesets;

namespace SanmeigakuPro.Application.RuleSets;

public sealed class GetRuleSetsUseCase
{
    private readonly IRuleSetCatalog _catalog;

    public GetRuleSetsUseCase(IRuleSetCatalog catalog) => _catalog = catalog;

    public IReadOnlyList<RuleSetDescriptor> Execute() => _catalog.GetAll();
}

public sealed class GetUserRuleSetUseCase
{
    private readonly IUserRuleSetStore _store;
    private readonly IRuleSetCatalog _catalog;

    public GetUserRuleSetUseCase(IUserRuleSetStore store, IRuleSetCatalog catalog)
    {
        _store = store;
        _catalog = catalog;
    }

    public CalculationProfile Execute() => _store.Load() ?? _catalog.GetRequired(JsonUserRuleSetStore.RuleSetId).Profile;
}

public sealed class SaveUserRuleSetUseCase
{
    private readonly IUserRuleSetStore _store;

    public SaveUserRuleSetUseCase(IUserRuleSetStore store) => _store = store;

    public void Execute(CalculationProfile profile) => _store.Save(profile);
}
