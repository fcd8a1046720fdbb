/*
 * Loads the fortune report screen's layout; unlike the compatibility screen, it exposes no tab
 * selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class FortuneView : UserControl
{
  public FortuneView()
  {
    this.InitializeComponent();
  }
}
