/*
 * The purposes a day can be chosen for in the purpose-based day selection. The scan itself is
 * TakujitsuScanner's; the purpose names the report and its wording.
 */
namespace SanmeigakuPro.Core.Services;

/// <summary>目的別択日の目的。</summary>
public static class PurposeTakujitsuFinder
{
    public static IReadOnlyList<string> AllPurposes { get; } =
    [
        "結婚・入籍",
        "引っ越し・転居",
        "開業・開店",
        "契約・調印",
        "就職・転職",
        "旅行・出張",
    ];
}
