/*
 * Builds a dependency-injection container holding the shell and all its collaborators. Each host
 * owns one temp folder, one P-256 key and one local AI fixture, and releases them after the
 * provider in Dispose. One Dialogs instance serves as the confirmation dialog, folder picker and
 * file picker, so a test that sets PickedFolder or PickedFile steers every command using them.
 * Shell is a singleton resolved on first use, and the constructor activates the licence after
 * building the provider, so activation is in place before any test reads Shell.
 */
using System.Security.Cryptography;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using Microsoft.Extensions.DependencyInjection;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Pdf;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Tests.LocalAi;
using SanmeigakuPro.Tests.Presentation;
using SanmeigakuPro.Text;

namespace SanmeigakuPro.Tests.Shell;

/// <summary>
/// The services App.ConfigureServices registers, the same way, with every path in a temp folder, the
/// test's own licence key pair and the local AI without a model. Doubles stand in for the three WPF
/// dialogs and for the SNS card exporter, which renders with WPF.
/// </summary>
internal sealed class ShellHost : IDisposable
{
    /// <summary>
    /// The folder is created when the host is constructed. Every At() path, the database, and the
    /// backup service's data root lie inside it.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("sanmei-shell-").FullName;
    public Dialogs Dialogs { get; } = new();
    /// <summary>
    /// The public half is given to LicenseManager as PEM, and the private half signs Token(). Only
    /// tokens issued by this host therefore pass verification.
    /// </summary>
    private readonly ECDsa _vendorKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly LocalAiFixture _ai = new(withModel: false);
    private readonly ServiceProvider _services;

