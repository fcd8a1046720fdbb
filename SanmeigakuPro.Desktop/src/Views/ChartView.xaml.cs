/*
 * Chart screen with six tabs. MainWindow uses one instance of it for the workbench screen and for
 * every screen from ChartDetails to CosmicWheel. The cosmic-wheel tab opens only in the premium
 * edition. The wheel mode is set through two radio buttons: setting IsChecked raises Checked, and
 * the handler updates the diagram, the notes and the relation card to match.
 */
using System.Windows;
using System.Windows.Controls;
using SanmeigakuPro.Desktop.Controls;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Desktop.Views;

public partial class ChartView : UserControl
{
    // プレミアム版でのみ開ける宇宙盤タブの位置
    private const int PremiumCosmicWheelTabIndex = 5;

    public ChartView()
    {
        InitializeComponent();
    }

    /// <summary>ナビゲーションで開かれた画面に合わせて、資料のチャートタブを選択する。</summary>
    public void SelectTabFor(AppScreen screen)
    {
        // For example, AdvancedTechniques selects tab 2 and unlisted screens select tab 0. CosmicWheel
        // asks for tab 5, which ResolveIndex turns into 0 outside the premium edition.
        ChartTabs.SelectedIndex = ResolveIndex(screen switch
        {
            AppScreen.ChartDetails => 1,
            AppScreen.AdvancedTechniques => 2,
            AppScreen.LifeReading => 3,
            AppScreen.DestinyAnalysis => 4,
            AppScreen.CosmicWheel => PremiumCosmicWheelTabIndex,
            _ => 0
        });
    }

    // プレミアム版でなければ宇宙盤タブは開かず、基本タブに戻す。
    private static int ResolveIndex(int index)
    {
        return index == PremiumCosmicWheelTabIndex && !AppEdition.IsPremium ? 0 : index;
    }

    private void OnTwelveBranchModeChecked(object sender, RoutedEventArgs e)
    {
        ApplyWheelMode(CosmicWheelMode.TwelveBranch);
    }

    private void OnSixtyKanshiModeChecked(object sender, RoutedEventArgs e)
    {
        ApplyWheelMode(CosmicWheelMode.SixtyKanshi);
    }

    private void ApplyWheelMode(CosmicWheelMode mode)
    {
        // Returns early when the named elements are not yet set.
        if (CosmicWheelDiagramControl == null)
        {
            return;
        }

        CosmicWheelDiagramControl.Mode = mode;
        if (TwelveBranchNote != null)
        {
            TwelveBranchNote.Visibility = mode == CosmicWheelMode.TwelveBranch
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        if (SixtyKanshiNote != null)
        {
            SixtyKanshiNote.Visibility = mode == CosmicWheelMode.SixtyKanshi
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        // 位相関係のカードは十二支表示のときだけ表示する。
        if (IsouRelationCard != null)
        {
            IsouRelationCard.Visibility = mode == CosmicWheelMode.TwelveBranch
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }

    /// <summary>宇宙盤を 十二支／還暦60干支 のどちらで示すかを選択する。</summary>
    public void SelectCosmicWheelMode(bool sixtyKanshi)
    {
        if (SixtyKanshiModeRadio == null || TwelveBranchModeRadio == null)
        {
            return;
        }

        // Selecting one radio button unchecks the other in the same group. Setting an already
        // checked button raises no Checked event, so the shown mode stays as it is.
        if (sixtyKanshi)
        {
            SixtyKanshiModeRadio.IsChecked = true;
        }
        else
        {
            TwelveBranchModeRadio.IsChecked = true;
        }
    }
}
