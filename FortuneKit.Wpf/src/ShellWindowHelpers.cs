/*
 * Window helpers for the shell: SizeToWorkArea fits the main window to the desktop area not
 * covered by the task bar; RenderToPng draws a window, as it is laid out at a given size, into a
 * PNG file (used by the screenshot mode, possibly before the window was ever shown).
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace FortuneKit.Wpf;

public static class ShellWindowHelpers
{
    public static void SizeToWorkArea(Window window)
    {
        var area = SystemParameters.WorkArea;
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Left = area.Left;
        window.Top = area.Top;
        window.Width = area.Width;
        window.Height = area.Height;
    }

    public static void RenderToPng(Window window, string path, double width, double height)
    {
        // Shown off-screen and not activated, so the layout is real but nothing flashes up.
        window.WindowStartupLocation = WindowStartupLocation.Manual;
        window.Width = width;
        window.Height = height;
        if (!window.IsVisible)
        {
            window.Left = -width - 10000;
            window.Top = -height - 10000;
            window.ShowActivated = false;
            window.ShowInTaskbar = false;
            window.Show();
        }
        window.UpdateLayout();
        // Lets pending bindings, data templates and deferred drawing finish before the capture.
        window.Dispatcher.Invoke(() => { }, DispatcherPriority.ContextIdle);

        var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width), (int)Math.Ceiling(height), 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(window);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        var fullPath = Path.GetFullPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        using var stream = File.Create(fullPath);
        encoder.Save(stream);
    }
}
