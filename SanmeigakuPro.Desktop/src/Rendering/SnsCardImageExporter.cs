/*
 * Writes SNS cards as PNG files: 1080×1080 (square) or 1080×1920 (portrait), named by
 * SnsCardFileNaming, into the request's folder. WPF elements can only be built and rendered on an
 * STA thread, and the callers run on the thread pool (the studio) or block the UI thread (the
 * command line), so every export renders on a thread of its own and waits for it. A week is seven
 * cards, one for each day from the request's date.
 */
using System.IO;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SanmeigakuPro.Application.Operations;

namespace SanmeigakuPro.Desktop.Rendering;

public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    public SnsCardExportResult Export(SnsCardExportRequest request) => RunOnStaThread(() => Render(request));

    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request) =>
        RunOnStaThread(() => Enumerable.Range(0, 7).Select(i => Render(request with { Date = request.Date.AddDays(i) })).ToList());

    private static SnsCardExportResult Render(SnsCardExportRequest request)
    {
        var (width, height) = request.Size == SnsCardSizeKind.Portrait ? (1080, 1920) : (1080, 1080);
        var element = SnsCardElementBuilder.Build(request.ReferenceChart, request.Template, request.Date, request.ColorTheme, request.Profile, width, height);
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(element);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));

        Directory.CreateDirectory(request.OutputDirectory);
        var path = Path.Combine(request.OutputDirectory, SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme));
        using (var stream = File.Create(path))
        {
            encoder.Save(stream);
        }
        return new SnsCardExportResult(path, width, height, new FileInfo(path).Length);
    }

    private static T RunOnStaThread<T>(Func<T> work)
    {
        T result = default!;
        ExceptionDispatchInfo? error = null;
        var thread = new Thread(() =>
        {
            try
            {
                result = work();
            }
            catch (Exception ex)
            {
                error = ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        thread.Join();
        error?.Throw();
        return result;
    }
}
