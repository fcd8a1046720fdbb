/*
 * Lets the user choose the folder a PDF is saved into. The WPF program shows a folder dialog.
 */
namespace FortuneKit.Presentation.Services;

public interface ISaveLocationPicker
{
    /// <summary>選んだフォルダ。キャンセル時は null。</summary>
    string? PickFolder(string title, string initialFolder);
}