    /// <param name="activated">A valid token is saved before the shell starts, as after a purchase.</param>
    public ShellHost(bool activated = false)
    {
        var services = new ServiceCollection();
        string At(string name) => Path.Combine(Folder, name);
        // The environment probe is rooted at the temp folder rather than at the machine's folders.
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe(Folder));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(sp.GetRequiredService<ILicenseService>(), _vendorKey.ExportSubjectPublicKeyInfoPem(), At("license-premium.token"), null));
        services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore(At("user-ruleset.json")));
        services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
        services.AddSingleton(PresentationSetup.SolarTerms);
        services.AddSingleton<ISanmeigakuCalculationEngine, SanmeigakuCalculationEngine>();
        services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
        services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
        services.AddSingleton<IReadingReportExporter, SanmeiPdfReportExporter>();
        // The previewer is the same singleton exporter cast to the preview interface. The cast
        // throws InvalidCastException if the exporter does not implement it.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddSingleton<IPerpetualCalendarPdfExporter>(sp => new PerpetualCalendarPdfExporter(sp.GetRequiredService<ISolarTermProvider>()));
        services.AddSingleton<ITakujitsuReportPdfExporter, TakujitsuReportPdfExporter>();
        services.AddSingleton<IKaiunTechoPdfExporter, KaiunTechoPdfExporter>();
        services.AddSingleton<IMonthlyDeepReportPdfExporter, MonthlyDeepReportPdfExporter>();
        services.AddSingleton<IDiffReportPdfExporter, DiffReportPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter>(sp => new FamilyMatrixPdfExporter(sp.GetRequiredService<ISanmeigakuCalculationEngine>()));
        services.AddSingleton<IRuleSetComparisonPdfExporter, RuleSetComparisonPdfExporter>();
        services.AddSingleton<ILifeMapPdfExporter, LifeMapPdfExporter>();
        services.AddSingleton<IThemeDetailPdfExporter, ThemeDetailPdfExporter>();
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(At("cockpit-notes.json")));
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(At("mail-templates.json")));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IFollowUpLetterPdfExporter, FollowUpLetterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<ISnsCardImageExporter, WpfOnlySnsCards>();
        // The same Dialogs instance is also registered as ISaveLocationPicker and IOpenFilePicker
        // below.
        services.AddSingleton<IConfirmationDialog>(Dialogs);
        services.AddTransient<DeleteCustomerUseCase>();
        services.AddSingleton(_ai.Host);
        // The polisher receives an OfflineTextPolisher built with the fixture's trailer. The shell
        // tests expect polished text to end with that trailer.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(sp.GetRequiredService<LlamaServerHost>(), "鑑定文を整えてください。", new OfflineTextPolisher(LocalAiFixture.Trailer)));
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(), LocalAiFixture.Guidance));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(At("practitioner-profile.json"), SanmeiBranding.DefaultProfile));
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(At("report-layout.json")));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(At("app-state.json")));
        services.AddSingleton<ISaveLocationPicker>(Dialogs);
        services.AddSingleton<IOpenFilePicker>(Dialogs);
        // The database path sits under Data in the temp folder, which is the layout the backup
        // service is given next.
        services.AddSingleton(new SqliteDataOptions(At("Data/sanmeigaku-pro.db"), "test-key"));
        // The data root is the whole temp folder, so backups and restores cover the files that
        // At() places there.
        services.AddSingleton(sp => new EncryptedBackupService(sp.GetRequiredService<SqliteDataOptions>().DatabasePath, new BackupFormatOptions("SANMEI_BACKUP_V1", "SanmeigakuProBackup", "sanmeigaku-pro"), Folder));
        // Both backup interfaces resolve to the one singleton, so both share its state and
        // settings.
        services.AddSingleton<IApplicationBackupService>(sp => sp.GetRequiredService<EncryptedBackupService>());
        services.AddSingleton<IPortableApplicationBackupService>(sp => sp.GetRequiredService<EncryptedBackupService>());
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
        foreach (var useCase in new[]
        {
            typeof(RunFirstDiagnosticsUseCase), typeof(CreateManualActivationRequestUseCase), typeof(GetLicenseStatusUseCase),
            typeof(ActivateLicenseUseCase), typeof(GetRuleSetsUseCase), typeof(GetUserRuleSetUseCase), typeof(SaveUserRuleSetUseCase),
            typeof(GetStartupRouteUseCase), typeof(InitializeCustomerStoreUseCase), typeof(SearchCustomersUseCase),
            typeof(CreateCustomerUseCase), typeof(GetCustomerUseCase), typeof(UpdateCustomerUseCase), typeof(CreateReadingSessionUseCase),
            typeof(ListReadingSessionsUseCase), typeof(BatchReadingUseCase), typeof(ExecuteReadingUseCase), typeof(ExportPdfReportUseCase),
            typeof(CreateBackupUseCase), typeof(RestoreBackupUseCase), typeof(PolishReadingTextUseCase), typeof(InitializePracticeStoreUseCase),
            typeof(CreateAppointmentUseCase), typeof(ListAppointmentsUseCase), typeof(UpdateAppointmentUseCase),
            typeof(DeleteAppointmentUseCase), typeof(GetRevenueSummaryUseCase), typeof(GetMonthlyRevenueUseCase),
        })
        {
            // Use cases are transient, so each resolve builds a new instance over the shared
            // singletons.
            services.AddTransient(useCase);
        }
        services.AddSingleton<ShellViewModel>();
        // NoTrialShell is a separate singleton from ShellViewModel. Each is built only when first
        // resolved.
        services.AddSingleton<NoTrialShell>();
        _services = services.BuildServiceProvider();
        // Activation runs through the container's own ILicenseManager singleton, which the shell
        // later resolves and sees.
        if (activated)
        {
            Get<ILicenseManager>().Activate(Token());
        }
    }

    public ShellViewModel Shell => Get<ShellViewModel>();

    /// <summary>
    /// GetRequiredService throws for an unregistered type, so a missing registration fails the test
    /// where it is resolved.
    /// </summary>
    public T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    /// <summary>A licence token signed with this test's key, bound to no machine (as the vendor's batch issues them).</summary>
    public string Token() => new LicenseService().IssueToken("SMP-00001", [], _vendorKey, "batch").Compact;

    /// <summary>Registers customers straight through the use case (the shell's sample-customer fallback would count otherwise).</summary>
    public void AddCustomers(int count, string prefix = "顧客")
    {
        // The calls go straight through the use case, without the shell, and block on
        // GetAwaiter().GetResult() so the method stays synchronous.
        var create = Get<CreateCustomerUseCase>();
        for (var i = 0; i < count; i++)
        {
            // Names are the prefix plus a three-digit index starting at 001. Birth dates step 37
            // days from 1980/01/01, so index 1 gets 1980/02/07, and each customer's chart differs.
            create.ExecuteAsync(new CreateCustomerRequest($"{prefix}{i + 1:D3}", "", new DateOnly(1980, 1, 1).AddDays(i * 37), null, FortuneKit.Domain.Gender.Female, "", "")).GetAwaiter().GetResult();
        }
    }

    public void Dispose()
    {
        // The provider is disposed first, so the singletons it created let go of their files
        // before the folder is deleted. The AI host was registered as an existing instance, which
        // the container does not dispose, so the fixture is disposed separately.
        _services.Dispose();
        _ai.Dispose();
        _vendorKey.Dispose();
        Directory.Delete(Folder, true);
    }
}

