// Plain stand-in for the WPF-UI library, which isn't served here: maps its XAML namespace to
// Wpf.Ui.Controls so MainWindow.xaml's ui:FluentWindow resolves.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.lepo.co/wpfui/2022/xaml", "Wpf.Ui.Controls")]
