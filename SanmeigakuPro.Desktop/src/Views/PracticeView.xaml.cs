/*
 * Selects practice tabs by index from outside.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class PracticeView : UserControl
{
    public PracticeView()
    {
        this.InitializeComponent();
    }

    public void SelectTab(int index)
    {
        // With three tabs, 7 clamps to 2 and -1 to 0.
        this.PracticeTabs.SelectedIndex = Math.Clamp(index, 0, PracticeTabs.Items.Count - 1);
    }
}
