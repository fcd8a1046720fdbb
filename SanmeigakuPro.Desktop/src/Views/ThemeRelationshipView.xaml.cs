/*
 * Loads the relationship theme screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeRelationshipView : UserControl
{
    public ThemeRelationshipView()
    {
        InitializeComponent();
    }
}
