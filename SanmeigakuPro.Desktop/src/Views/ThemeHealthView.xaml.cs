/*
 * Loads the health theme screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeHealthView : UserControl
{
    public ThemeHealthView()
    {
        InitializeComponent();
    }
}
