/*
 * Copies the draft text box's contents to the clipboard on the copy button's click.
 */
using System.Windows;
using System.Windows.Controls;

namespace SanmeigakuPro.Desktop.Views;

public partial class MailReadingPackView : UserControl
{
    public MailReadingPackView()
    {
        InitializeComponent();
    }

    private void CopyDraftButton_Click(object sender, RoutedEventArgs e)
    {
        var textToCopy = DraftTextBox.Text;
        // An empty draft leaves the clipboard untouched.
        if (!string.IsNullOrEmpty(textToCopy))
        {
            Clipboard.SetText(textToCopy);
        }
    }
}
