/*
 * Drives the cockpit countdown on the UI thread. A one-second DispatcherTimer calls Cockpit.Tick
 * while the view is loaded.
 */
using System.Windows.Controls;
using System.Windows.Threading;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Views;

public partial class LiveCockpitView : UserControl
{
    // 1秒刻みのカウントダウン表示を駆動する。
    private readonly DispatcherTimer _timer;

    public LiveCockpitView()
    {
        InitializeComponent();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // DataContext is read on every tick, so a missing shell makes the tick do nothing.
        _timer.Tick += (_, _) => (DataContext as ShellViewModel)?.Cockpit.Tick();
        Loaded += (_, _) => _timer.Start();
        Unloaded += (_, _) =>
        {
            // Unloading also executes Cockpit.StopTimerCommand along with stopping the local
            // timer.
            _timer.Stop();
            (DataContext as ShellViewModel)?.Cockpit.StopTimerCommand.Execute(null);
        };
    }
}
