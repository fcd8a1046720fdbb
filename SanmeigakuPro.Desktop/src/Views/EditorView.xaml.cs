/*
 * Loads the reading editor's layout; the code-behind holds no other logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class EditorView : UserControl
{
  public EditorView()
  {
    this.InitializeComponent();
  }
}
