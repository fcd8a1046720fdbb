/*
 * Hosts its markup-defined layout; the code only loads the component.
 */
using System.Windows;
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class PdfView : System.Windows.Controls.UserControl
{
    public PdfView()
    {
        InitializeComponent();
    }
}
