/*
 * Loads the dashboard screen's layout; the code-behind holds no other logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class DashboardView : UserControl
{
  public DashboardView()
  {
    this.InitializeComponent();
  }
}
