/*
 * The shared look of the FortuneKit desktop programs: merges the skin's resource dictionary
 * (font, accent brush, plain control styles) into the application's resources once at start-up.
 * IsActive tells the program that the skin is in place, so it may set the accent colour on top.
 */
using System.Windows;

namespace FortuneKit.Wpf;

public static class FortuneSkin
{
    public static bool IsActive { get; private set; }

    public static void Apply(System.Windows.Application application)
    {
        if (IsActive) return;
        application.Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/FortuneKit.Wpf;component/src/Themes/FortuneSkin.xaml", UriKind.Absolute)
        });
        IsActive = true;
    }
}
