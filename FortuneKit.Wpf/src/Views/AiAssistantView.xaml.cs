/*
 * Code-behind; the constructor only loads the control's layout from its XAML.
 */
using System.Windows.Controls;

namespace FortuneKit.Wpf.Views;

public partial class AiAssistantView : UserControl
{
    public AiAssistantView()
    {
        InitializeComponent();
    }
}
