/*
 * Lets the user choose an existing file to open (the backup to restore). The filter uses the
 * "label|*.ext|label|*.*" form of the Windows file dialogs.
 */
namespace FortuneKit.Presentation.Services;

public interface IOpenFilePicker
{
    /// <summary>選んだファイルのパス。キャンセル時は null。</summary>
    string? PickFile(string title, string filter, string initialDirectory);
}
