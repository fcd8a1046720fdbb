/*
 * Loads the intake form's layout; the code-behind holds no other logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class IntakeView : UserControl
{
  public IntakeView()
  {
    this.InitializeComponent();
  }
}
