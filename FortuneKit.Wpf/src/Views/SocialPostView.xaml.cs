/*
 * Code-behind; its constructor does nothing but call InitializeComponent for the XAML.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class SocialPostView : UserControl
{
    public SocialPostView()
    {
        InitializeComponent();
    }
}