/// <summary>Answers for the WPF confirmation, folder and file dialogs.</summary>
internal sealed class Dialogs : IConfirmationDialog, ISaveLocationPicker, IOpenFilePicker
{
    /// <summary>
    /// The default answer of true lets confirmations proceed. Asked counts every Confirm call,
    /// whatever the answer.
    /// </summary>
    public bool Answer { get; set; } = true;
    public int Asked { get; private set; }
    public string? PickedFolder { get; set; }
    public string? PickedFile { get; set; }

    public bool Confirm(string title, string message)
    {
        Asked++;
        return Answer;
    }

    /// <summary>
    /// Title and initial folder are ignored; the result is null until a test sets PickedFolder.
    /// </summary>
    public string? PickFolder(string title, string initialFolder) => PickedFolder;

    /// <summary>
    /// The result is null until a test sets PickedFile. The filter and initial directory are
    /// ignored.
    /// </summary>
    public string? PickFile(string title, string filter, string initialDirectory) => PickedFile;
}

/// <summary>The SNS card exporter draws with WPF in the desktop program, which does not run here.</summary>
internal sealed class WpfOnlySnsCards : ISnsCardImageExporter
{
    /// <summary>
    /// Every call throws, so a test that reaches the SNS card path fails with
    /// PlatformNotSupportedException.
    /// </summary>
    public SnsCardExportResult Export(SnsCardExportRequest request) => throw new PlatformNotSupportedException();

    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request) => throw new PlatformNotSupportedException();
}

