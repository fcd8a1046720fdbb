// Plain stand-in for the WPF-UI library, which isn't served here: Apply puts the accent colour
// into the application's resources as a colour and a frozen brush; the theme and the two
// system-colour switches change nothing in this stand-in.
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

public static class ApplicationAccentColorManager
{
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme, bool systemGlassColor, bool systemAccentColor)
    {
        var resources = Application.Current?.Resources;
        if (resources is null) return;
        var brush = new SolidColorBrush(systemAccent);
        brush.Freeze();
        resources["SystemAccentColor"] = systemAccent;
        resources["AccentBrush"] = brush;
    }
}
