/*
 * Loads the customer list screen's layout; everything else lives in XAML bindings.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class CustomersView : UserControl
{
  public CustomersView()
  {
    this.InitializeComponent();
  }
}
