/*
 * Code-behind whose constructor only builds the control from its XAML markup.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class ActivationView : UserControl
{
    public ActivationView()
    {
        InitializeComponent();
    }
}
