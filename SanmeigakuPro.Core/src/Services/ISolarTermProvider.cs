/*
 * Contract for looking up solar terms by year or around a date, and winter solstices, from a
 * versioned list.
 */
namespace SanmeigakuPro.Core.Services;
public interface ISolarTermProvider
{
    string MasterVersion { get; }
    IReadOnlyList<SetsuTerm> Terms { get; }
    SetsuTerm FindRisshun(int year);
    SetsuTerm FindPreviousOrEqual(DateTime jst);
    SetsuTerm FindNext(DateTime jst);
    DateTime ApproximateWinterSolstice(int year);
    DateTime FindWinterSolstice(int year);
}
