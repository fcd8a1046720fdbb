/*
 * Drives the shell's presentation timer and tab switching from the view: a one-second dispatcher
 * timer calls Presentation.Tick while the view is loaded, and unloading stops both the timer and
 * the view model's own timer command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Views;

public partial class PresentationModeView : UserControl
{
    private readonly DispatcherTimer _timer;

    public PresentationModeView()
    {
        this.InitializeComponent();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.Presentation.Tick();
        this.Loaded += (_, _) => _timer.Start();
        this.Unloaded += (_, _) =>
        {
            _timer.Stop();
            (DataContext as ShellViewModel)?.Presentation.StopTimerCommand.Execute(null);
        };
    }

    /// <summary>
    /// Any tab name other than "script", in any case, shows the present tab; without a
    /// ShellViewModel nothing happens.
    /// </summary>
    public void SelectTab(string tab)
    {
        if (DataContext is not ShellViewModel shell)
        {
            return;
        }

        if (tab.Equals("script", StringComparison.OrdinalIgnoreCase))
        {
            shell.Presentation.ShowScriptTabCommand.Execute(null);
            return;
        }

        shell.Presentation.ShowPresentTabCommand.Execute(null);
    }
}
