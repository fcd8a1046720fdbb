/*
 * Runs ShellViewModel end to end through a ShellHost that each test creates and disposes: a host
 * built with no argument runs the trial edition, and `activated: true` runs the activated one.
 * Tests act as the UI would, setting bound properties and executing commands, then check status
 * messages, the selected screen and the bound collections. Some results are also checked against
 * services taken from the host with `Get<T>`, such as the customer search use case, the rule set
 * catalog and the license manager. Setting the intake fields alone produces a chart in
 * `LastChart`, so several tests never run a reading command.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Customers;
using FortuneKit.Licensing;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Tests.LocalAi;

namespace SanmeigakuPro.Tests.Shell;

public class ShellJobTests
{
    /// <summary>
    /// Gender defaults to "女", and the birth date is set last; tests read `LastChart` right after
    /// this call and expect it to reflect the date given here.
    /// </summary>
    private static void Intake(ShellViewModel shell, string name, string birth, string gender = "女")
    {
        shell.IntakeDisplayName = name;
        shell.IntakeGenderText = gender;
        shell.IntakeBirthDateText = birth;
    }

    // Picking the row from the list fills the form, as a click does.
    private static void SelectAppointment(ShellViewModel shell, string name)
    {
        // Resetting to null first makes the next assignment a real change of value, even when that
        // row was already selected. `Single` fails the test if no row, or more than one row, has
        // the name.
        shell.SelectedAppointment = null;
        shell.SelectedAppointment = shell.Appointments.Single(a => a.CustomerName == name);
    }

    [Fact]
    public void TrialStart_FourEntries_TakaoOnly_BirthDatesInWindow_FiveCustomers()
    {
        using var host = new ShellHost();
        var shell = host.Shell;

        // A fresh trial host shows only four screens and one rule set, and it has already charted
        // `TrialInputPolicy.DefaultDate` before any input.
        Assert.True(shell.IsTrial);
        Assert.Equal([AppScreen.IntakeExecution, AppScreen.ChartWorkbench, AppScreen.ReadingTextEditor, AppScreen.Settings],
            shell.NavItems.Select(n => n.Screen));
        Assert.Equal(["TAKAO_STANDARD"], shell.RuleSets.Select(r => r.RuleSetId));
        var first = shell.LastChart;
        Assert.Equal(TrialInputPolicy.DefaultDate, first!.Input.BirthDate);
        Assert.EndsWith("顧客管理は製品版の機能です。", shell.PreviewText);

        // A date one day past the trial window is refused: `LastChart` stays the same instance,
        // and the status shows the out-of-range message.
        shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
        Assert.Same(first, shell.LastChart);
        Assert.Equal(TrialInputPolicy.OutOfRangeMessage, shell.StatusMessage);

        // The limit is filled directly through the host, and the search command refreshes the
        // shell's list. The sixth customer created through the command is then refused, and the
        // use case still counts 5, which presumes `TrialCustomerLimit` is 5.
        host.AddCustomers(ShellViewModel.TrialCustomerLimit);
        shell.SearchCustomersCommand.Execute(null);
        Intake(shell, "六人目", "1985/02/01");
        shell.CreateCustomerCommand.Execute(null);
        Assert.Contains("5件まで", shell.StatusMessage);
        Assert.Equal(5, host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 10, 0)).Result.Count);
    }

    [Fact]
    public void FirstRun_ShowsDiagnostics_StartWorkOpensTheTrialStartScreen()
    {
        using var host = new ShellHost();
        var shell = host.Shell;
        Assert.Equal(AppScreen.FirstRunDiagnostics, shell.SelectedScreen);
        Assert.False(shell.IsNavigationEnabled);
        // While the first-run diagnostics screen is shown, navigation stays disabled. One
        // diagnostics line must name the recommended AI mode exactly.
        Assert.Contains(shell.DiagnosticsLines, line => line == "推奨AIモード: " + shell.RecommendedAiMode);

        shell.StartWorkCommand.Execute(null);
        Assert.True(shell.IsNavigationEnabled);
        Assert.Equal(AppScreen.IntakeExecution, shell.SelectedScreen);
        // Starting work also moves the navigation list's selection, so the selected item and the
        // selected screen agree.
        Assert.Equal(AppScreen.IntakeExecution, shell.SelectedNavItem!.Screen);
    }

    [Fact]
    public async Task Trial_AiAssistantAndSocialPostAreLeftToTheProduct()
    {
        using var host = new ShellHost();
        var shell = host.Shell;
        shell.ChatInput = "天中殺って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        await shell.GenerateSocialPostCommand.ExecuteAsync(null);

        // In the trial, the chat reply (the last message) and the social post status both point to
        // the product edition, and no draft text is produced.
        Assert.Contains("製品版", shell.ChatMessages[^1].Text);
        Assert.Contains("製品版", shell.SocialPostStatus);
        Assert.Equal("", shell.SocialPostDraftText);
    }

    [Fact]
    public void Activation_RefusesAForeignKey_AcceptsTheVendorToken_AndOpensTheFullMenu()
    {
        using var host = new ShellHost();
        var shell = host.Shell;

        // The token is signed with a freshly generated P-256 key rather than the vendor's key, so
        // it must be refused. The key is disposed once the compact string has been taken.
        using (var foreignKey = ECDsa.Create(ECCurve.NamedCurves.nistP256))
        {
            shell.ActivationTokenInput = new LicenseService().IssueToken("SMP-00001", [], foreignKey, "batch").Compact;
        }
        shell.ActivateLicenseCommand.Execute(null);
        Assert.True(shell.IsTrial);
        Assert.StartsWith("認証できませんでした", shell.StatusMessage);

        // The host's own token is accepted. Activation widens the menu to 33 items ending with
        // Settings, exposes every catalog rule set, lands on Dashboard and is stored in the
        // license manager.
        shell.ActivationTokenInput = host.Token();
        shell.ActivateLicenseCommand.Execute(null);
        Assert.True(shell.IsActivated);
        Assert.False(shell.IsTrial);
        Assert.Equal(33, shell.NavItems.Count);
        Assert.Equal(AppScreen.Settings, shell.NavItems[^1].Screen);
        Assert.Equal(host.Get<IRuleSetCatalog>().GetAll().Count, shell.RuleSets.Count);
        Assert.Equal(AppScreen.Dashboard, shell.SelectedScreen);
        Assert.True(host.Get<ILicenseManager>().GetStatus().IsActivated);
    }

    [Fact]
    public async Task Reading_FromIntake_FillsChartTextComparisonAndHistory()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        // The customer is created from the intake fields and becomes the selected customer, and
        // the reading runs against it.
        Intake(shell, "山田 花子", "1990/03/05");
        shell.CreateCustomerCommand.Execute(null);
        var customer = shell.SelectedCustomer!;

        await shell.ExecuteReadingCommand.ExecuteAsync(null);

        Assert.Equal("鑑定を実行しました。", shell.StatusMessage);
        Assert.Equal(AppScreen.ChartWorkbench, shell.SelectedScreen);
        Assert.Equal(new DateOnly(1990, 3, 5), shell.LastChart!.Input.BirthDate);
        Assert.NotNull(shell.Presenter);
        Assert.Contains("【", shell.PreviewText);
        Assert.Equal(host.Get<IRuleSetCatalog>().GetAll().Count, shell.RuleSetComparisonRows.Count);
        // Selecting null and then the fresh list instance reloads that customer's history, which
        // must hold exactly the one reading just run.
        shell.SelectedCustomer = null;
        shell.SelectedCustomer = shell.Customers.Single(c => c.CustomerId == customer.CustomerId);
        Assert.Single(shell.ReadingHistory);
    }

    [Fact]
    public void Customers_CreatedEditedSearchedPagedAndDeleted()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        Intake(shell, "佐藤 一郎", "1975/11/02", "男");
        shell.CreateCustomerCommand.Execute(null);
        shell.EditCustomerName = "佐藤 一朗";
        shell.UpdateSelectedCustomerCommand.Execute(null);
        Assert.Equal("佐藤 一朗", shell.SelectedCustomer!.DisplayName);

        // With 100 more customers the total is 101: the first page shows 100 rows and the next
        // page holds the single remaining one.
        host.AddCustomers(100);
        shell.SearchCustomersCommand.Execute(null);
        Assert.Equal(100, shell.Customers.Count);
        shell.NextCustomerPageCommand.Execute(null);
        Assert.Single(shell.Customers);
        // A deletion reloads the page: the customer from page 2 moves up and no next page is left.
        shell.PreviousCustomerPageCommand.Execute(null);
        // One of the generated customers is deleted, not the renamed one, so the later search for
        // "一朗" still finds exactly one customer.
        shell.SelectedCustomer = shell.Customers.First(c => c.DisplayName != "佐藤 一朗");
        host.Dialogs.Answer = true;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Equal(100, shell.Customers.Count);
        Assert.False(shell.HasNextCustomerPage);
        shell.CustomerSearchText = "一朗";
        shell.SearchCustomersCommand.Execute(null);
        shell.SelectedCustomer = Assert.Single(shell.Customers);

        // When the confirmation dialog answers false, nothing is deleted and the customer stays in
        // the list.
        host.Dialogs.Answer = false;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Single(shell.Customers);
        host.Dialogs.Answer = true;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        // The reloaded search finds no one; a process started with arguments then shows the samples.
        Assert.True(shell.CustomersAreSampleFallback);
        // The store itself is queried, so the check does not depend on the sample rows the shell
        // shows.
        Assert.Empty(host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("一朗", 10, 0)).Result);
    }

    [Fact]
    public void Appointments_AddedCompletedCancelledDeleted_WithRevenue()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        shell.NewAppointmentName = "田中 様";
        // The fee text includes a thousands separator and is expected to count as 12000. Only
        // after completion does it appear in this month's revenue, formatted with N0 in the
        // current culture.
        shell.NewAppointmentFee = "12,000";
        shell.AddAppointmentCommand.Execute(null);
        SelectAppointment(shell, "田中 様");
        shell.MarkSelectedAppointmentCompletedCommand.Execute(null);
        Assert.Equal("完了", shell.SelectedAppointment!.Status);
        Assert.Contains($"今月売上 {12000:N0} 円", shell.RevenueSummaryText);

        // The form is cleared so that the second appointment does not reuse the first one's fee.
        // Cancelling it leaves the revenue at 12,000.
        shell.ClearAppointmentFormCommand.Execute(null);
        shell.NewAppointmentName = "鈴木 様";
        shell.AddAppointmentCommand.Execute(null);
        SelectAppointment(shell, "鈴木 様");
        shell.CancelSelectedAppointmentCommand.Execute(null);
        Assert.Equal("取消", shell.SelectedAppointment!.Status);
        Assert.Contains($"今月売上 {12000:N0} 円", shell.RevenueSummaryText);

        // Deleting removes the selected, cancelled appointment and leaves only the completed one.
        shell.DeleteSelectedAppointmentCommand.Execute(null);
        Assert.Equal(["田中 様"], shell.Appointments.Select(a => a.CustomerName));
    }

    [Fact]
    public void Compatibility_OfTwoCustomers_AndOfAGroup()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        host.AddCustomers(3);
        shell.SearchCustomersCommand.Execute(null);
        // The selected customer becomes side A and the chosen second customer becomes side B.
        // Running the command opens the Compatibility screen with names in that order.
        shell.SelectedCustomer = shell.Customers[0];
        shell.SelectedCompatibilityCustomerB = shell.Customers[1];

        shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.Equal(AppScreen.Compatibility, shell.SelectedScreen);
        Assert.Equal(shell.Customers[0].DisplayName, shell.LastCompatibility!.NameA);
        Assert.Equal(shell.Customers[1].DisplayName, shell.LastCompatibility.NameB);

        // All three members are selected, so the group yields 3 × 2 / 2 = 3 pairs, and the status
        // reports 3 people.
        foreach (var member in shell.GroupMembers) member.IsSelected = true;
        shell.ComputeGroupCompatibilityCommand.Execute(null);
        Assert.Equal(3, shell.GroupPairs.Count);
        Assert.Equal("3 名のグループ相性を計算しました。", shell.StatusMessage);
    }

    [Fact]
    public void UserRuleSet_SavedAndUsedForTheChart()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        // January 10 lies after the previous year's winter solstice. For that reason, moving the
        // year boundary to Touji is expected to change the year pillar from the one in the
        // TAKAO_STANDARD chart captured here.
        Intake(shell, "冬至 生まれ", "1990/01/10");
        var takao = shell.LastChart!;

        shell.UserYearBoundary = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.YearBoundary, YearBoundaryMode.Touji);
        shell.SaveUserRuleSetCommand.Execute(null);
        // The user rule set is saved first and then selected. Selecting it recharts with the saved
        // Touji boundary.
        shell.SelectedRuleSetId = JsonUserRuleSetStore.RuleSetId;

        Assert.Equal(YearBoundaryMode.Touji, shell.LastChart!.Profile.YearBoundary);
        Assert.NotEqual(takao.YearPillar.Pillar.Kanji, shell.LastChart.YearPillar.Pillar.Kanji);
    }

    [Fact]
    public void OldCalendarDate_ConvertedIntoTheIntake()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        (shell.OldCalInputYear, shell.OldCalInputMonth, shell.OldCalInputDay) = ("1990", "1", "1");

        shell.ConvertOldToGregorianCommand.Execute(null);

        Assert.Equal("1990/01/27", shell.IntakeBirthDateText);
        Assert.Equal(new DateOnly(1990, 1, 27), shell.LastChart!.Input.BirthDate);
    }

    [Fact]
    public async Task ReadingText_Polished()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        Intake(shell, "山田 花子", "1990/03/05");

        await shell.PolishReadingTextCommand.ExecuteAsync(null);

        // The local AI fixture's trailer ends the polished text, and the status names the offline
        // formatting path.
        Assert.EndsWith(LocalAiFixture.Trailer, shell.ReadingEditorText);
        Assert.Equal("オフライン整形（軽量AIなし）", shell.StatusMessage);
    }

    [Fact]
    public async Task ChatAndSocialPost_ThroughTheBaseClass()
    {
        using var host = new ShellHost(activated: true);
        var shell = host.Shell;
        Intake(shell, "山田 花子", "1990/03/05");

        shell.ChatInput = "天中殺って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        // Welcome messages are filtered out, leaving exactly the question and the fixture's
        // guidance reply.
        Assert.Equal(["天中殺って何？", LocalAiFixture.Guidance], shell.ChatMessages.Where(m => !m.IsWelcome).Select(m => m.Text));

        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        Assert.Contains(shell.LastChart!.Genmei, shell.SocialPostDraftText);
        Assert.Contains("#算命学", shell.SocialPostDraftText);
        // The draft carries the chart's genmei and a hashtag, but not the customer's surname.
        Assert.DoesNotContain("山田", shell.SocialPostDraftText);
    }

    [Fact]
    public void Navigation_PremiumScreenAllowed_LockedStateSendsEveryScreenToActivation()
    {
        using var host = new ShellHost(activated: true);
        host.Shell.NavigateCommand.Execute(AppScreen.LiveCockpit);
        Assert.Equal(AppScreen.LiveCockpit, host.Shell.SelectedScreen);
        Assert.Equal("ライブ鑑定コックピット", host.Shell.CurrentScreenTitle);

        using var unactivated = new ShellHost();
        // Without activation, the host's NoTrialShell starts locked on ManualActivation and stays
        // there even when another screen is requested.
        var locked = unactivated.Get<NoTrialShell>();
        Assert.True(locked.IsLocked);
        Assert.Equal(AppScreen.ManualActivation, locked.SelectedScreen);
        locked.NavigateCommand.Execute(AppScreen.CustomerManagement);
        Assert.Equal(AppScreen.ManualActivation, locked.SelectedScreen);
    }

    [Fact]
    public void PdfDesignChoices_AreThemesThePdfDraws()
    {
        using var host = new ShellHost();
        var ids = host.Shell.PdfDesignThemeOptions.Select(o => o.Id).ToList();

        Assert.Equal(5, ids.Count);
        // Resolving each offered id must return a theme with that same id, so no option resolves
        // to a different theme.
        Assert.Equal(ids, ids.Select(id => SanmeigakuPro.Pdf.SanmeiPremiumDesignThemes.Resolve(id).Id));
    }
}
