/*
 * Loads the follow-up centre's layout; the code-behind holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class FollowUpCenterView : UserControl
{
  public FollowUpCenterView()
  {
    this.InitializeComponent();
  }
}
