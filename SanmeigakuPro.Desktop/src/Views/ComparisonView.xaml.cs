/*
 * Comparison screen view whose constructor only loads its XAML content.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ComparisonView : UserControl
{
    public ComparisonView()
    {
        InitializeComponent();
    }
}
