/*
 * Hosts the lecturer kit screen, and its only code is loading the markup.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class LecturerKitView : UserControl
{
    public LecturerKitView()
    {
        InitializeComponent();
    }
}
