/*
 * IOpenFilePicker as the Windows open-file dialog; cancelling returns null.
 */
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

public sealed class WpfOpenFilePicker : IOpenFilePicker
{
    public string? PickFile(string title, string filter, string initialDirectory)
    {
        var dialog = new OpenFileDialog { Title = title, Filter = filter, InitialDirectory = initialDirectory };
        // ShowDialog returns a nullable bool, and only true gives FileName. Both false and null
        // give null. The filter uses the dialog's "label|pattern" pair format.
        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
