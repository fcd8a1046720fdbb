/*
 * Lists the rule options a chart calculation can vary by, each as an enum, and bundles one choice
 * of each into an immutable profile record that is passed to the calculation engine along with the
 * birth data.
 */
namespace SanmeigakuPro.Core.Domain;

public enum YearBoundaryMode { Risshun, CalendarYear, Touji }
public enum MonthBoundaryMode { SetsuDayNew, SetsuNoonStrict }
public enum HiddenStemMode { Nijuhachigen, HonkiOnly, NijuhachigenSeiou }
public enum JintaiLayoutMode { TakaoStandard, AltReference }
public enum LuckDirectionMode { YangMaleForward, YinMaleForward }
public enum LuckStartMode { DaysDiv3Round, DaysDiv3Ceil, DaysDiv3Floor }
public enum ShugojinMode { ChokoReference, None }
public enum IsouScopeMode { NatalOnly, WithLuck }
public enum EnergyDisplayMode { Show, Hide }
public enum VoidLabelMode { Tenchusatsu, Kubo }

/// <summary>
/// Only RuleSetId and DisplayName are required. Every other option defaults to its enum's first
/// member, which is also its zero value. Record equality compares all twelve values, so two
/// profiles with the same choices compare equal.
/// </summary>
public sealed record CalculationProfile(string RuleSetId, string DisplayName, YearBoundaryMode YearBoundary = YearBoundaryMode.Risshun, MonthBoundaryMode MonthBoundary = MonthBoundaryMode.SetsuDayNew, HiddenStemMode HiddenStem = HiddenStemMode.Nijuhachigen, JintaiLayoutMode JintaiLayout = JintaiLayoutMode.TakaoStandard, LuckDirectionMode LuckDirection = LuckDirectionMode.YangMaleForward, LuckStartMode LuckStart = LuckStartMode.DaysDiv3Round, ShugojinMode Shugojin = ShugojinMode.ChokoReference, IsouScopeMode IsouScope = IsouScopeMode.NatalOnly, EnergyDisplayMode EnergyDisplay = EnergyDisplayMode.Show, VoidLabelMode VoidDisplay = VoidLabelMode.Tenchusatsu)
{
    /// <summary>
    /// Only Kubo selects the first label. Every other value, including an undefined value cast from
    /// an integer, yields the Tenchusatsu label.
    /// </summary>
    public string VoidLabel => VoidDisplay == VoidLabelMode.Kubo ? "空亡" : "天中殺";
}
