/*
 * Loads its markup-defined calendar layout; no logic lives in code.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class PerpetualCalendarView : UserControl
{
    public PerpetualCalendarView()
    {
        InitializeComponent();
    }
}
