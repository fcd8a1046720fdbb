/*
 * Lists the available schools and looks one up by id.
 */
namespace SanmeigakuPro.Rulesets;

public interface IRuleSetCatalog
{
    IReadOnlyList<RuleSetDescriptor> GetAll();
    RuleSetDescriptor GetRequired(string ruleSetId);
}
