/*
 * Holds one year's bar in a theme chart, with its height and reason.
 */
namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record ThemeDetailBarPoint(int Year, int Age, int Level, string Symbol, double BarHeight, string ReasonText);
