/*
 * Loads the life map theme screen's markup layout; nothing else.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ThemeLifeMapView : UserControl
{
    public ThemeLifeMapView()
    {
        InitializeComponent();
    }
}
