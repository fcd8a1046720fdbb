// Plain stand-in for the WPF-UI library, which isn't served here: only the member App calls.
namespace Wpf.Ui.Appearance;

public enum ApplicationTheme
{
    Light
}
