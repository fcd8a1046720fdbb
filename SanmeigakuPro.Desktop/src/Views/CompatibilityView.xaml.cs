/*
 * Loads the compatibility screen's layout and lets callers select a report tab by position.
 */
using System.Windows.Controls;

using Microsoft.Extensions.DependencyInjection;


namespace SanmeigakuPro.Desktop.Views;

public partial class CompatibilityView : UserControl
{
  public CompatibilityView()
  {
    this.InitializeComponent();
  }

  public void SelectTab(int index)
  {
    // Out-of-range indexes are clamped, so 7 with three tabs selects the last tab.
    this.CompatTabs.SelectedIndex = Math.Clamp(index, 0, this.CompatTabs.Items.Count - 1);
  }
}
