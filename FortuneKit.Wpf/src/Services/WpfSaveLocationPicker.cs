/*
 * ISaveLocationPicker as the Windows folder dialog; cancelling returns null.
 */
using FortuneKit.Presentation.Services;
using Microsoft.Win32;

namespace FortuneKit.Wpf.Services;

public sealed class WpfSaveLocationPicker : ISaveLocationPicker
{
    public string? PickFolder(string title, string initialFolder)
    {
        var dialog = new OpenFolderDialog { Title = title, InitialDirectory = initialFolder };
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
