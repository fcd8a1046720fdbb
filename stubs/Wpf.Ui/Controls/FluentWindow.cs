// Plain stand-in for the WPF-UI library, which isn't served here: FluentWindow is an ordinary
// WPF Window with the system title bar.
using System.Windows;

namespace Wpf.Ui.Controls;

public class FluentWindow : Window
{
}
