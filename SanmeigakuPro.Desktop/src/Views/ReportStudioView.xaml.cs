/*
 * Loads the report studio's markup-defined layout; code holds no logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class ReportStudioView : UserControl
{
    public ReportStudioView()
    {
        InitializeComponent();
    }
}
