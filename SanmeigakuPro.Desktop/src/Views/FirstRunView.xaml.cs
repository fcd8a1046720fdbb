/*
 * Loads the first-run setup screen's layout and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class FirstRunView : UserControl
{
  public FirstRunView()
  {
    this.InitializeComponent();
  }
}
