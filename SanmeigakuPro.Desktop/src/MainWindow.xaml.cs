/*
 * Shows one screen at a time in PageHost and follows ShellViewModel.SelectedScreen. The
 * constructor shows the initial screen, and the PropertyChanged handler swaps the content on each
 * later change. ResolveView creates views only when first needed and caches them, so a view keeps
 * its state when the user returns to it. Tab and wheel-mode choices made through the Request
 * methods are stored in fields. They apply at once if the matching view is on screen, and
 * ShowScreen reapplies them whenever that view is shown again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using FortuneKit.Wpf.Views;
using SanmeigakuPro.Desktop.Controls;
using SanmeigakuPro.Desktop.Views;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Presentation.ViewModels;
using Wpf.Ui.Controls;

namespace SanmeigakuPro.Desktop;

public partial class MainWindow : FluentWindow
{
    public static bool UsesNativeWpfUi => true;

    public static bool UsesResponsiveWpfLayout => true;

    private readonly ShellViewModel _viewModel;
    /// <summary>
    /// Keyed by the screen after ResolveView's mapping, so several AppScreen values share one view
    /// instance.
    /// </summary>
    private readonly Dictionary<AppScreen, FrameworkElement> _views = new();
    /// <summary>
    /// Remembered selections that ShowScreen reapplies. The ints start at tab 0, and the
    /// presentation tab starts at "present".
    /// </summary>
    private int _practiceTab;
    private int _compatibilityTab;
    private int _learningTab;
    private bool _cosmicWheelSixtyKanshi;
    private string _presentationTab = "present";

    public MainWindow(ShellViewModel viewModel)
    {
        // Must run before ShowScreen because it creates PageHost.
        InitializeComponent();
        _viewModel = viewModel;
        DataContext = viewModel;
        viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        ShowScreen(viewModel.SelectedScreen);
        FortuneKit.Wpf.ShellWindowHelpers.SizeToWorkArea(this);
    }

    private void ViewModelOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Other property changes are ignored; only the selected screen drives what is shown.
        if (e.PropertyName == nameof(ShellViewModel.SelectedScreen))
        {
            ShowScreen(_viewModel.SelectedScreen);
        }
    }

    private void ShowScreen(AppScreen screen)
    {
        var view = ResolveView(screen);
        PageHost.Content = view;
        if (view is ChartView chart)
        {
            // Uses the original screen rather than the mapped one, so, for example, ChartDetails opens
            // tab 1 of the shared ChartView.
            chart.SelectTabFor(screen);
            // 開いた時点の資料（宇宙盤）モードを反映する
            chart.SelectCosmicWheelMode(_cosmicWheelSixtyKanshi);
        }
        if (view is PracticeView practice)
        {
            practice.SelectTab(_practiceTab);
        }
        if (view is CompatibilityView compatibility)
        {
            compatibility.SelectTab(_compatibilityTab);
        }
        if (view is LearningView learning)
        {
            learning.SelectTab(_learningTab);
        }
        if (view is PresentationModeView presentation)
        {
            presentation.SelectTab(_presentationTab);
        }
    }

    /// <summary>算命学チャートの宇宙盤を還暦60干支／十二支表示に切り替える。</summary>
    public void RequestCosmicWheelMode(bool sixtyKanshi)
    {
        // Stored first, so a ChartView created or shown later also gets this mode.
        _cosmicWheelSixtyKanshi = sixtyKanshi;
        if (PageHost.Content is ChartView chart)
        {
            chart.SelectCosmicWheelMode(sixtyKanshi);
        }
    }

    /// <summary>実践画面で指定タブを開く。</summary>
    public void RequestPracticeTab(int index)
    {
        // The index is stored even when another view is showing, and the practice view receives it
        // the next time it is shown.
        _practiceTab = index;
        if (PageHost.Content is PracticeView practice)
        {
            practice.SelectTab(index);
        }
    }

    /// <summary>相性画面で指定タブを開く。</summary>
    public void RequestCompatibilityTab(int index)
    {
        _compatibilityTab = index;
        if (PageHost.Content is CompatibilityView compatibility)
        {
            compatibility.SelectTab(index);
        }
    }

    /// <summary>学習画面で指定タブを開く。</summary>
    public void RequestLearningTab(int index)
    {
        _learningTab = index;
        if (PageHost.Content is LearningView learning)
        {
            learning.SelectTab(index);
        }
    }

    /// <summary>プレゼンテーションモードで指定のタブを開く。</summary>
    public void RequestPresentationTab(string tab)
    {
        _presentationTab = tab;
        if (PageHost.Content is PresentationModeView presentation)
        {
            presentation.SelectTab(tab);
        }
    }

    private FrameworkElement ResolveView(AppScreen screen)
    {
        // 位相法・天中殺〜宇宙盤は ChartView のタブとして表示する。
        var viewScreen = screen switch
        {
            AppScreen.ChartDetails or AppScreen.AdvancedTechniques or AppScreen.LifeReading
                or AppScreen.DestinyAnalysis or AppScreen.CosmicWheel => AppScreen.ChartWorkbench,
            AppScreen.MasterDataManagement => AppScreen.RuleSetSettings,
            _ => screen
        };
        if (_views.TryGetValue(viewScreen, out var view))
        {
            return view;
        }

        // Premium screens build their view only when AppEdition.IsPremium is true; otherwise they
        // fall to DashboardView. That fallback is cached under the premium screen's key, so later
        // visits reuse it without checking the edition again.
        view = viewScreen switch
        {
            AppScreen.FirstRunDiagnostics => new FirstRunView(),
            AppScreen.ManualActivation => new ActivationView(),
            AppScreen.Dashboard => new DashboardView(),
            AppScreen.CustomerManagement => new CustomersView(),
            AppScreen.IntakeExecution => new IntakeView(),
            AppScreen.ChartWorkbench => new ChartView(),
            AppScreen.Learning => new LearningView(),
            AppScreen.FortuneCycles => new FortuneView(),
            AppScreen.RuleSetComparison => new ComparisonView(),
            AppScreen.Compatibility => new CompatibilityView(),
            AppScreen.ReadingTextEditor => new EditorView(),
            AppScreen.PdfReport => new PdfView(),
            AppScreen.RuleSetSettings => new RuleSetView(),
            AppScreen.Practice => new PracticeView(),
            // 顧問は既定有効（Premium ゲートは使わない）。
            AppScreen.AiAssistant => new AiAssistantView(),
            AppScreen.SocialPost => new SocialPostView(),
            AppScreen.Settings => new SettingsView(),
            AppScreen.ReportStudio when AppEdition.IsPremium => new ReportStudioView(),
            AppScreen.PerpetualCalendar when AppEdition.IsPremium => new PerpetualCalendarView(),
            AppScreen.LiveCockpit when AppEdition.IsPremium => new LiveCockpitView(),
            AppScreen.LibraryViewer when AppEdition.IsPremium => new LibraryViewerView(),
            AppScreen.MailReadingPack when AppEdition.IsPremium => new MailReadingPackView(),
            AppScreen.LecturerKit when AppEdition.IsPremium => new LecturerKitView(),
            AppScreen.FollowUpCenter when AppEdition.IsPremium => new FollowUpCenterView(),
            AppScreen.SnsStudio when AppEdition.IsPremium => new SnsStudioView(),
            AppScreen.PresentationMode when AppEdition.IsPremium => new PresentationModeView(),
            AppScreen.ThemeLifeMap when AppEdition.IsPremium => new ThemeLifeMapView(),
            AppScreen.ThemeWealth when AppEdition.IsPremium => new ThemeWealthView(),
            AppScreen.ThemeHealth when AppEdition.IsPremium => new ThemeHealthView(),
            AppScreen.ThemeRelationship when AppEdition.IsPremium => new ThemeRelationshipView(),
            AppScreen.ThemeCareer when AppEdition.IsPremium => new ThemeCareerView(),
            AppScreen.ThemeMoving when AppEdition.IsPremium => new ThemeMovingView(),
            _ => new DashboardView()
        };

        // Caching here means each view's constructor runs at most once per window.
        _views[viewScreen] = view;
        return view;
    }

    /// <summary>Fluent 見出しを含む実物のウィンドウを固定サイズで PNG 出力する。</summary>
    public void RenderToPng(string outputPath, double width = 1600, double height = 920)
    {
        // The window is rendered at the given size, 1600 by 920 unless the caller passes other
        // values.
        FortuneKit.Wpf.ShellWindowHelpers.RenderToPng(this, outputPath, width, height);
    }
}
