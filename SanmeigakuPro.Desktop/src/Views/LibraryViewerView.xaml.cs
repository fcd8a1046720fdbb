/*
 * Hosts the library viewer screen, and its only code is loading the markup.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class LibraryViewerView : UserControl
{
    public LibraryViewerView()
    {
        InitializeComponent();
    }
}
