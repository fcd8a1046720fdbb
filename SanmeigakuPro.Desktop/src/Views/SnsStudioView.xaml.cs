/*
 * Renders a scaled preview of the social-media card for the shell's current chart. Changing the
 * DataContext rewires change handlers; the preview is rebuilt on load, on any studio property
 * change and when LastChart changes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.ViewModels;

namespace SanmeigakuPro.Desktop.Views;

public partial class SnsStudioView : UserControl
{
    private const double PreviewMaxWidth = 340d;
    /// <summary>
    /// Holds the view model whose events are subscribed, so they can be unhooked later.
    /// </summary>
    private ShellViewModel? _shell;

    public SnsStudioView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => Rewire();
        Loaded += (_, _) => RebuildPreview();
    }

    private void Rewire()
    {
        // Unhooking the previous shell first stops old view models driving this preview and
        // handlers stacking.
        if (_shell is not null)
        {
            _shell.SnsStudio.PropertyChanged -= OnSnsStudioPropertyChanged;
            _shell.PropertyChanged -= OnShellPropertyChanged;
        }

        _shell = DataContext as ShellViewModel;
        if (_shell is not null)
        {
            _shell.SnsStudio.PropertyChanged += OnSnsStudioPropertyChanged;
            _shell.PropertyChanged += OnShellPropertyChanged;
        }

        RebuildPreview();
    }

    private void OnSnsStudioPropertyChanged(object? sender, PropertyChangedEventArgs e) => RebuildPreview();

    private void OnShellPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(ShellViewModel.LastChart))
        {
            RebuildPreview();
        }
    }

    private void RebuildPreview()
    {
        var shell = _shell;
        // With no shell or no chart, the preview is cleared.
        if (shell?.LastChart is null)
        {
            PreviewHost.Child = null;
            return;
        }

        var studio = shell.SnsStudio;
        var (targetWidth, targetHeight) = studio.SelectedSize == SnsCardSizeKind.Portrait
            ? (1080d, 1920d)
            : (1080d, 1080d);
        // Both sizes are 1080 wide, so scale is 340/1080, about 0.315: a square shows 340 by 340,
        // a story 340 by about 604.
        var scale = PreviewMaxWidth / targetWidth;

        var element = SanmeigakuPro.Desktop.Rendering.SnsCardElementBuilder.Build(
            shell.LastChart,
            studio.SelectedTemplate,
            studio.SelectedDate,
            studio.SelectedColorTheme,
            shell.SnsPreviewProfile,
            targetWidth,
            targetHeight);
        // LayoutTransform, unlike RenderTransform, makes layout see the scaled size.
        element.LayoutTransform = new System.Windows.Media.ScaleTransform(scale, scale);

        PreviewHost.Width = targetWidth * scale;
        PreviewHost.Height = targetHeight * scale;
        PreviewHost.Child = element;
    }
}
