/*
 * Pushes the backup recovery password typed in settings into the shell view model.
 */
using System.Windows;
using System.Windows.Controls;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        this.InitializeComponent();
    }

    private void RecoveryPasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
    {
        if (DataContext is ShellViewModel shell && sender is PasswordBox passwordBox)
        {
            // PasswordBox.Password cannot be bound, so every change is copied here.
            shell.BackupRecoveryPassword = passwordBox.Password;
        }
    }
}
