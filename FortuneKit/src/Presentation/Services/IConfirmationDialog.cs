/*
 * Asks the user a yes/no question before something that can't be undone (deleting a customer, an
 * appointment or a note, restoring a backup, registering a possible duplicate). The WPF program
 * answers with a message box; view models only see this interface.
 */
namespace FortuneKit.Presentation.Services;

public interface IConfirmationDialog
{
    /// <summary>はいを選んだとき true。</summary>
    bool Confirm(string title, string message);
}
