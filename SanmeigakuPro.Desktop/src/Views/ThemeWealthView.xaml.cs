/*
 * Loads the wealth theme screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeWealthView : UserControl
{
    public ThemeWealthView()
    {
        InitializeComponent();
    }
}
