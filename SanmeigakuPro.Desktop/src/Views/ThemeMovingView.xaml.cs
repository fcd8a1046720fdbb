/*
 * Loads the moving theme screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeMovingView : UserControl
{
    public ThemeMovingView()
    {
        InitializeComponent();
    }
}
