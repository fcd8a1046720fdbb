/*
 * Loads the career theme screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeCareerView : UserControl
{
    public ThemeCareerView()
    {
        InitializeComponent();
    }
}
