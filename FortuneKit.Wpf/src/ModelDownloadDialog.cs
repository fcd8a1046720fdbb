/*
 * At start-up of the Pro editions: when the local AI isn't turned off and its model file is
 * missing, offers to download it (about 1.1 GB) and shows the progress in a small window with a
 * cancel button. Skipping, cancelling or a failed download leaves the program running with its
 * offline answers; a failure is reported in a message box.
 */
using System.Windows;
using System.Windows.Controls;
using FortuneKit.LocalAi;

namespace FortuneKit.Wpf;

public static class ModelDownloadDialog
{
    private const string Title = "軽量AIモデルのダウンロード";

    /// <summary>True when the model is in place afterwards.</summary>
    public static bool EnsureModel(LocalAiOptions options, Window? owner)
    {
        if (options.IsDisabled) return false;
        var downloader = new LocalModelDownloader(options);
        if (downloader.IsModelPresent()) return true;

        var sizeGb = options.DefaultModelExpectedSize / 1_000_000_000d;
        var question = $"このPCで動く軽量AI（文章の整形・アシスタント・SNS投稿下書き）のモデル（約{sizeGb:0.0}GB）がありません。\n今ダウンロードしますか？\n\n「いいえ」でもAIなしで利用できます。";
        if (MessageBox.Show(question, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return false;

        var progressBar = new ProgressBar { Minimum = 0, Maximum = 1, Height = 18, Margin = new Thickness(0, 8, 0, 8) };
        var percent = new TextBlock { Text = "0%" };
        var cancel = new Button { Content = "キャンセル", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(12, 4, 12, 4) };
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(new TextBlock { Text = "保存先: " + downloader.TargetPath, TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(progressBar);
        panel.Children.Add(percent);
        panel.Children.Add(cancel);
        var window = new Window
        {
            Title = Title,
            Content = panel,
            Width = 480,
            SizeToContent = SizeToContent.Height,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
            Owner = owner,
        };

        using var cancellation = new CancellationTokenSource();
        var finished = false;
        // Cancelling (button or close box) stops the download; the window closes once it has stopped.
        cancel.Click += (_, _) => cancellation.Cancel();
        window.Closing += (_, e) =>
        {
            if (finished) return;
            cancellation.Cancel();
            e.Cancel = true;
        };
        var progress = new Progress<double>(fraction =>
        {
            progressBar.Value = fraction;
            percent.Text = $"{fraction:P0}";
        });
        var downloaded = false;
        string? error = null;
        window.Loaded += async (_, _) =>
        {
            try
            {
                downloaded = await downloader.DownloadAsync(progress, cancellation.Token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
            finished = true;
            window.Close();
        };

        // Shown before the main window exists: closing this, the only window, must not end the program.
        var application = System.Windows.Application.Current;
        var shutdownMode = application?.ShutdownMode;
        if (application is not null) application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        window.ShowDialog();
        if (application is not null) application.ShutdownMode = shutdownMode!.Value;

        if (!downloaded && !cancellation.IsCancellationRequested)
        {
            MessageBox.Show("モデルをダウンロードできませんでした。AIなしで起動します。" + (error is null ? "" : "\n\n" + error),
                Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        return downloaded;
    }
}
