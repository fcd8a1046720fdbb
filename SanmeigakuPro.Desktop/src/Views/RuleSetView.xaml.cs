/*
 * Loads the rule set screen's markup layout; no code-behind logic.
 */
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class RuleSetView : UserControl
{
    public RuleSetView()
    {
        this.InitializeComponent();
    }
}