/// <summary>The shell as an edition without a trial runs it: unactivated means locked.</summary>
internal sealed class NoTrialShell(
    RunFirstDiagnosticsUseCase runFirstDiagnostics, GetLicenseStatusUseCase getLicenseStatus,
    ActivateLicenseUseCase activateLicense, CreateManualActivationRequestUseCase createActivationRequest,
    GetStartupRouteUseCase getStartupRoute, AskAiAssistantUseCase askAiAssistant,
    GenerateSocialPostUseCase generateSocialPost, IPractitionerProfileStore profileStore,
    IAppStateStore appState, ISaveLocationPicker saveLocationPicker, GetUserRuleSetUseCase getUserRuleSet,
    SaveUserRuleSetUseCase saveUserRuleSet, GetRuleSetsUseCase getRuleSets,
    InitializeCustomerStoreUseCase initializeCustomerStore, SearchCustomersUseCase searchCustomers,
    CreateCustomerUseCase createCustomer, GetCustomerUseCase getCustomer, UpdateCustomerUseCase updateCustomer,
    CreateReadingSessionUseCase createReadingSession, ExecuteReadingUseCase executeReading,
    ICompatibilityReadingTextGenerator compatibilityTextGenerator, ExportPdfReportUseCase exportPdf,
    IReadingReportPreviewer previewer, DeleteCustomerUseCase deleteCustomer,
    IConfirmationDialog confirmationDialog, PolishReadingTextUseCase polishText,
    InitializePracticeStoreUseCase initializePractice, CreateAppointmentUseCase createAppointment,
    ListAppointmentsUseCase listAppointments, UpdateAppointmentUseCase updateAppointment,
    DeleteAppointmentUseCase deleteAppointment, GetRevenueSummaryUseCase getRevenue,
    GetMonthlyRevenueUseCase getMonthlyRevenue, ListReadingSessionsUseCase listReadingSessions,
    BatchReadingUseCase batchReading, ISanmeigakuCalculationEngine engine,
    IPerpetualCalendarPdfExporter calendarPdfExporter, ITakujitsuReportPdfExporter takujitsuPdfExporter,
    IKaiunTechoPdfExporter kaiunTechoPdfExporter, IDiffReportPdfExporter diffReportPdfExporter,
    IFamilyMatrixPdfExporter familyMatrixPdfExporter,
    IRuleSetComparisonPdfExporter ruleSetComparisonPdfExporter, IMailTemplateStore mailTemplateStore,
    IMailReadingPdfExporter mailReadingPdfExporter, ILecturerKitPdfExporter lecturerKitPdfExporter,
    ICockpitNoteStore cockpitNoteStore, IFollowUpLetterPdfExporter followUpLetterPdfExporter,
    IPrepSheetPdfExporter prepSheetPdfExporter, IMonthlyDeepReportPdfExporter monthlyDeepReportPdfExporter,
    ITextReportExporter textReportExporter, IIcsExporter icsExporter,
    IPortableApplicationBackupService portableBackup, IOpenFilePicker openFilePicker,
    ISolarTermProvider solarTerms, ISnsCardImageExporter snsCardImageExporter,
    IProfessionalReadingTextGenerator readingTextGenerator, IReportLayoutStore reportLayoutStore,
    ILifeMapPdfExporter lifeMapPdfExporter, IThemeDetailPdfExporter themeDetailPdfExporter)
    : ShellViewModel(
        runFirstDiagnostics, getLicenseStatus, activateLicense, createActivationRequest, getStartupRoute,
        askAiAssistant, generateSocialPost, profileStore, appState, saveLocationPicker, getUserRuleSet,
        saveUserRuleSet, getRuleSets, initializeCustomerStore, searchCustomers, createCustomer, getCustomer,
        updateCustomer, createReadingSession, executeReading, compatibilityTextGenerator, exportPdf, previewer,
        deleteCustomer, confirmationDialog, polishText, initializePractice, createAppointment, listAppointments,
        updateAppointment, deleteAppointment, getRevenue, getMonthlyRevenue, listReadingSessions, batchReading,
        engine, calendarPdfExporter, takujitsuPdfExporter, kaiunTechoPdfExporter, diffReportPdfExporter,
        familyMatrixPdfExporter, ruleSetComparisonPdfExporter, mailTemplateStore, mailReadingPdfExporter,
        lecturerKitPdfExporter, cockpitNoteStore, followUpLetterPdfExporter, prepSheetPdfExporter,
        monthlyDeepReportPdfExporter, textReportExporter, icsExporter, portableBackup, openFilePicker,
        solarTerms, snsCardImageExporter, readingTextGenerator, reportLayoutStore, lifeMapPdfExporter,
        themeDetailPdfExporter)
{
    // This is the only change from ShellViewModel. The primary constructor forwards every
    // dependency in the base constructor's order, so a parameter added to ShellViewModel must be
    // added to both lists.
    protected override bool AllowTrialUsage => false;
}
