/*
 * Runs the desktop program in one of two modes: a headless command-line tool or the normal WPF
 * window. OnStartup sets culture and skin, builds the dependency-injection container from
 * ConfigureServices, then checks the command-line switches in a fixed order; the first switch
 * found runs its helper, calls Shutdown with an exit code and returns before any window exists.
 * Only when no switch matches is the main window shown. Most helpers resolve the one singleton
 * ShellViewModel, drive it through its intake properties and commands, and write a JSON result
 * file next to their output. The static helpers share no state of their own except the read-only
 * JSON options and the sample family list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Domain;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;
using SanmeigakuPro.Application.Batch;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Application.RuleSets;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Pdf;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Rulesets;
using SanmeigakuPro.Text;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Desktop {

    public partial class App : System.Windows.Application {

        /// <summary>
        /// Upper bound for --years in the life-map and theme-detail exports; the error text states
        /// it matches the widest range offered on screen. A value of 21 or 0 makes those exports
        /// print an error and return exit code 1 before any file is written.
        /// </summary>
        private const int MaxThemeLifeMapCliYears = 20;

        /// <summary>
        /// One shared, read-only options instance reused by every JSON result file written here, so
        /// all reports are indented the same way.
        /// </summary>
        private static readonly JsonSerializerOptions IndentedJsonOptions = new JsonSerializerOptions { WriteIndented = true };

        /// <summary>
        /// Fixed sample family used only by the family-matrix export, which takes the first N
        /// entries. Order matters: with --family-count 4 the first four rows are used. There are
        /// six entries, and the count is clamped to 3..6, so Take never runs short.
        /// </summary>
        private static readonly (string Name, DateOnly BirthDate, Gender Gender)[] SampleFamilyPool = new[] {
            ("サンプル 一郎", new DateOnly(1958, 4, 12), Gender.Male),
            ("サンプル 花枝", new DateOnly(1960, 9, 3), Gender.Female),
            ("サンプル 太郎", new DateOnly(1985, 6, 15), Gender.Male),
            ("サンプル 桜", new DateOnly(1988, 11, 2), Gender.Female),
            ("サンプル 健二", new DateOnly(1990, 2, 20), Gender.Male),
            ("サンプル 美咲", new DateOnly(1993, 7, 30), Gender.Female),
        };

        /// <summary>
        /// Built once in OnStartup and disposed in OnExit; the static helpers receive it as a
        /// parameter instead of reading this field.
        /// </summary>
        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Entry point for every mode. Switches are checked one after another, so if several are
        /// given only the first in this order runs. For example, "--self-test a --ai-test b" runs
        /// only the self-test. A branch that returns before the window is created leaves the app
        /// without a main window, so each branch must call Shutdown itself.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e) {
            // Called first so that the later date parsing (DateOnly.TryParse uses the current
            // culture) and the date formatting in every branch happen after this call.
            AppCulture.EnsureGregorianCalendar();
            base.OnStartup(e);
            FortuneSkin.Apply(this);
            if (FortuneSkin.IsActive) {
                // The accent colour is applied only when the skin reports itself active, using a
                // fixed colour in the light theme.
                global::Wpf.Ui.Appearance.ApplicationAccentColorManager.Apply(Color.FromRgb(14, 110, 92), global::Wpf.Ui.Appearance.ApplicationTheme.Light, false, false);
            }
            // Ties the premium reading library to the edition before any service or view model is
            // created, because the sample PDF export and the compatibility text read this flag
            // later.
            PremiumReadingLibrary.Enabled = AppEdition.IsPremium;

            var services = new ServiceCollection();
            ConfigureServices(services);
            // Every branch below needs the built provider, including the license and export
            // helpers, so the container must be complete before argument handling starts.
            _serviceProvider = services.BuildServiceProvider();
            // A static default is set after the container is built but before any screen is shown,
            // so the learning progress is stored under the per-user local app data root.
            LearningViewModel.DefaultProgressFilePath = Path.Combine(SanmeiAppPlatform.LocalAppDataRoot, "learning-progress.json");

            // The key-generation branch needs no services from the container. It writes into the
            // given directory and exits with code 0 whatever happens inside GenerateKeys.
            string keygenDirectory = TryGetArgValue(e.Args, "--license-keygen");
            if (keygenDirectory != null) {
                LicenseCli.GenerateKeys(keygenDirectory);
                Shutdown(0);
                return;
            }
            // Contains compares the whole argument exactly and with case, unlike TryGetArgValue.
            // "--license-issue" must therefore appear as its own lowercase argument, while its
            // --key, --request, --reason and --out values can use either "--key value" or
            // "--key=value". The reason defaults to "purchase".
            if (e.Args.Contains("--license-issue")) {
                LicenseCli.IssueToken(TryGetArgValue(e.Args, "--key"), TryGetArgValue(e.Args, "--request"), TryGetArgValue(e.Args, "--reason") ?? "purchase", TryGetArgValue(e.Args, "--out"));
                Shutdown(0);
                return;
            }
            if (e.Args.Contains("--license-batch")) {
                // The batch size falls back to 100 when --count is missing or not an integer. A
                // negative or zero number is passed through unchanged.
                int count = int.TryParse(TryGetArgValue(e.Args, "--count"), out int parsedCount) ? parsedCount : 100;
                LicenseCli.GenerateBatch(TryGetArgValue(e.Args, "--key"), count, TryGetArgValue(e.Args, "--out"), TryGetArgValue(e.Args, "--prefix") ?? "SMP");
                Shutdown(0);
                return;
            }
            string requestPath = TryGetArgValue(e.Args, "--license-request");
            if (requestPath != null) {
                // The label joins the machine name and the user name with a pipe, for example
                // "PC01|user". It is passed with the fixed product code to build the request code
                // that is written to the file.
                string machineLabel = Environment.MachineName + "|" + Environment.UserName;
                ManualActivationRequestDto request = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>().Execute("PRO-LICENSE", machineLabel);
                File.WriteAllText(requestPath, request.RequestCode);
                Shutdown(0);
                return;
            }
            string activationToken = TryGetArgValue(e.Args, "--license-activate");
            if (activationToken != null) {
                // The token is trimmed so that a value copied with surrounding spaces or a newline
                // is still accepted. The result message starts with ACTIVATED or FAILED, and the
                // exit code follows it: 0 on success, 1 on failure.
                LicenseStatusDto status = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>().Execute(activationToken.Trim());
                string message = status.IsActivated ? "ACTIVATED: " + status.Detail : "FAILED: " + status.Detail;
                Console.WriteLine(message);
                string outPath = TryGetArgValue(e.Args, "--out");
                if (outPath != null) {
                    File.WriteAllText(outPath, message + Environment.NewLine);
                }
                Shutdown(status.IsActivated ? 0 : 1);
                return;
            }
            string resultPath = TryGetArgValue(e.Args, "--download-model");
            // TryGetArgValue returns null for a bare "--download-model" at the end of the
            // arguments, so the extra Contains check lets the download run without a result path.
            // In that case the summary is built but not written anywhere.
            if (resultPath != null || e.Args.Contains("--download-model")) {
                var downloader = new LocalModelDownloader(SanmeiAppPlatform.LocalAi);
                var stopwatch = Stopwatch.StartNew();
                bool downloaded;
                string summary;
                try {
                    // Task.Run starts the download on a pool thread with no WPF synchronization
                    // context. Blocking this UI thread with GetResult then does not wait on
                    // continuations queued back to it. The progress argument is null, so nothing
                    // is reported while the download runs.
                    downloaded = Task.Run(() => downloader.DownloadAsync(null, CancellationToken.None)).GetAwaiter().GetResult();
                    summary = $"{(downloaded ? "OK" : "FAIL")} present={downloader.IsModelPresent()} target={downloader.TargetPath} elapsed={stopwatch.Elapsed}";
                } catch (Exception ex) {
                    downloaded = false;
                    summary = "ERROR: " + ex.Message;
                }
                if (resultPath != null) {
                    File.WriteAllText(resultPath, summary);
                }
                Shutdown(downloaded ? 0 : 1);
                return;
            }
            string selfTestPath = TryGetArgValue(e.Args, "--self-test");
            if (selfTestPath != null) {
                RunSelfTest(_serviceProvider, selfTestPath);
                Shutdown(0);
                return;
            }
            string aiTestPath = TryGetArgValue(e.Args, "--ai-test");
            if (aiTestPath != null) {
                RunAiTest(_serviceProvider, aiTestPath);
                Shutdown(0);
                return;
            }
            string chatTestPath = TryGetArgValue(e.Args, "--chat-test");
            if (chatTestPath != null) {
                // When --q is absent, the chat test asks a fixed Japanese question about
                // tenchusatsu, so the test always sends some input.
                RunChatTest(_serviceProvider, chatTestPath, TryGetArgValue(e.Args, "--q") ?? "天中殺って何ですか？");
                Shutdown(0);
                return;
            }
            string socialPostTestPath = TryGetArgValue(e.Args, "--social-post-test");
            if (socialPostTestPath != null) {
                RunSocialPostTest(_serviceProvider, socialPostTestPath);
                Shutdown(0);
                return;
            }
            string renderPath = TryGetArgValue(e.Args, "--render-ui");
            if (renderPath != null) {
                // The screen defaults to "chart"; birth, name and rule set are optional and are
                // applied to the shared ShellViewModel only when given. RenderUi reads further
                // options itself from the process command line.
                RenderUi(_serviceProvider, renderPath, TryGetArgValue(e.Args, "--screen") ?? "chart", TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--ruleset"));
                Shutdown(0);
                return;
            }
            string samplePdfDirectory = TryGetArgValue(e.Args, "--export-sample-pdf");
            if (samplePdfDirectory != null) {
                ExportSamplePdf(_serviceProvider, samplePdfDirectory, TryGetArgValue(e.Args, "--pdf-kind"), e.Args.Contains("--trial"), TryGetArgValue(e.Args, "--design-theme"), TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--gender"));
                Shutdown(0);
                return;
            }
            string calendarPdfDirectory = TryGetArgValue(e.Args, "--export-calendar-pdf");
            if (calendarPdfDirectory != null) {
                // From here on the export helpers return their own exit code. For example, a
                // non-premium build returns 1 and prints an error instead of writing a PDF, so
                // Shutdown receives that code directly.
                Shutdown(ExportCalendarPdfCli(_serviceProvider, calendarPdfDirectory, TryGetArgValue(e.Args, "--year")));
                return;
            }
            string takujitsuPdfDirectory = TryGetArgValue(e.Args, "--export-takujitsu-pdf");
            if (takujitsuPdfDirectory != null) {
                // The purpose text defaults to a fixed Japanese wedding and registration purpose
                // when --purpose is not given.
                Shutdown(ExportTakujitsuPdfCli(_serviceProvider, takujitsuPdfDirectory, TryGetArgValue(e.Args, "--purpose") ?? "結婚・入籍", TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days")));
                return;
            }
            string techoPdfDirectory = TryGetArgValue(e.Args, "--export-techo-pdf");
            if (techoPdfDirectory != null) {
                Shutdown(ExportKaiunTechoPdfCli(_serviceProvider, techoPdfDirectory, TryGetArgValue(e.Args, "--year")));
                return;
            }
            string monthlyPdfDirectory = TryGetArgValue(e.Args, "--export-monthly-pdf");
            if (monthlyPdfDirectory != null) {
                Shutdown(ExportMonthlyDeepReportPdfCli(_serviceProvider, monthlyPdfDirectory, TryGetArgValue(e.Args, "--year")));
                return;
            }
            string diffPdfDirectory = TryGetArgValue(e.Args, "--export-diff-pdf");
            if (diffPdfDirectory != null) {
                Shutdown(ExportDiffReportPdfCli(_serviceProvider, diffPdfDirectory, TryGetArgValue(e.Args, "--from")));
                return;
            }
            string familyPdfDirectory = TryGetArgValue(e.Args, "--export-family-pdf");
            if (familyPdfDirectory != null) {
                Shutdown(ExportFamilyMatrixPdfCli(_serviceProvider, familyPdfDirectory, TryGetArgValue(e.Args, "--family-count")));
                return;
            }
            string ruleSetPdfDirectory = TryGetArgValue(e.Args, "--export-ruleset-pdf");
            if (ruleSetPdfDirectory != null) {
                Shutdown(ExportRuleSetComparisonPdfCli(_serviceProvider, ruleSetPdfDirectory));
                return;
            }
            string lifeMapPdfDirectory = TryGetArgValue(e.Args, "--export-lifemap-pdf");
            if (lifeMapPdfDirectory != null) {
                Shutdown(ExportLifeMapPdfCli(_serviceProvider, lifeMapPdfDirectory, TryGetArgValue(e.Args, "--years"), TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--design-theme")));
                return;
            }
            string themePdfDirectory = TryGetArgValue(e.Args, "--export-theme-pdf");
            if (themePdfDirectory != null) {
                Shutdown(ExportThemeDetailPdfCli(_serviceProvider, themePdfDirectory, TryGetArgValue(e.Args, "--theme"), TryGetArgValue(e.Args, "--years"), TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--name"), TryGetArgValue(e.Args, "--design-theme")));
                return;
            }
            string mailDraftDirectory = TryGetArgValue(e.Args, "--export-mail-draft");
            if (mailDraftDirectory != null) {
                Shutdown(ExportMailDraftCli(_serviceProvider, mailDraftDirectory, TryGetArgValue(e.Args, "--chars"), TryGetArgValue(e.Args, "--theme")));
                return;
            }
            string lecturerKitDirectory = TryGetArgValue(e.Args, "--export-lecturer-kit");
            if (lecturerKitDirectory != null) {
                Shutdown(ExportLecturerKitCli(_serviceProvider, lecturerKitDirectory, TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--level"), TryGetArgValue(e.Args, "--scope")));
                return;
            }
            string followUpDirectory = TryGetArgValue(e.Args, "--export-followup");
            if (followUpDirectory != null) {
                Shutdown(ExportFollowUpCli(_serviceProvider, followUpDirectory, TryGetArgValue(e.Args, "--months")));
                return;
            }
            string prepSheetDirectory = TryGetArgValue(e.Args, "--export-prepsheet");
            if (prepSheetDirectory != null) {
                Shutdown(ExportPrepSheetCli(_serviceProvider, prepSheetDirectory, TryGetArgValue(e.Args, "--date")));
                return;
            }
            string textDirectory = TryGetArgValue(e.Args, "--export-text");
            if (textDirectory != null) {
                Shutdown(ExportTextReportCli(_serviceProvider, textDirectory, TryGetArgValue(e.Args, "--format")));
                return;
            }
            string batchDirectory = TryGetArgValue(e.Args, "--export-batch");
            if (batchDirectory != null) {
                Shutdown(ExportPremiumBatchCli(_serviceProvider, batchDirectory, TryGetArgValue(e.Args, "--kinds"), TryGetArgValue(e.Args, "--year")));
                return;
            }
            string icsDirectory = TryGetArgValue(e.Args, "--export-ics");
            if (icsDirectory != null) {
                Shutdown(ExportIcsCli(_serviceProvider, icsDirectory, TryGetArgValue(e.Args, "--from"), TryGetArgValue(e.Args, "--days")));
                return;
            }
            string snsDirectory = TryGetArgValue(e.Args, "--export-sns");
            if (snsDirectory != null) {
                Shutdown(ExportSnsCli(_serviceProvider, snsDirectory, TryGetArgValue(e.Args, "--date"), TryGetArgValue(e.Args, "--template"), TryGetArgValue(e.Args, "--size"), TryGetArgValue(e.Args, "--color"), e.Args.Contains("--sns-week")));
                return;
            }
            string testCustomerName = TryGetArgValue(e.Args, "--test-create-customer");
            if (testCustomerName != null) {
                // The test-data switches create or delete real rows in the application database
                // through the same use cases and connection factory as the window. They share the
                // license check with no other branch here.
                Shutdown(TestCreateCustomerCli(_serviceProvider, testCustomerName, TryGetArgValue(e.Args, "--birth"), TryGetArgValue(e.Args, "--gender"), TryGetArgValue(e.Args, "--out")));
                return;
            }
            string testCustomerId = TryGetArgValue(e.Args, "--test-delete-customer");
            if (testCustomerId != null) {
                Shutdown(TestDeleteCustomerCli(_serviceProvider, testCustomerId));
                return;
            }
            string testAppointmentCustomer = TryGetArgValue(e.Args, "--test-create-appointment");
            if (testAppointmentCustomer != null) {
                // The appointment theme defaults to a fixed Japanese general-reading label.
                Shutdown(TestCreateAppointmentCli(_serviceProvider, testAppointmentCustomer, TryGetArgValue(e.Args, "--at"), TryGetArgValue(e.Args, "--theme") ?? "総合鑑定"));
                return;
            }
            string testAppointmentId = TryGetArgValue(e.Args, "--test-delete-appointment");
            if (testAppointmentId != null) {
                Shutdown(TestDeleteAppointmentCli(_serviceProvider, testAppointmentId));
                return;
            }

            // Only Pro-level editions ensure the local model before the window opens. The null
            // second argument gives no owner window, because the main window has not been created
            // yet.
            if (AppEdition.IsProLevel) {
                ModelDownloadDialog.EnsureModel(SanmeiAppPlatform.LocalAi, null);
            }
            string openScreen = TryGetArgValue(e.Args, "--open-screen");
            // The shell is resolved before the main window so that --open-screen can set the
            // starting screen on the same singleton the window will show.
            var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
            if (openScreen != null) {
                ApplyScreen(shell, openScreen);
            }
            var mainWindow = _serviceProvider.GetRequiredService<MainWindow>();
            // The process ends when the main window closes, whatever other windows are still open.
            mainWindow.Closed += (_, _) => Shutdown();
            mainWindow.Show();
            // The update check starts only after Show, so it has a visible owner window.
            UpdatePrompt.StartBackgroundCheck(mainWindow, "sanmeigaku-pro", true);
        }

        protected override void OnExit(ExitEventArgs e) {
            // Disposing the provider disposes the singletons it created, such as the model server
            // host and the SQLite factory. The null-conditional covers an exit that happens before
            // the provider was built.
            _serviceProvider?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Registration order does not matter to the container, but the lifetimes do. Stores,
        /// exporters, the shell and the window are singletons, so every resolution in one run
        /// shares them. Use cases are transient, so each GetRequiredService call builds a new one
        /// over the shared singletons.
        /// </summary>
        private static void ConfigureServices(IServiceCollection services) {
            services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("SanmeigakuPro"));
            services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
            services.AddSingleton<ILicenseService, LicenseService>();
            // LicenseManager is given the license service, an embedded PEM public key, the token
            // file path and null for its last argument. Tokens written to LicenseTokenPath are
            // checked against that key.
            services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
                sp.GetRequiredService<ILicenseService>(),
                "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEIyd3bXVzR17ph/HPRGYPsGthcz6Z\nr4Zt8n5rdw0VWAhFOUADOZuvU+WiHP4oLL7V69ln0GQqYDJBuZi6kVlsxg==\n-----END PUBLIC KEY-----",
                SanmeiAppPlatform.LicenseTokenPath,
                null));
            // The null argument is passed as given to the user rule-set store, and the catalog
            // below reads user rule sets through this same instance.
            services.AddSingleton<IUserRuleSetStore>(_ => new JsonUserRuleSetStore(null));
            services.AddSingleton<IRuleSetCatalog>(sp => new DefaultRuleSetCatalog(sp.GetRequiredService<IUserRuleSetStore>()));
            // The solar-term provider is built from the two bundled CSV masters under the program
            // directory. Every engine, calendar export and timeline builder that asks for
            // ISolarTermProvider gets this one instance.
            services.AddSingleton<ISolarTermProvider>(_ => CsvSolarTermProvider.LoadOrFallback(GetBundledSolarTermMasterPath(), GetBundledWinterSolsticeMasterPath()));
            services.AddSingleton<ISanmeigakuCalculationEngine, SanmeigakuCalculationEngine>();
            services.AddSingleton<IProfessionalReadingTextGenerator, ProfessionalReadingTextGenerator>();
            services.AddSingleton<ICompatibilityReadingTextGenerator, CompatibilityReadingTextGenerator>();
            services.AddSingleton<IReadingReportExporter, SanmeiPdfReportExporter>();
            // The previewer is the exporter instance cast to IReadingReportPreviewer. The cast
            // succeeds only if SanmeiPdfReportExporter implements both interfaces; otherwise the
            // first resolution of IReadingReportPreviewer throws InvalidCastException.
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
            services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(SanmeiAppPlatform.CockpitNoteStorePath));
            services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(SanmeiAppPlatform.MailTemplateStorePath));
            services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
            services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
            services.AddSingleton<IFollowUpLetterPdfExporter, FollowUpLetterPdfExporter>();
            services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
            services.AddSingleton<ITextReportExporter, TextReportExporter>();
            services.AddSingleton<IIcsExporter, IcsExporter>();
            // Registered with the class from the Rendering namespace rather than a type imported
            // by the using directives above.
            services.AddSingleton<ISnsCardImageExporter, Rendering.SnsCardImageExporter>();
            services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
            services.AddTransient<DeleteCustomerUseCase>();
            // One model server host is shared by the text polisher, the chat service and the
            // social post generator, and by the AI test helpers that read its ModelPath and
            // IsAvailable.
            services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(SanmeiAppPlatform.LocalAi));
            // The polisher is given the shared host and a Japanese instruction for the model. It
            // asks the model to rewrite reading text into natural polite Japanese without changing
            // meaning or judgments. Technical terms and the 【】 section headings must stay as
            // written, and no claims, predictions or repetition may be added. The offline polisher
            // passed last is given a one-line note to read the result as a tendency summary.
            services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
                sp.GetRequiredService<LlamaServerHost>(),
                "あなたは算命学の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。貫索星・石門星・天将星・天中殺・元命・人体星図などの占い専門用語は意味を解釈し直さず、そのままの表記で残すこと。新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。",
                new OfflineTextPolisher("本鑑定は算命学上の傾向整理としてお読みください。")));
            // The chat service gets the shared host and a Japanese message saying AI answers are
            // not available on this PC. The message points the user to the read-me guide and the
            // glossary.
            services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
                sp.GetRequiredService<LlamaServerHost>(),
                "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、占いの用語は「流派・マスタ」→「用語辞典」をご覧ください。"));
            services.AddTransient<AskAiAssistantUseCase>();
            services.AddSingleton<OfflineSocialPostComposer>();
            services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
            services.AddTransient<GenerateSocialPostUseCase>();
            services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(SanmeiAppPlatform.PractitionerProfilePath, SanmeiBranding.DefaultProfile));
            services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(SanmeiAppPlatform.ReportLayoutPath));
            services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(SanmeiAppPlatform.AppStatePath));
            services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();
            services.AddSingleton<IOpenFilePicker, WpfOpenFilePicker>();
            services.AddSingleton<SqliteDataOptions>(SanmeiAppPlatform.CreateDataOptions());
            // The backup service is built from the database path of the registered
            // SqliteDataOptions, so backups and the repositories point at the same file. It is
            // registered once and exposed under two interfaces below, so both resolve to the same
            // instance.
            services.AddSingleton<EncryptedBackupService>(provider => new EncryptedBackupService(provider.GetRequiredService<SqliteDataOptions>().DatabasePath, SanmeiAppPlatform.BackupFormat, SanmeiAppPlatform.LocalAppDataRoot));
            services.AddSingleton<IApplicationBackupService>(provider => provider.GetRequiredService<EncryptedBackupService>());
            services.AddSingleton<IPortableApplicationBackupService>(provider => provider.GetRequiredService<EncryptedBackupService>());
            services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
            services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
            services.AddSingleton<IPracticeRepository, SqlitePracticeRepository>();
            services.AddTransient<RunFirstDiagnosticsUseCase>();
            services.AddTransient<CreateManualActivationRequestUseCase>();
            services.AddTransient<GetLicenseStatusUseCase>();
            services.AddTransient<ActivateLicenseUseCase>();
            services.AddTransient<GetRuleSetsUseCase>();
            services.AddTransient<GetUserRuleSetUseCase>();
            services.AddTransient<SaveUserRuleSetUseCase>();
            services.AddTransient<GetStartupRouteUseCase>();
            services.AddTransient<InitializeCustomerStoreUseCase>();
            services.AddTransient<SearchCustomersUseCase>();
            services.AddTransient<CreateCustomerUseCase>();
            services.AddTransient<GetCustomerUseCase>();
            services.AddTransient<UpdateCustomerUseCase>();
            services.AddTransient<CreateReadingSessionUseCase>();
            services.AddTransient<ListReadingSessionsUseCase>();
            services.AddTransient<BatchReadingUseCase>();
            services.AddTransient<ExecuteReadingUseCase>();
            services.AddTransient<ExportPdfReportUseCase>();
            services.AddTransient<CreateBackupUseCase>();
            services.AddTransient<RestoreBackupUseCase>();
            services.AddTransient<PolishReadingTextUseCase>();
            services.AddTransient<InitializePracticeStoreUseCase>();
            services.AddTransient<CreateAppointmentUseCase>();
            services.AddTransient<ListAppointmentsUseCase>();
            services.AddTransient<UpdateAppointmentUseCase>();
            services.AddTransient<DeleteAppointmentUseCase>();
            services.AddTransient<GetRevenueSummaryUseCase>();
            services.AddTransient<GetMonthlyRevenueUseCase>();
            // The shell and the main window are singletons. The headless helpers and the GUI path
            // therefore work on the same view model, and RenderUi draws the same window instance
            // that was configured through the shell.
            services.AddSingleton<ShellViewModel>();
            services.AddSingleton<MainWindow>();
        }

        /// <summary>
        /// Both master paths are built from AppContext.BaseDirectory, so they are found relative to
        /// the installed program and not to the current directory.
        /// </summary>
        private static string GetBundledSolarTermMasterPath() {
            return Path.Combine(AppContext.BaseDirectory, "resources", "masters", "solar_terms_setsu_jst_1900_2100.csv");
        }

        private static string GetBundledWinterSolsticeMasterPath() {
            return Path.Combine(AppContext.BaseDirectory, "resources", "masters", "winter_solstice_jst_1900_2100.csv");
        }

        /// <summary>
        /// Accepts either "--key value" or "--key=value", with the key compared case-insensitively,
        /// and returns the first match from the left. In the "=" form, surrounding double quotes
        /// are trimmed: "--name=\"A B\"" gives A B. A key that is the last argument with no value
        /// gives null, and in "--key --other" the value returned is "--other". Missing keys also
        /// give null, which the callers use to mean "switch absent".
        /// </summary>
        private static string TryGetArgValue(string[] args, string key) {
            for (int index = 0; index < args.Length; index++) {
                if (args[index].Equals(key, StringComparison.OrdinalIgnoreCase) && index + 1 < args.Length) {
                    return args[index + 1];
                }
                if (args[index].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase)) {
                    return args[index].Substring(key.Length + 1).Trim('"');
                }
            }
            return null;
        }

        /// <summary>
        /// Drives the shared shell into the state of one screen, then draws the main window to a
        /// PNG without showing it. Extra options are read from Environment.GetCommandLineArgs,
        /// which also holds the executable path as its first element; TryGetArgValue treats that
        /// element like any other argument.
        /// </summary>
        private static void RenderUi(IServiceProvider provider, string path, string screen, string birth, string name, string ruleSetId) {
            var shell = provider.GetRequiredService<ShellViewModel>();
            if (!string.IsNullOrWhiteSpace(birth)) {
                shell.IntakeBirthDateText = birth.Trim();
            }
            if (!string.IsNullOrWhiteSpace(name)) {
                shell.IntakeDisplayName = name.Trim();
            }
            if (!string.IsNullOrWhiteSpace(ruleSetId)) {
                shell.SelectedRuleSetId = ruleSetId.Trim();
            }

            string lifeMapRange = TryGetArgValue(Environment.GetCommandLineArgs(), "--lifemap-range");
            if (!string.IsNullOrWhiteSpace(lifeMapRange)) {
                // The range text is trimmed and lowercased. "20", "twenty" and "20y" give twenty
                // years, "lifetime", "life" and the Japanese word for lifetime give the lifetime
                // range, and every other value falls back to ten years.
                ThemeLifeMapRangeMode mode = lifeMapRange.Trim().ToLowerInvariant() switch {
                    "20" or "twenty" or "20y" => ThemeLifeMapRangeMode.TwentyYears,
                    "lifetime" or "life" or "一生" => ThemeLifeMapRangeMode.Lifetime,
                    _ => ThemeLifeMapRangeMode.TenYears,
                };
                // The same range is set on all six theme view models. First throws
                // InvalidOperationException if a view model's RangeOptions has no entry for the
                // chosen mode.
                shell.ThemeLifeMap.SelectedRangeOption = shell.ThemeLifeMap.RangeOptions.First(o => o.Mode == mode);
                shell.ThemeWealth.SelectedRangeOption = shell.ThemeWealth.RangeOptions.First(o => o.Mode == mode);
                shell.ThemeHealth.SelectedRangeOption = shell.ThemeHealth.RangeOptions.First(o => o.Mode == mode);
                shell.ThemeRelationship.SelectedRangeOption = shell.ThemeRelationship.RangeOptions.First(o => o.Mode == mode);
                shell.ThemeCareer.SelectedRangeOption = shell.ThemeCareer.RangeOptions.First(o => o.Mode == mode);
                shell.ThemeMoving.SelectedRangeOption = shell.ThemeMoving.RangeOptions.First(o => o.Mode == mode);
            }

            bool isTakujitsu = screen.Equals("takujitsu", StringComparison.OrdinalIgnoreCase);
            bool isGroup = screen.Equals("group", StringComparison.OrdinalIgnoreCase);
            bool isTools = screen.Equals("tools", StringComparison.OrdinalIgnoreCase);
            bool isCompatibility = screen.Equals("compatibility", StringComparison.OrdinalIgnoreCase);
            // A screen counts as a theme screen for "lifemap", "themes", any "theme-" prefix, or
            // the bare theme names. The last pattern compares exactly and with case, unlike the
            // Equals calls.
            bool isTheme = screen.Equals("lifemap", StringComparison.OrdinalIgnoreCase)
                || screen.Equals("theme-lifemap", StringComparison.OrdinalIgnoreCase)
                || screen.Equals("themes", StringComparison.OrdinalIgnoreCase)
                || screen.StartsWith("theme-", StringComparison.OrdinalIgnoreCase)
                || screen is "wealth" or "health" or "relationship" or "career" or "moving";

            // For the group screen, the first three group members are selected before the command
            // runs, so the render shows a computed group result. With fewer than three members,
            // only those present are selected.
            if (isGroup) {
                foreach (SelectableMember member in shell.GroupMembers.Take(3)) {
                    member.IsSelected = true;
                }
                shell.ComputeGroupCompatibilityCommand.Execute(null);
            }
            // Theme screens and the compatibility screen both need a one-to-one compatibility
            // result, so it is computed before navigating.
            if (isCompatibility || isTheme) {
                shell.ComputeOneToOneCompatibility();
            }

            string selectedYearText = TryGetArgValue(Environment.GetCommandLineArgs(), "--selected-year");
            if (!string.IsNullOrWhiteSpace(selectedYearText) && int.TryParse(selectedYearText, out int selectedYear)) {
                // --selected-year is applied only to the five named theme-detail screens. Any
                // other screen maps to null and the year is ignored through the null-conditional
                // call. A year that is not an integer is also ignored.
                ThemeDetailViewModel themeDetail = screen.Trim().ToLowerInvariant() switch {
                    "wealth" or "theme-wealth" => shell.ThemeWealth,
                    "health" or "theme-health" => shell.ThemeHealth,
                    "relationship" or "theme-relationship" => shell.ThemeRelationship,
                    "career" or "theme-career" => shell.ThemeCareer,
                    "moving" or "theme-moving" => shell.ThemeMoving,
                    _ => null,
                };
                themeDetail?.ApplySelectedYear(selectedYear);
            }

            // The tools render fills the sexagenary lookup and a mail draft first, so the practice
            // tab it lands on has content.
            if (isTools) {
                shell.LookupSexagenaryCommand.Execute(null);
                shell.GenerateMailDraftCommand.Execute(null);
            }
            if (screen.Equals("mail", StringComparison.OrdinalIgnoreCase) || screen.Equals("mail-pack", StringComparison.OrdinalIgnoreCase)) {
                shell.GenerateMailPackDraftCommand.Execute(null);
            }

            // Some render names are pseudo-screens that map onto a real screen plus a tab:
            // takujitsu and tools both become practice, and group becomes compatibility. Every
            // other name is passed through to ApplyScreen unchanged.
            string targetScreen = isTakujitsu ? "practice" : isGroup ? "compatibility" : isTools ? "practice" : screen;
            // Activation is forced on for every render except the activation screens, so locked
            // screens are drawn as unlocked. The activation screens keep the real license state
            // because they show it.
            if (targetScreen.ToLowerInvariant() is not ("activation" or "manual-activation")) {
                shell.IsActivated = true;
            }
            ApplyScreen(shell, targetScreen);

            var window = provider.GetRequiredService<MainWindow>();
            // Practice tab indexes are 1 for takujitsu, 2 for tools and 0 otherwise; compatibility
            // tab 1 is used only for the group render.
            window.RequestPracticeTab(isTakujitsu ? 1 : isTools ? 2 : 0);
            window.RequestCompatibilityTab(isGroup ? 1 : 0);

            string learningTab = TryGetArgValue(Environment.GetCommandLineArgs(), "--learning-tab");
            if (learningTab != null) {
                window.RequestLearningTab(Views.LearningView.TabIndexFor(learningTab));
            }
            string presentationTab = TryGetArgValue(Environment.GetCommandLineArgs(), "--present-tab");
            if (presentationTab != null) {
                window.RequestPresentationTab(presentationTab);
            }
            string presentationTheme = TryGetArgValue(Environment.GetCommandLineArgs(), "--present-theme");
            if (presentationTheme != null) {
                shell.Presentation.SelectedTheme = presentationTheme.Trim().ToLowerInvariant() switch {
                    "year" or "this-year" or "thisyear" => PresentationTheme.ThisYearFortune,
                    "luck" or "luck-flow" or "luckflow" => PresentationTheme.LuckFlow,
                    "calendar" or "tenchusatsu" => PresentationTheme.TenchusatsuCalendar,
                    _ => PresentationTheme.JintaiChart,
                };
            }
            string cosmicMode = TryGetArgValue(Environment.GetCommandLineArgs(), "--cosmic-mode");
            if (cosmicMode != null) {
                string mode = cosmicMode.Trim().ToLowerInvariant();
                // Any of the "sixty" spellings or "60" switches the cosmic wheel to its sixty
                // mode; any other given value requests the other mode.
                window.RequestCosmicWheelMode(mode is "sixty" or "60" or "sixty-kanshi" or "sixtykanshi");
            }

            // The render is 1600 wide. The height comes from --render-height when it parses as a
            // double and is 920 otherwise.
            double height = double.TryParse(TryGetArgValue(Environment.GetCommandLineArgs(), "--render-height"), out double parsedHeight) ? parsedHeight : 920d;
            window.RenderToPng(path, 1600d, height);
        }

        /// <summary>
        /// Builds one sample reading PDF of the requested kind and writes the exporter result as
        /// JSON beside it. Name, birth date and gender can be overridden; otherwise fixed sample
        /// values are used. The chart comes from running the reading command on the shared shell,
        /// so the export reflects the shell's selected rule set.
        /// </summary>
        private static void ExportSamplePdf(IServiceProvider provider, string outputDirectory, string kindText, bool isTrial = false, string designThemeId = null, string overrideName = null, string overrideBirth = null, string overrideGender = null) {
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);

            // The kind text accepts English and Japanese spellings after trimming and lowercasing.
            // Null, empty or unknown text gives the Standard report.
            ReportExportKind kind = (kindText ?? "").Trim().ToLowerInvariant() switch {
                "summary" or "digest" or "要約" or "要約版" => ReportExportKind.Summary,
                "annual" or "年運" => ReportExportKind.AnnualFortune,
                "相性" or "compatibility" => ReportExportKind.Compatibility,
                "一生" or "lifetime" or "lifelong" => ReportExportKind.Lifetime,
                _ => ReportExportKind.Standard,
            };

            var shell = provider.GetRequiredService<ShellViewModel>();
            shell.IntakeDisplayName = string.IsNullOrWhiteSpace(overrideName) ? "サンプル 太郎" : overrideName.Trim();
            shell.IntakeBirthDateText = string.IsNullOrWhiteSpace(overrideBirth) ? "1985/06/15" : overrideBirth.Trim();
            shell.IntakeGenderText = string.IsNullOrWhiteSpace(overrideGender) ? "男" : overrideGender.Trim();
            // The reading command is started and the loop then waits for PreviewText: at most 100
            // polls of 100 ms, about 10 seconds. It stops as soon as the text appears. If no chart
            // was produced, the throw ends the export with an exception and no PDF.
            shell.ExecuteReadingCommand.Execute(null);
            for (int attempt = 0; attempt < 100 && string.IsNullOrEmpty(shell.PreviewText); attempt++) {
                Thread.Sleep(100);
            }
            ChartResult chart = shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for sample PDF.");

            var exporter = provider.GetRequiredService<IReadingReportExporter>();
            PractitionerProfile practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
            DateTime now = DateTime.Now;
            // The day calendar covers the month of the current local date, and the old-calendar
            // text is computed from the birth date. Both are cleared again for compatibility
            // reports.
            string dayCalendarSvg = ChartSvgBuilder.DayCalendarSvg(AuspiciousDayCalculator.ForMonth(chart, now.Year, now.Month), now.Year, now.Month, chart.Profile.VoidLabel);
            IReadOnlyList<string> chartSvgs = shell.Presenter == null ? null : ChartSvgBuilder.Build(shell.Presenter);
            string calendarSvg = dayCalendarSvg;
            string calendarCaption = $"{now.Year}年{now.Month}月の日運カレンダー";
            string oldCalendarText = JapaneseOldCalendar.ToOldCalendar(chart.Input.BirthDate)?.Format();

            string customerName;
            string readingText;
            IReadOnlyList<ReadingLineDto> lines;
            if (kind == ReportExportKind.Compatibility) {
                var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
                RuleSetDescriptor ruleSet = provider.GetRequiredService<IRuleSetCatalog>().GetRequired(shell.SelectedRuleSetId);
                // Compatibility reports pair the intake chart with a fixed sample partner,
                // calculated with the shell's selected rule set. No year is given, so only the
                // passed inputs feed the calculation.
                ChartResult partner = engine.Calculate(new BirthProfile("サンプル 花子", new DateOnly(1990, 9, 20), Gender.Female), ruleSet.Profile, null);
                CompatibilityResult compatibility = CompatibilityAnalyzer.Analyze(chart, partner);
                string compatibilityText = provider.GetRequiredService<ICompatibilityReadingTextGenerator>().Generate(chart, partner, compatibility);
                string premiumSection = PremiumReadingLibrary.BuildCompatibilitySectionText(compatibility.CenterStarA, compatibility.CenterStarB);
                // The premium section is appended after a blank line only when the library returns
                // text. When PremiumReadingLibrary.Enabled is off or the star pair has no entry,
                // the returned value can be null.
                if (premiumSection != null) {
                    compatibilityText = compatibilityText + "\n\n" + premiumSection;
                }
                customerName = chart.Input.DisplayName + "・" + partner.Input.DisplayName;
                readingText = compatibilityText;
                lines = ShellViewModel.BuildCompatibilityReportLines(chart, partner, compatibility);
                // A two-person report carries no single-person chart figures, calendar or
                // old-calendar line, so these are nulled and the exporter receives nothing for
                // them.
                chartSvgs = null;
                calendarSvg = null;
                calendarCaption = null;
                oldCalendarText = null;
            } else {
                ReadingTextDto reading = provider.GetRequiredService<IProfessionalReadingTextGenerator>().Generate(chart, "総合");
                customerName = shell.IntakeDisplayName;
                readingText = reading.DeliveryText;
                lines = ShellViewModel.BuildReportLines(chart, shell.MonthlyFortunes);
                if (kind == ReportExportKind.Lifetime) {
                    var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
                    // For lifetime reports, 101 annual entries starting at the birth year are
                    // appended after the standard lines. For a 1985 birth that is the 101 years
                    // starting at 1985.
                    IReadOnlyList<AnnualFortune> lifetimeFortunes = engine.BuildAnnualFortuneRange(chart, chart.Input.BirthDate.Year, 101);
                    lines = lines.Concat(ShellViewModel.BuildLifetimeReportLines(chart, lifetimeFortunes)).ToList();
                }
            }

            // Birth date and gender lines are left out of compatibility reports. An unknown gender
            // also gives null, so the gender line is omitted for it.
            string birthDateText = kind == ReportExportKind.Compatibility ? null : chart.Input.BirthDate.ToString("yyyy年M月d日");
            string genderText = kind == ReportExportKind.Compatibility ? null : chart.Input.Gender switch {
                Gender.Male => "男性",
                Gender.Female => "女性",
                _ => null,
            };

            var request = new ReportExportRequest(
                customerName,
                kind == ReportExportKind.Compatibility ? "相性鑑定" : "総合鑑定",
                shell.SelectedRuleSetName,
                readingText,
                lines,
                outputPath,
                kind,
                practitioner,
                chartSvgs,
                isTrial,
                calendarSvg,
                calendarCaption,
                oldCalendarText,
                string.IsNullOrWhiteSpace(designThemeId) ? null : designThemeId.Trim(),
                birthDateText,
                genderText);
            ReportExportResultDto result = exporter.ExportAsync(request, CancellationToken.None).GetAwaiter().GetResult();

            // Each kind writes its own result file name, so running several kinds into one
            // directory does not overwrite earlier results.
            string resultFileName = kind switch {
                ReportExportKind.Summary => "sample-summary-pdf-result.json",
                ReportExportKind.AnnualFortune => "sample-annual-pdf-result.json",
                ReportExportKind.Lifetime => "sample-lifetime-pdf-result.json",
                ReportExportKind.Compatibility => "sample-compatibility-pdf-result.json",
                _ => "sample-standard-pdf-result.json",
            };
            File.WriteAllText(Path.Combine(outputPath, resultFileName), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
        }

        /// <summary>
        /// Shared by the simple premium exports: it sets the fixed sample intake on the shared
        /// shell, runs the reading and waits for the preview the same way as the sample PDF export.
        /// The shell is returned through the out parameter for callers that need MonthlyFortunes or
        /// the rule-set name. If no chart appears, the method throws.
        /// </summary>
        private static ChartResult BuildSampleChartForCli(IServiceProvider provider, out ShellViewModel shell) {
            shell = provider.GetRequiredService<ShellViewModel>();
            shell.IntakeDisplayName = "サンプル 太郎";
            shell.IntakeBirthDateText = "1985/06/15";
            shell.IntakeGenderText = "男";
            shell.ExecuteReadingCommand.Execute(null);
            for (int attempt = 0; attempt < 100 && string.IsNullOrEmpty(shell.PreviewText); attempt++) {
                Thread.Sleep(100);
            }
            return shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for CLI PDF export.");
        }

        /// <summary>
        /// Every premium export begins with the same edition check, printing an error and returning
        /// 1 in non-premium builds before any directory is created. The year falls back to the
        /// current local year when --year is missing or not an integer.
        /// </summary>
        private static int ExportCalendarPdfCli(IServiceProvider provider, string outputDirectory, string yearText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-calendar-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            int year = int.TryParse(yearText, out int parsedYear) ? parsedYear : DateTime.Now.Year;
            ChartResult chart = BuildSampleChartForCli(provider, out _);
            PerpetualCalendarPdfResult result = provider.GetRequiredService<IPerpetualCalendarPdfExporter>().Export(new PerpetualCalendarPdfRequest(year, outputPath, chart, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "calendar-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        /// <summary>
        /// The window starts at --from or today and runs --days days, 30 by default. Neither value
        /// is range-checked here, so they reach the exporter exactly as parsed.
        /// </summary>
        private static int ExportTakujitsuPdfCli(IServiceProvider provider, string outputDirectory, string purpose, string fromText, string daysText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-takujitsu-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            DateOnly from = DateOnly.TryParse(fromText, out DateOnly parsedFrom) ? parsedFrom : DateOnly.FromDateTime(DateTime.Now);
            int days = int.TryParse(daysText, out int parsedDays) ? parsedDays : 30;
            ChartResult chart = BuildSampleChartForCli(provider, out _);
            TakujitsuReportPdfResult result = provider.GetRequiredService<ITakujitsuReportPdfExporter>().Export(new TakujitsuReportPdfRequest(chart.Input.DisplayName, purpose, from, days, chart, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "takujitsu-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportKaiunTechoPdfCli(IServiceProvider provider, string outputDirectory, string yearText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-techo-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            int year = int.TryParse(yearText, out int parsedYear) ? parsedYear : DateTime.Now.Year;
            // Only 1901..2099 is accepted. The previous year's monthly rows are also built below,
            // so year minus one is always a year the engine is asked about.
            if (year < 1901 || year > 2099) {
                Console.Error.WriteLine("--export-techo-pdf は1901〜2099年に対応しています。");
                return 1;
            }
            ChartResult chart = BuildSampleChartForCli(provider, out _);
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            // Monthly rows from the year before are placed ahead of the target year's rows, so the
            // exporter gets two years of rows in date order.
            List<MonthlyFortuneRow> monthlyRows = engine.BuildMonthlyFortunes(chart, year - 1).Concat(engine.BuildMonthlyFortunes(chart, year)).ToList();
            // A range of one year starting at the target year, so index 0 is that year's annual
            // fortune.
            AnnualFortune annual = engine.BuildAnnualFortuneRange(chart, year, 1)[0];
            var calendarSvgs = new List<string>(12);
            // One day-calendar SVG per month, January to December, using the chart's void label.
            // The list always has 12 entries.
            for (int month = 1; month <= 12; month++) {
                IReadOnlyList<AuspiciousDay> days = AuspiciousDayCalculator.ForMonth(chart, year, month);
                calendarSvgs.Add(ChartSvgBuilder.DayCalendarSvg(days, year, month, chart.Profile.VoidLabel));
            }
            KaiunTechoPdfResult result = provider.GetRequiredService<IKaiunTechoPdfExporter>().Export(new KaiunTechoPdfRequest(chart.Input.DisplayName, year, chart, monthlyRows, annual, calendarSvgs, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "techo-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportMonthlyDeepReportPdfCli(IServiceProvider provider, string outputDirectory, string yearText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-monthly-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            int year = int.TryParse(yearText, out int parsedYear) ? parsedYear : DateTime.Now.Year;
            if (year < 1901 || year > 2099) {
                Console.Error.WriteLine("--export-monthly-pdf は1901〜2099年に対応しています。");
                return 1;
            }
            ChartResult chart = BuildSampleChartForCli(provider, out _);
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            // The same two-year row list as the techo export, for the same 1901..2099 range.
            List<MonthlyFortuneRow> monthlyRows = engine.BuildMonthlyFortunes(chart, year - 1).Concat(engine.BuildMonthlyFortunes(chart, year)).ToList();
            MonthlyDeepReportPdfResult result = provider.GetRequiredService<IMonthlyDeepReportPdfExporter>().Export(new MonthlyDeepReportPdfRequest(chart.Input.DisplayName, year, chart, monthlyRows, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "monthly-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportDiffReportPdfCli(IServiceProvider provider, string outputDirectory, string fromText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-diff-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            DateOnly today = DateOnly.FromDateTime(DateTime.Now);
            // The past window starts at --from or six months before today. The upcoming window
            // always covers today to six months ahead.
            DateOnly from = DateOnly.TryParse(fromText, out DateOnly parsedFrom) ? parsedFrom : today.AddMonths(-6);
            ChartResult chart = BuildSampleChartForCli(provider, out _);
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var solarTerms = provider.GetRequiredService<ISolarTermProvider>();
            IReadOnlyList<ChangeEvent> pastEvents = FortuneChangeTimelineBuilder.Build(engine, solarTerms, chart, from, today);
            IReadOnlyList<ChangeEvent> upcomingEvents = FortuneChangeTimelineBuilder.Build(engine, solarTerms, chart, today, today.AddMonths(6));
            // The flag for a previous session is passed as true here, unlike the batch export,
            // which sets it from the customer's real last session.
            DiffReportPdfResult result = provider.GetRequiredService<IDiffReportPdfExporter>().Export(new DiffReportPdfRequest(chart.Input.DisplayName, from, today, true, pastEvents, upcomingEvents, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "diff-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportFamilyMatrixPdfCli(IServiceProvider provider, string outputDirectory, string countText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-family-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            // A parsed count is clamped to 3..6, so --family-count 10 gives six members and 1
            // gives three; a missing or invalid count gives three.
            int count = int.TryParse(countText, out int parsedCount) ? Math.Clamp(parsedCount, 3, 6) : 3;
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var catalog = provider.GetRequiredService<IRuleSetCatalog>();
            // GetRequired is called with a fixed rule-set id, so this export does not depend on
            // the shell's selection.
            RuleSetDescriptor ruleSet = catalog.GetRequired("TAKAO_STANDARD");
            List<FamilyMatrixMember> members = SampleFamilyPool
                .Take(count)
                .Select(member => new FamilyMatrixMember(member.Name, engine.Calculate(new BirthProfile(member.Name, member.BirthDate, member.Gender), ruleSet.Profile, null)))
                .ToList();
            FamilyMatrixPdfResult result = provider.GetRequiredService<IFamilyMatrixPdfExporter>().Export(new FamilyMatrixPdfRequest("サンプル家", members, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "family-matrix-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportRuleSetComparisonPdfCli(IServiceProvider provider, string outputDirectory) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-ruleset-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var catalog = provider.GetRequiredService<IRuleSetCatalog>();
            var profile = new BirthProfile("サンプル 太郎", new DateOnly(1985, 6, 15), Gender.Male);
            // One entry per catalog rule set, all calculated from the same fixed profile, so the
            // PDF compares only the effect of the rules.
            List<RuleSetComparisonEntry> entries = catalog.GetAll()
                .Select(rs => new RuleSetComparisonEntry(rs.RuleSetId, rs.DisplayName, rs.Category, rs.Description, engine.Calculate(profile, rs.Profile, null)))
                .ToList();
            RuleSetComparisonPdfResult result = provider.GetRequiredService<IRuleSetComparisonPdfExporter>().Export(new RuleSetComparisonPdfRequest(profile.DisplayName, entries, outputPath, null, false, null));
            File.WriteAllText(Path.Combine(outputPath, "ruleset-comparison-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        /// <summary>
        /// Like the sample chart builder, but the name and birth date can be overridden while
        /// gender stays fixed. It uses the same 10-second wait for PreviewText.
        /// </summary>
        private static ChartResult BuildChartForThemeCli(IServiceProvider provider, string nameText, string birthText) {
            var shell = provider.GetRequiredService<ShellViewModel>();
            shell.IntakeDisplayName = string.IsNullOrWhiteSpace(nameText) ? "サンプル 太郎" : nameText.Trim();
            shell.IntakeBirthDateText = string.IsNullOrWhiteSpace(birthText) ? "1985/06/15" : birthText.Trim();
            shell.IntakeGenderText = "男";
            shell.ExecuteReadingCommand.Execute(null);
            for (int attempt = 0; attempt < 100 && string.IsNullOrEmpty(shell.PreviewText); attempt++) {
                Thread.Sleep(100);
            }
            return shell.LastChart ?? throw new InvalidOperationException("Chart calculation failed for CLI PDF export.");
        }

        private static int ExportLifeMapPdfCli(IServiceProvider provider, string outputDirectory, string yearsText, string birthText, string nameText, string designThemeId) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-lifemap-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            // Years default to 10 and must be 1..MaxThemeLifeMapCliYears. The check runs before
            // the chart is built, so an out-of-range value leaves no directory or file behind.
            int years = int.TryParse(yearsText, out int parsedYears) ? parsedYears : 10;
            if (years < 1 || years > MaxThemeLifeMapCliYears) {
                Console.Error.WriteLine($"--years は1〜{MaxThemeLifeMapCliYears}の範囲で指定してください（画面から選べる最大範囲と同じ上限です）。指定値: {years}");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            ChartResult chart = BuildChartForThemeCli(provider, nameText, birthText);
            var exporter = provider.GetRequiredService<ILifeMapPdfExporter>();
            // The target years are consecutive and start at the current local year: with --years 3
            // they are the current year and the next two.
            List<int> targetYears = Enumerable.Range(DateTime.Now.Year, years).ToList();
            LifeMapPdfResult result = exporter.Export(new LifeMapPdfRequest(chart.Input.DisplayName, chart, targetYears, outputPath, null, false, designThemeId, null, null, null, null));
            File.WriteAllText(Path.Combine(outputPath, "lifemap-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            // Success is judged by the exporter reporting an output path. When it is empty, its
            // message goes to standard error and the exit code is 1, though the result JSON has
            // already been written.
            if (!string.IsNullOrEmpty(result.OutputPath)) {
                return 0;
            }
            Console.Error.WriteLine(result.Message);
            return 1;
        }

        private static int ExportThemeDetailPdfCli(IServiceProvider provider, string outputDirectory, string themeText, string yearsText, string birthText, string nameText, string designThemeId) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-theme-pdf はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            // The theme is checked before years or output, so an unknown --theme fails with exit
            // code 1 and writes nothing.
            ThemeKind? theme = ParseThemeKind(themeText);
            if (!theme.HasValue) {
                Console.Error.WriteLine("--theme には wealth|health|relationship|career|moving のいずれかを指定してください。");
                return 1;
            }
            int years = int.TryParse(yearsText, out int parsedYears) ? parsedYears : 10;
            if (years < 1 || years > MaxThemeLifeMapCliYears) {
                Console.Error.WriteLine($"--years は1〜{MaxThemeLifeMapCliYears}の範囲で指定してください（画面から選べる最大範囲と同じ上限です）。指定値: {years}");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            ChartResult chart = BuildChartForThemeCli(provider, nameText, birthText);
            var exporter = provider.GetRequiredService<IThemeDetailPdfExporter>();
            List<int> targetYears = Enumerable.Range(DateTime.Now.Year, years).ToList();
            ThemeDetailPdfResult result = exporter.Export(new ThemeDetailPdfRequest(chart.Input.DisplayName, chart, theme.Value, targetYears, outputPath, null, false, designThemeId));
            File.WriteAllText(Path.Combine(outputPath, "theme-detail-pdf-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            if (!string.IsNullOrEmpty(result.OutputPath)) {
                return 0;
            }
            Console.Error.WriteLine(result.Message);
            return 1;
        }

        /// <summary>
        /// Matches English and Japanese keywords after trimming and lowercasing. Null or unknown
        /// text gives null, which the caller reports as an error.
        /// </summary>
        private static ThemeKind? ParseThemeKind(string text) {
            return (text ?? "").Trim().ToLowerInvariant() switch {
                "wealth" or "money" or "金運" => ThemeKind.Wealth,
                "health" or "健康" => ThemeKind.Health,
                "恋愛" or "結婚" or "relationship" or "love" => ThemeKind.Relationship,
                "career" or "仕事" or "転職" or "work" => ThemeKind.Career,
                "moving" or "移動" or "move" or "住まい" => ThemeKind.Moving,
                _ => null,
            };
        }

        private static int ExportMailDraftCli(IServiceProvider provider, string outputDirectory, string charsText, string themeText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-mail-draft はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            // The target length falls back to the builder's default when --chars is missing or not
            // an integer. The builder reports the bounds that the draft is checked against below.
            int targetChars = int.TryParse(charsText, out int parsedChars) ? parsedChars : MailDraftBuilder.DefaultTargetChars;
            MailDraftBuilder.CategoryOption category = MailDraftBuilder.ResolveCategoryFromLoose(themeText);
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var catalog = provider.GetRequiredService<IRuleSetCatalog>();
            var readingGenerator = provider.GetRequiredService<IProfessionalReadingTextGenerator>();
            RuleSetDescriptor ruleSet = catalog.GetRequired("TAKAO_STANDARD");
            var profile = new BirthProfile("サンプル 太郎", new DateOnly(1985, 6, 15), Gender.Male);
            ChartResult chart = engine.Calculate(profile, ruleSet.Profile, null);
            MailDraftBuilder.MailDraftResult draft = MailDraftBuilder.Build(readingGenerator.Generate(chart, category.ReadingTheme).DeliveryText, category.Id, targetChars);
            MailTemplateSet templates = provider.GetRequiredService<IMailTemplateStore>().Load();
            string name = profile.DisplayName;

            // Fills only the {customerName} and {category} placeholders. Other braces in the
            // stored templates are left as they are.
            string Fill(string template) {
                return template.Replace("{customerName}", name).Replace("{category}", category.Label);
            }

            // Greeting, body, closing and disclaimer are joined with blank lines. The same filled
            // pieces are passed separately to the PDF, so the text file and the PDF carry the same
            // wording.
            string mailText = $"{Fill(templates.Greeting)}\n\n{draft.Text}\n\n{Fill(templates.Closing)}\n\n{Fill(templates.Disclaimer)}";
            File.WriteAllText(Path.Combine(outputPath, "mail-draft.txt"), mailText, Encoding.UTF8);

            var pdfExporter = provider.GetRequiredService<IMailReadingPdfExporter>();
            var pdfRequest = new MailReadingPdfRequest(name, category.Label, targetChars, draft.Text, Fill(templates.Greeting), Fill(templates.Closing), Fill(templates.Disclaimer), outputPath, null, false);
            MailReadingPdfResult pdfResult = pdfExporter.Export(pdfRequest);

            // WithinBounds is true when CharCount is within LowerBound..UpperBound, both ends
            // included. For example, bounds 900..1100 accept counts of 900 and 1100 alike.
            var summary = new {
                Category = category.Label,
                TargetChars = targetChars,
                CharCount = draft.CharCount,
                LowerBound = draft.LowerBound,
                UpperBound = draft.UpperBound,
                WithinBounds = draft.CharCount >= draft.LowerBound && draft.CharCount <= draft.UpperBound,
                SectionCount = draft.UsedHeadings.Count,
                OutputPath = pdfResult.OutputPath,
                PageCount = pdfResult.PageCount,
            };
            File.WriteAllText(Path.Combine(outputPath, "mail-draft-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportLecturerKitCli(IServiceProvider provider, string outputDirectory, string birthText, string levelText, string scopeText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-lecturer-kit はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            // An unparsable or missing birth date falls back to a fixed sample date. The worksheet
            // uses a fixed label as the name and a fixed male gender.
            DateOnly birthDate = DateOnly.TryParse(birthText, out DateOnly parsedBirth) ? parsedBirth : new DateOnly(1985, 6, 15);
            // Only the exact Japanese word for intermediate selects Intermediate; any other text,
            // including English, gives Beginner.
            LecturerKitLevel level = (levelText ?? "").Trim() == "中級" ? LecturerKitLevel.Intermediate : LecturerKitLevel.Beginner;
            // The two Japanese scope labels select InsenOnly and ThroughYousen; anything else
            // gives Full.
            LecturerKitScope scope = (scopeText ?? "").Trim() switch {
                "陰占のみ" => LecturerKitScope.InsenOnly,
                "陽占まで" => LecturerKitScope.ThroughYousen,
                _ => LecturerKitScope.Full,
            };
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            RuleSetDescriptor ruleSet = provider.GetRequiredService<IRuleSetCatalog>().GetRequired("TAKAO_STANDARD");
            var profile = new BirthProfile("教材用命式", birthDate, Gender.Male);
            LecturerKitWorksheet worksheet = LecturerKitContentBuilder.Build(engine.Calculate(profile, ruleSet.Profile, null), scope, level);
            LecturerKitPdfRequest request = LecturerKitContentBuilder.ToPdfRequest(worksheet, "教材用命式", birthDate, Gender.Male, scope, level, outputPath, null, false);
            LecturerKitPdfResult result = provider.GetRequiredService<ILecturerKitPdfExporter>().Export(request);
            var summary = new {
                Scope = scope.ToString(),
                Level = level.ToString(),
                MaskedCellCount = worksheet.MaskedCellCount,
                TotalCellCount = worksheet.TotalCellCount,
                OutputPath = result.OutputPath,
                PageCount = result.PageCount,
            };
            File.WriteAllText(Path.Combine(outputPath, "lecturer-kit-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportFollowUpCli(IServiceProvider provider, string outputDirectory, string monthsText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-followup はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            // Months are clamped to 1..3: --months 6 gives 3, and a missing value gives 1.
            int months = int.TryParse(monthsText, out int parsedMonths) ? Math.Clamp(parsedMonths, 1, 3) : 1;
            DateOnly today = DateOnly.FromDateTime(DateTime.Now);
            // The customer store is initialized before searching, so a fresh database has its
            // schema before the query runs. The same order is used by the prep-sheet and batch
            // exports.
            provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            IReadOnlyList<CustomerListItemDto> customers = provider.GetRequiredService<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0), CancellationToken.None).GetAwaiter().GetResult();
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var solarTerms = provider.GetRequiredService<ISolarTermProvider>();
            // Events are detected for every returned customer, over the given number of months
            // from today, with null as the last argument.
            IReadOnlyList<FollowUpEvent> events = FollowUpDetector.DetectAll(
                engine,
                solarTerms,
                customers.Select(c => (c.CustomerId, c.DisplayName, c.BirthDate, c.Gender)),
                today,
                months,
                null);

            var dashboard = new {
                Today = today.ToString("yyyy-MM-dd"),
                Months = months,
                CustomerCount = customers.Count,
                EventCount = events.Count,
                ByKind = events.GroupBy(ev => ev.Kind).ToDictionary(g => g.Key, g => g.Count()),
                Events = events,
            };
            File.WriteAllText(Path.Combine(outputPath, "followup-dashboard-result.json"), JsonSerializer.Serialize(dashboard, IndentedJsonOptions), Encoding.UTF8);

            MailTemplateSet templates = provider.GetRequiredService<IMailTemplateStore>().Load();
            var letterExporter = provider.GetRequiredService<IFollowUpLetterPdfExporter>();
            // The letter goes to the customer of the first detected event. With no events it goes
            // to the first customer, and with no customers the placeholder branch below runs.
            CustomerListItemDto targetCustomer = events.Count > 0
                ? customers.FirstOrDefault(c => c.CustomerId == events[0].CustomerId)
                : customers.FirstOrDefault();

            FollowUpLetterPdfResult result;
            if (targetCustomer != null) {
                string Fill(string template) {
                    return template.Replace("{customerName}", targetCustomer.DisplayName).Replace("{category}", "今月のお便り");
                }

                // The chart uses the detector's default profile and the current year, not the
                // shell's selected rule set.
                ChartResult chart = engine.Calculate(new BirthProfile(targetCustomer.DisplayName, targetCustomer.BirthDate, targetCustomer.Gender), FollowUpDetector.DefaultProfile, today.Year);
                CockpitSnapshot snapshot = LiveCockpitSnapshotBuilder.Build(engine, solarTerms, chart, today);
                // Only that customer's events are put in the letter, though the dashboard JSON
                // lists the events of all customers.
                List<FollowUpEvent> customerEvents = events.Where(ev => ev.CustomerId == targetCustomer.CustomerId).ToList();
                result = letterExporter.Export(new FollowUpLetterPdfRequest(
                    targetCustomer.CustomerId,
                    targetCustomer.DisplayName,
                    snapshot.ThisMonthPillar.Kanji,
                    snapshot.ThisMonthShusei,
                    snapshot.ThisMonthJusei,
                    snapshot.ThisMonthIsTenchusatsu,
                    chart.Profile.VoidLabel,
                    customerEvents,
                    Fill(templates.Greeting),
                    Fill(templates.Closing),
                    Fill(templates.Disclaimer),
                    outputPath,
                    null,
                    false,
                    null));
            } else {
                // With no customers, a letter is still exported with dash fields and fixed
                // Japanese messages saying no customers are registered. Each run therefore leaves
                // a PDF and a result file.
                result = letterExporter.Export(new FollowUpLetterPdfRequest(
                    "",
                    "（対象者なし）",
                    "—",
                    "—",
                    "—",
                    false,
                    "天中殺",
                    Array.Empty<FollowUpEvent>(),
                    "現在、登録されている顧客がいません。",
                    "顧客をご登録いただくと、転機の検出とお便りの作成ができます。",
                    templates.Disclaimer,
                    outputPath,
                    null,
                    false,
                    null));
            }
            File.WriteAllText(Path.Combine(outputPath, "followup-letter-result.json"), JsonSerializer.Serialize(result, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportPrepSheetCli(IServiceProvider provider, string outputDirectory, string dateText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-prepsheet はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            DateOnly targetDate = DateOnly.TryParse(dateText, out DateOnly parsedDate) ? parsedDate : DateOnly.FromDateTime(DateTime.Now);
            // Both stores are initialized because the appointments come from the practice store
            // and the matching customers from the customer store.
            provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            // Up to 2000 appointments are fetched and kept only when their scheduled time,
            // converted to local time, falls on the target date. An appointment late at night in
            // another offset can therefore land on the neighbouring day.
            List<AppointmentDto> appointments = provider.GetRequiredService<ListAppointmentsUseCase>()
                .ExecuteAsync(2000, CancellationToken.None).GetAwaiter().GetResult()
                .Where(appointment => DateOnly.FromDateTime(appointment.ScheduledAt.LocalDateTime) == targetDate)
                .ToList();
            IReadOnlyList<CustomerListItemDto> customers = provider.GetRequiredService<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0), CancellationToken.None).GetAwaiter().GetResult();
            var listReadingSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
            var noteStore = provider.GetRequiredService<ICockpitNoteStore>();
            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var solarTerms = provider.GetRequiredService<ISolarTermProvider>();

            List<PrepSheetAppointmentInput> inputs = appointments.Select(appointment => {
                // Appointments link to customers only by display name, compared exactly with the
                // appointment name after trimming. If two customers share a name, the first one
                // listed is used; if none match, the sheet is built without a customer record.
                CustomerListItemDto customer = customers.FirstOrDefault(c => c.DisplayName == appointment.CustomerName.Trim());
                PrepSheetContentBuilder.CustomerLookup lookup = customer == null
                    ? null
                    : new PrepSheetContentBuilder.CustomerLookup(customer.CustomerId, customer.DisplayName, customer.BirthDate, customer.Gender);
                // The most recent session and the newest note by SavedAt are looked up only when a
                // customer matched; otherwise null is passed for both.
                ReadingSessionDto lastSession = customer == null
                    ? null
                    : listReadingSessions.ExecuteAsync(customer.CustomerId, 1, CancellationToken.None).GetAwaiter().GetResult().FirstOrDefault();
                CockpitNoteEntry latestNote = customer == null
                    ? null
                    : noteStore.Load(customer.CustomerId).OrderByDescending(n => n.SavedAt).FirstOrDefault();
                return PrepSheetContentBuilder.Build(engine, solarTerms, appointment, lookup, targetDate, lastSession, latestNote, null);
            }).ToList();

            PrepSheetPdfResult result = provider.GetRequiredService<IPrepSheetPdfExporter>().Export(new PrepSheetPdfRequest(targetDate, inputs, outputPath, null, false, null));
            var summary = new {
                TargetDate = targetDate.ToString("yyyy-MM-dd"),
                AppointmentCount = appointments.Count,
                OutputPath = result.OutputPath,
                PageCount = result.PageCount,
                Message = result.Message,
            };
            File.WriteAllText(Path.Combine(outputPath, "prepsheet-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportTextReportCli(IServiceProvider provider, string outputDirectory, string formatText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-text はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            string formatKey = (formatText ?? "").Trim().ToLowerInvariant();
            // "rtf" or "word" selects RTF; any other value, including none, gives plain text.
            TextReportFormat format = formatKey is "rtf" or "word" ? TextReportFormat.Rtf : TextReportFormat.PlainText;
            ChartResult chart = BuildSampleChartForCli(provider, out ShellViewModel shell);
            ReadingTextDto reading = provider.GetRequiredService<IProfessionalReadingTextGenerator>().Generate(chart, "総合");
            IReadOnlyList<ReadingLineDto> lines = ShellViewModel.BuildReportLines(chart, shell.MonthlyFortunes);
            PractitionerProfile practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
            TextReportExportResult result = provider.GetRequiredService<ITextReportExporter>().Export(new TextReportExportRequest(chart.Input.DisplayName, "総合鑑定", shell.SelectedRuleSetName, reading.DeliveryText, lines, outputPath, format, practitioner));
            var summary = new {
                Format = format.ToString(),
                OutputPath = result.OutputPath,
                BytesWritten = result.BytesWritten,
                Message = result.Message,
            };
            File.WriteAllText(Path.Combine(outputPath, "text-export-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportPremiumBatchCli(IServiceProvider provider, string outputDirectory, string kindsText, string yearText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-batch はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            int year = int.TryParse(yearText, out int parsedYear) ? parsedYear : DateTime.Now.Year;
            // The kinds list comes from the planner's parser. It drives both the per-customer loop
            // below and the Kinds field in the summary.
            IReadOnlyList<PremiumBatchKind> kinds = PremiumBatchPlanner.ParseKinds(kindsText);
            provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            IReadOnlyList<CustomerListItemDto> customers = provider.GetRequiredService<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0), CancellationToken.None).GetAwaiter().GetResult();
            PremiumBatchTargetSelection selection = PremiumBatchPlanner.SelectTargets(customers, null);
            // With no targets, a summary with zero created and zero errors is written and the exit
            // code is still 0. Customers skipped for a missing birth date are listed by name.
            if (selection.Targets.Count == 0) {
                var emptySummary = new {
                    Message = "対象0件（登録顧客がいないか、生年月日未登録のため対象がありません）。",
                    CustomerCount = customers.Count,
                    SkippedNoBirthDateNames = selection.SkippedNoBirthDateNames,
                    Kinds = kinds.Select(k => k.ToString()).ToArray(),
                    Created = 0,
                    Errors = 0,
                };
                File.WriteAllText(Path.Combine(outputPath, "batch-export-result.json"), JsonSerializer.Serialize(emptySummary, IndentedJsonOptions), Encoding.UTF8);
                return 0;
            }

            var engine = provider.GetRequiredService<ISanmeigakuCalculationEngine>();
            var solarTerms = provider.GetRequiredService<ISolarTermProvider>();
            var techoExporter = provider.GetRequiredService<IKaiunTechoPdfExporter>();
            var diffExporter = provider.GetRequiredService<IDiffReportPdfExporter>();
            var monthlyExporter = provider.GetRequiredService<IMonthlyDeepReportPdfExporter>();
            var listReadingSessions = provider.GetRequiredService<ListReadingSessionsUseCase>();
            DateOnly today = DateOnly.FromDateTime(DateTime.Now);
            var results = new List<PremiumBatchResultItem>();

            // Each target customer gets one chart for the requested year and one result row per
            // kind, successful or not. For example, 3 targets and 2 kinds give 6 rows.
            foreach (CustomerListItemDto customer in selection.Targets) {
                ChartResult chart;
                try {
                    chart = engine.Calculate(new BirthProfile(customer.DisplayName, customer.BirthDate, customer.Gender), FollowUpDetector.DefaultProfile, year);
                } catch (Exception ex) {
                    foreach (PremiumBatchKind kind in kinds) {
                        results.Add(new PremiumBatchResultItem(customer.DisplayName, kind, false, null, ex.Message));
                    }
                    continue;
                }

                foreach (PremiumBatchKind kind in kinds) {
                    // Each kind has its own try, so one failing PDF does not stop the other kinds
                    // or customers. Its exception message becomes the error text in that row.
                    try {
                        string outputFile;
                        switch (kind) {
                            case PremiumBatchKind.Techo: {
                                List<MonthlyFortuneRow> monthlyRows = engine.BuildMonthlyFortunes(chart, year - 1).Concat(engine.BuildMonthlyFortunes(chart, year)).ToList();
                                AnnualFortune annual = engine.BuildAnnualFortuneRange(chart, year, 1)[0];
                                var calendarSvgs = new List<string>(12);
                                for (int month = 1; month <= 12; month++) {
                                    IReadOnlyList<AuspiciousDay> days = AuspiciousDayCalculator.ForMonth(chart, year, month);
                                    calendarSvgs.Add(ChartSvgBuilder.DayCalendarSvg(days, year, month, chart.Profile.VoidLabel));
                                }
                                outputFile = techoExporter.Export(new KaiunTechoPdfRequest(customer.DisplayName, year, chart, monthlyRows, annual, calendarSvgs, outputPath, null, false, null)).OutputPath;
                                break;
                            }
                            case PremiumBatchKind.Diff: {
                                ReadingSessionDto lastSession = listReadingSessions.ExecuteAsync(customer.CustomerId, 1, CancellationToken.None).GetAwaiter().GetResult().FirstOrDefault();
                                bool hasPreviousSession = lastSession != null;
                                // The diff window starts at the customer's last reading-session
                                // date when one exists, and six months before today when none
                                // does.
                                DateOnly from = hasPreviousSession ? DateOnly.FromDateTime(lastSession.CreatedAt.LocalDateTime) : today.AddMonths(-6);
                                IReadOnlyList<ChangeEvent> pastEvents = FortuneChangeTimelineBuilder.Build(engine, solarTerms, chart, from, today);
                                IReadOnlyList<ChangeEvent> upcomingEvents = FortuneChangeTimelineBuilder.Build(engine, solarTerms, chart, today, today.AddMonths(6));
                                outputFile = diffExporter.Export(new DiffReportPdfRequest(customer.DisplayName, from, today, hasPreviousSession, pastEvents, upcomingEvents, outputPath, null, false, null)).OutputPath;
                                break;
                            }
                            case PremiumBatchKind.Monthly: {
                                List<MonthlyFortuneRow> monthlyRows = engine.BuildMonthlyFortunes(chart, year - 1).Concat(engine.BuildMonthlyFortunes(chart, year)).ToList();
                                outputFile = monthlyExporter.Export(new MonthlyDeepReportPdfRequest(customer.DisplayName, year, chart, monthlyRows, outputPath, null, false, null)).OutputPath;
                                break;
                            }
                            default:
                                // Reached only if the parser yields a kind without a case here; it
                                // is recorded as a failed row like any other exception.
                                throw new InvalidOperationException($"Unknown kind: {kind}");
                        }
                        results.Add(new PremiumBatchResultItem(customer.DisplayName, kind, true, outputFile, null));
                    } catch (Exception ex) {
                        results.Add(new PremiumBatchResultItem(customer.DisplayName, kind, false, null, ex.Message));
                    }
                }
            }

            int created = results.Count(r => r.Success);
            int errors = results.Count(r => !r.Success);
            var summary = new {
                Year = year,
                Kinds = kinds.Select(k => k.ToString()).ToArray(),
                TargetCustomerCount = selection.Targets.Count,
                SkippedNoBirthDateNames = selection.SkippedNoBirthDateNames,
                Created = created,
                Errors = errors,
                Results = results,
            };
            File.WriteAllText(Path.Combine(outputPath, "batch-export-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportIcsCli(IServiceProvider provider, string outputDirectory, string fromText, string daysText) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-ics はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            DateOnly from = DateOnly.TryParse(fromText, out DateOnly parsedFrom) ? parsedFrom : DateOnly.FromDateTime(DateTime.Now);
            // Days fall back to 31 and are raised to at least 1: --days 0 or -5 both give 1.
            int days = int.TryParse(daysText, out int parsedDays) ? Math.Max(parsedDays, 1) : 31;
            provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            // Up to 5000 appointments are fetched; the exporter is given the from date and day
            // count to pick the ones in range.
            IReadOnlyList<AppointmentDto> appointments = provider.GetRequiredService<ListAppointmentsUseCase>().ExecuteAsync(5000, CancellationToken.None).GetAwaiter().GetResult();
            IcsExportResult result = provider.GetRequiredService<IIcsExporter>().Export(new IcsExportRequest(appointments, from, days, outputPath));
            var summary = new {
                FromDate = from.ToString("yyyy-MM-dd"),
                Days = days,
                EventCount = result.EventCount,
                OutputPath = result.OutputPath,
                Message = result.Message,
            };
            File.WriteAllText(Path.Combine(outputPath, "ics-export-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            return 0;
        }

        private static int ExportSnsCli(IServiceProvider provider, string outputDirectory, string dateText, string templateText, string sizeText, string colorText, bool exportWeek) {
            if (!AppEdition.IsPremium) {
                Console.Error.WriteLine("--export-sns はプロプレミアム版限定の機能です（このビルドでは無効です）。");
                return 1;
            }
            string outputPath = Path.GetFullPath(outputDirectory);
            Directory.CreateDirectory(outputPath);
            DateOnly date = DateOnly.TryParse(dateText, out DateOnly parsedDate) ? parsedDate : DateOnly.FromDateTime(DateTime.Now);

            // Template "2" is born-today, "3" is the week calendar, and any other value, including
            // none, is today's kanji.
            SnsCardTemplateKind template = (templateText ?? "1").Trim() switch {
                "2" => SnsCardTemplateKind.BornToday,
                "3" => SnsCardTemplateKind.WeekCalendar,
                _ => SnsCardTemplateKind.TodayKanji,
            };
            string sizeKey = (sizeText ?? "square").Trim().ToLowerInvariant();
            SnsCardSizeKind size = sizeKey is "portrait" or "tate" or "縦長" ? SnsCardSizeKind.Portrait : SnsCardSizeKind.Square;
            SnsCardColorThemeKind color = (colorText ?? "white").Trim().ToLowerInvariant() switch {
                "navy" or "紺地" => SnsCardColorThemeKind.Navy,
                "kinari" or "生成り" => SnsCardColorThemeKind.Kinari,
                _ => SnsCardColorThemeKind.White,
            };

            ChartResult chart = BuildSampleChartForCli(provider, out _);
            PractitionerProfile practitioner = provider.GetRequiredService<IPractitionerProfileStore>().Load();
            var exporter = provider.GetRequiredService<ISnsCardImageExporter>();
            var request = new SnsCardExportRequest(template, chart, date, size, color, practitioner, outputPath);
            // Week mode exports several cards and single mode one card. Both write to the same
            // result file name, with Mode telling them apart.
            if (exportWeek) {
                IReadOnlyList<SnsCardExportResult> results = exporter.ExportWeek(request);
                var summary = new { Mode = "week", Count = results.Count, Files = results };
                File.WriteAllText(Path.Combine(outputPath, "sns-export-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            } else {
                SnsCardExportResult result = exporter.Export(request);
                var summary = new { Mode = "single", File = result };
                File.WriteAllText(Path.Combine(outputPath, "sns-export-result.json"), JsonSerializer.Serialize(summary, IndentedJsonOptions), Encoding.UTF8);
            }
            return 0;
        }

        private static int TestCreateCustomerCli(IServiceProvider provider, string name, string birthText, string genderText, string outPath) {
            DateOnly birthDate = DateOnly.TryParse(birthText, out DateOnly parsedBirth) ? parsedBirth : new DateOnly(1985, 6, 15);
            // English or Japanese male and female are accepted after lowercasing; anything else,
            // including no value, is stored as Unknown.
            Gender gender = (genderText ?? "").Trim().ToLowerInvariant() switch {
                "female" or "女" => Gender.Female,
                "male" or "男" => Gender.Male,
                _ => Gender.Unknown,
            };
            provider.GetRequiredService<InitializeCustomerStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            // Creates a real customer through the normal use case with a memo marking it as a QA
            // record. The new id is printed, and also written to --out when given, so a later
            // --test-delete-customer can remove it.
            CustomerDetailDto customer = provider.GetRequiredService<CreateCustomerUseCase>()
                .ExecuteAsync(new CreateCustomerRequest(name, "", birthDate, null, gender, "", "QA検証用（自動削除予定）"), CancellationToken.None)
                .GetAwaiter().GetResult();
            if (outPath != null) {
                File.WriteAllText(outPath, customer.CustomerId);
            }
            Console.WriteLine(customer.CustomerId);
            return 0;
        }

        private static int TestDeleteCustomerCli(IServiceProvider provider, string customerId) {
            provider.GetRequiredService<DeleteCustomerUseCase>().ExecuteAsync(customerId, CancellationToken.None).GetAwaiter().GetResult();
            return 0;
        }

        private static int TestCreateAppointmentCli(IServiceProvider provider, string customerName, string atText, string theme) {
            DateTimeOffset scheduledAt = DateTimeOffset.TryParse(atText, out DateTimeOffset parsedAt) ? parsedAt : DateTimeOffset.Now;
            provider.GetRequiredService<InitializePracticeStoreUseCase>().ExecuteAsync(CancellationToken.None).GetAwaiter().GetResult();
            var appointment = provider.GetRequiredService<CreateAppointmentUseCase>()
                .ExecuteAsync(new CreateAppointmentRequest(customerName, scheduledAt, 10000, theme, "予約", "QA検証用"), CancellationToken.None)
                .GetAwaiter().GetResult();
            Console.WriteLine(appointment.AppointmentId);
            return 0;
        }

        private static int TestDeleteAppointmentCli(IServiceProvider provider, string appointmentId) {
            // Deletes the row with a parameterized SQL statement on a connection from the shared
            // factory, bypassing the appointment use cases. The printed count is 0 when no row had
            // that id.
            using var connection = provider.GetRequiredService<ISqliteConnectionFactory>().Open();
            using var command = connection.CreateCommand();
            command.CommandText = "DELETE FROM appointments WHERE appointment_id = @id;";
            command.Parameters.AddWithValue("@id", appointmentId);
            int deleted = command.ExecuteNonQuery();
            Console.WriteLine($"deleted={deleted}");
            return 0;
        }

        /// <summary>
        /// Maps a lowercased screen name to a screen; every unknown name opens the chart workbench.
        /// Selecting the follow-up center also runs its refresh command, so it opens with current
        /// data.
        /// </summary>
        private static void ApplyScreen(ShellViewModel shell, string screen) {
            string key = screen.ToLowerInvariant();
            shell.SelectedScreen = key switch {
                "diagnostics" or "first-run" => AppScreen.FirstRunDiagnostics,
                "activation" or "manual-activation" => AppScreen.ManualActivation,
                "dashboard" => AppScreen.Dashboard,
                "customers" or "customer" => AppScreen.CustomerManagement,
                "intake" => AppScreen.IntakeExecution,
                "workbench" or "meishiki" or "jintai" or "chart" => AppScreen.ChartWorkbench,
                "learning" or "study" or "gakushu" => AppScreen.Learning,
                "tenchusatsu" or "details" or "isou" => AppScreen.ChartDetails,
                "techniques" or "advanced" or "kaiun" => AppScreen.AdvancedTechniques,
                "rokushin" or "aptitude" or "kanmei" or "life" => AppScreen.LifeReading,
                "structure" or "shukumei" or "strength" or "destiny" => AppScreen.DestinyAnalysis,
                "cosmic" or "wheel" or "uchuban" or "cosmic-wheel" => AppScreen.CosmicWheel,
                "cycles" or "fortune" => AppScreen.FortuneCycles,
                "comparison" or "ruleset" => AppScreen.RuleSetComparison,
                "compatibility" => AppScreen.Compatibility,
                "editor" or "reading-editor" => AppScreen.ReadingTextEditor,
                "pdf" => AppScreen.PdfReport,
                "ruleset-settings" => AppScreen.RuleSetSettings,
                "master-data" or "master" => AppScreen.MasterDataManagement,
                "practice" or "appointments" => AppScreen.Practice,
                "assistant" or "chat" or "ai-assistant" or "ai" => AppScreen.AiAssistant,
                "settings" => AppScreen.Settings,
                "studio" or "report-studio" => AppScreen.ReportStudio,
                "perpetual" or "calendar" or "manreki" or "perpetual-calendar" => AppScreen.PerpetualCalendar,
                "cockpit" or "live" or "live-cockpit" => AppScreen.LiveCockpit,
                "bunko" or "library" or "library-viewer" => AppScreen.LibraryViewer,
                "mail-pack" or "mailpack" or "mail" => AppScreen.MailReadingPack,
                "lecturer" or "lecturer-kit" or "kit" => AppScreen.LecturerKit,
                "follow-up" or "followup" or "follow" or "followup-center" => AppScreen.FollowUpCenter,
                "studio-sns" or "sns-studio" or "sns" => AppScreen.SnsStudio,
                "presentation-mode" or "present" or "presentation" => AppScreen.PresentationMode,
                "themes" or "lifemap" or "theme-lifemap" => AppScreen.ThemeLifeMap,
                "wealth" or "theme-wealth" => AppScreen.ThemeWealth,
                "health" or "theme-health" => AppScreen.ThemeHealth,
                "relationship" or "theme-relationship" => AppScreen.ThemeRelationship,
                "career" or "theme-career" => AppScreen.ThemeCareer,
                "moving" or "theme-moving" => AppScreen.ThemeMoving,
                _ => AppScreen.ChartWorkbench,
            };
            if (shell.SelectedScreen == AppScreen.FollowUpCenter) {
                shell.RefreshFollowUpCenterCommand.Execute(null);
            }
        }

        private static void RunAiTest(IServiceProvider provider, string path) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var polisher = provider.GetRequiredService<ILocalTextPolisher>();
            string sample;
            // The check looks for the exact --ai-test-short flag on the process command line. With
            // it, a short fixed Japanese sample is used; without it, the shell's current preview
            // text, which is empty when no reading has run.
            if (Environment.GetCommandLineArgs().Any(arg => arg.Equals("--ai-test-short", StringComparison.OrdinalIgnoreCase))) {
                sample = "【人体星図（十大主星）】\n胸に貫索星を持ち、一度決めたことを曲げない芯の強さが持ち味です。\n初年期は天南星で、勢いよく前へ出て挑戦した時期になりやすいです。";
            } else {
                var shell = provider.GetRequiredService<ShellViewModel>();
                sample = shell.PreviewText ?? "";
            }
            var stopwatch = Stopwatch.StartNew();
            // Polishing runs on a pool thread and blocks until done, as in the download branch.
            // The stopwatch measures only this call.
            LocalTextPolishResultDto result = Task.Run(() => polisher.PolishAsync(sample, CancellationToken.None)).GetAwaiter().GetResult();
            stopwatch.Stop();
            var report = new {
                ModelDetected = provider.GetRequiredService<LlamaServerHost>().ModelPath,
                UsedLocalModel = result.UsedLocalModel,
                Mode = result.Mode,
                ElapsedMs = stopwatch.ElapsedMilliseconds,
                InputLength = sample.Length,
                OutputLength = result.Text.Length,
                Input = sample,
                Output = result.Text,
                Notes = result.Notes,
            };
            File.WriteAllText(path, JsonSerializer.Serialize(report, IndentedJsonOptions), Encoding.UTF8);
        }

        private static void RunChatTest(IServiceProvider provider, string path, string question) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var shell = provider.GetRequiredService<ShellViewModel>();
            var stopwatch = Stopwatch.StartNew();
            // The chat input is set and the send command awaited on a pool thread, so the blocked
            // UI thread does not have to run the await's continuation.
            Task.Run(async () => {
                shell.ChatInput = question;
                await shell.SendChatCommand.ExecuteAsync(null);
            }).GetAwaiter().GetResult();
            stopwatch.Stop();
            // The answer is the last message that is neither from the user nor the welcome text.
            // If there is none, a fixed Japanese placeholder meaning "no answer" is reported.
            string answer = shell.ChatMessages.LastOrDefault(m => !m.IsUser && !m.IsWelcome)?.Text ?? "(回答なし)";
            var report = new {
                Question = question,
                Answer = answer,
                ElapsedMs = stopwatch.ElapsedMilliseconds,
                ChartLoaded = shell.LastChart != null,
                AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(report, IndentedJsonOptions), Encoding.UTF8);
        }

        private static void RunSocialPostTest(IServiceProvider provider, string path) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var shell = provider.GetRequiredService<ShellViewModel>();
            var stopwatch = Stopwatch.StartNew();
            Task.Run(async () => {
                await shell.GenerateSocialPostCommand.ExecuteAsync(null);
            }).GetAwaiter().GetResult();
            stopwatch.Stop();
            string displayName = shell.LastChart?.Input.DisplayName;
            string draft = shell.SocialPostDraftText;
            // True only when both the chart's display name and the draft are present and the draft
            // contains the name, compared ordinally. A missing name or draft gives false.
            bool containsCustomerName = !string.IsNullOrWhiteSpace(displayName) && !string.IsNullOrEmpty(draft) && draft.Contains(displayName, StringComparison.Ordinal);
            var report = new {
                DisplayNameOnChart = displayName,
                DraftText = draft,
                Status = shell.SocialPostStatus,
                ContainsCustomerName = containsCustomerName,
                ElapsedMs = stopwatch.ElapsedMilliseconds,
                ChartLoaded = shell.LastChart != null,
                AiAvailable = provider.GetRequiredService<LlamaServerHost>().IsAvailable(),
            };
            File.WriteAllText(path, JsonSerializer.Serialize(report, IndentedJsonOptions), Encoding.UTF8);
        }

        private static void RunSelfTest(IServiceProvider provider, string path) {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            var shell = provider.GetRequiredService<ShellViewModel>();
            // Startup state is captured before StartWorkCommand runs, so the report can compare
            // the shell as it was built with its state after a reading.
            ChartResult startupChart = shell.LastChart;
            string startupPillars = startupChart == null ? "—" : string.Join(" / ", startupChart.Pillars.Select(p => p.Pillar.Kanji));
            string startupScreen = shell.CurrentScreenTitle;
            bool startupIsLocked = shell.IsLocked;
            bool startupNavEnabled = shell.IsNavigationEnabled;

            shell.StartWorkCommand.Execute(null);
            // The first customer is selected, or null when the list is empty, before the reading
            // runs. The wait is at most 50 polls of 100 ms, about 5 seconds, half the export
            // helpers' limit.
            shell.SelectedCustomer = shell.Customers.FirstOrDefault();
            shell.ExecuteReadingCommand.Execute(null);
            for (int attempt = 0; attempt < 50 && string.IsNullOrEmpty(shell.PreviewText); attempt++) {
                Thread.Sleep(100);
            }
            ChartResult chart = shell.LastChart;
            TrialProbeResult trial = ProbeTrialInputWindow(shell);

            var report = new {
                Result = "PASS",
                IsTrialAtStartup = shell.IsTrial,
                TrialWindow = $"{TrialInputPolicy.WindowStart:yyyy/MM/dd}〜{TrialInputPolicy.WindowEnd:yyyy/MM/dd}",
                TrialProductName = trial.ProductName,
                TrialIsLocked = trial.IsLocked,
                TrialNavCount = trial.NavCount,
                TrialNavScreens = trial.NavScreens,
                TrialRuleSetCount = trial.RuleSetCount,
                TrialRejectsOutOfRange = trial.RejectsOutOfRange,
                TrialRejectMessageShown = trial.RejectMessageShown,
                TrialAcceptsInRange = trial.AcceptsInRange,
                ProductName = shell.ProductName,
                CurrentScreenTitle = shell.CurrentScreenTitle,
                RecommendedAiMode = shell.RecommendedAiMode,
                LicenseState = shell.LicenseState,
                NavCount = shell.NavItems.Count,
                RuleSetCount = shell.RuleSets.Count,
                CustomerCount = shell.Customers.Count,
                CustomerSource = shell.CustomersAreSampleFallback ? "sample-fallback" : "database",
                DiagnosticsCount = shell.DiagnosticsLines.Count,
                ProductNameHasOnlyPublicTitle = shell.ProductName == "算命学プロ鑑定ソフト",
                StartupChartComputed = startupChart != null,
                StartupPillars = startupPillars,
                StartupScreen = startupScreen,
                StartupIsLocked = startupIsLocked,
                StartupNavEnabled = startupNavEnabled,
                ScreenAfterReading = shell.CurrentScreenTitle,
                ReadingExecuted = chart != null && !string.IsNullOrEmpty(shell.PreviewText),
                Genmei = chart?.Genmei,
                JintaiStars = chart == null ? "" : string.Join("/", chart.JintaiStars.Select(star => star.Position + star.Star)),
                Jusei = chart == null ? "" : string.Join("/", chart.JuseiEntries.Select(entry => $"{entry.Period}{entry.Star}{entry.Energy}")),
                EnergyTotal = chart?.EnergyTotal ?? 0,
                Tenchusatsu = chart?.Tenchusatsu.GroupName,
                Shugojin = chart?.Shugojin?.PrimaryStems,
                IsouCount = chart?.IsouHits.Count ?? 0,
                AbnormalKanshi = chart == null ? "" : string.Join("・", chart.AbnormalKanshi.Select(hit => hit.Position + hit.Kanji)),
                ShukumeiChusatsu = chart == null ? "" : string.Join("・", chart.ShukumeiChusatsu.Pillars),
                HonnouStrongest = chart == null ? "" : string.Join("・", chart.Honnou.Strongest),
                KaiunElement = chart?.KaiunGuide.Element,
                BirthdayAlertCount = shell.BirthdayAlerts.Count,
                TenchusatsuAlertCount = shell.TenchusatsuAlerts.Count,
                LuckCycleCount = chart?.LuckCycles.Count ?? 0,
                LuckStartNote = chart?.LuckStartNote,
                AnnualFortuneCount = chart?.AnnualFortunes.Count ?? 0,
                MonthlyFortuneCount = shell.MonthlyFortunes.Count,
                RuleSetComparisonCount = shell.RuleSetComparisonRows.Count,
                AuspiciousDayCount = shell.AuspiciousDays.Count,
                AppointmentCount = shell.Appointments.Count,
                ReadingLength = (shell.PreviewText ?? string.Empty).Length,
                ReadingSectionCount = (shell.PreviewText ?? string.Empty).Split('【').Length - 1,
                ReadingPreviewHead = (shell.PreviewText ?? string.Empty).Length > 40 ? shell.PreviewText.Substring(0, 40) : shell.PreviewText,
            };
            File.WriteAllText(path, JsonSerializer.Serialize(report, IndentedJsonOptions));
        }

        /// <summary>
        /// Checks the trial birth-date window by temporarily deactivating the shell and setting
        /// dates just outside and at the window's start. The checks rely on the IntakeBirthDateText
        /// setter recalculating the chart: an unchanged chart reference means the out-of-range date
        /// was refused. The finally block restores birth text, activation and screen, so the
        /// self-test report that follows sees the earlier state.
        /// </summary>
        private static TrialProbeResult ProbeTrialInputWindow(ShellViewModel shell) {
            bool wasActivated = shell.IsActivated;
            string originalBirthDateText = shell.IntakeBirthDateText;
            AppScreen originalScreen = shell.SelectedScreen;
            try {
                shell.IsActivated = false;
                // Navigation items, rule sets, product name and lock state are read after
                // IsActivated is set to false, so they describe the trial view.
                int navCount = shell.NavItems.Count;
                string navScreens = string.Join("/", shell.NavItems.Select(n => n.Screen));
                int ruleSetCount = shell.RuleSets.Count;
                string productName = shell.ProductName;
                bool isLocked = shell.IsLocked;
                ChartResult chartBefore = shell.LastChart;

                shell.StatusMessage = null;
                // The day after WindowEnd is the nearest date outside the window. Clearing
                // StatusMessage first ensures that a matching message comes from this attempt.
                shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
                bool rejectsOutOfRange = ReferenceEquals(shell.LastChart, chartBefore);
                bool rejectMessageShown = shell.StatusMessage == TrialInputPolicy.OutOfRangeMessage;

                shell.StatusMessage = null;
                shell.IntakeBirthDateText = TrialInputPolicy.WindowStart.ToString("yyyy/MM/dd");
                // WindowStart is the earliest allowed date. It passes only when a chart exists and
                // its birth date equals that start.
                bool acceptsInRange = shell.LastChart != null && shell.LastChart.Input.BirthDate == TrialInputPolicy.WindowStart;

                return new TrialProbeResult(productName, isLocked, navCount, navScreens, ruleSetCount, rejectsOutOfRange, rejectMessageShown, acceptsInRange);
            } finally {
                shell.IntakeBirthDateText = originalBirthDateText;
                shell.IsActivated = wasActivated;
                shell.SelectedScreen = originalScreen;
            }
        }

        /// <summary>
        /// Carries the values read in the trial view out of the try block, so they survive the
        /// restoring finally block and reach the self-test report.
        /// </summary>
        private sealed record TrialProbeResult(
            string ProductName,
            bool IsLocked,
            int NavCount,
            string NavScreens,
            int RuleSetCount,
            bool RejectsOutOfRange,
            bool RejectMessageShown,
            bool AcceptsInRange);
    }
}
