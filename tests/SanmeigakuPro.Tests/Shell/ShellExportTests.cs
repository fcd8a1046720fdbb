/*
 * Drives the shell view model's export, report and practice commands end to end through a
 * ShellHost built as activated. Each test sets view-model inputs, runs a command, and checks the
 * status text. Written reads the status's last line as the written file's path, checks that the
 * file exists in the expected folder, and the PDF text is then searched for a name or heading.
 * HOME and XDG_DATA_HOME are process-wide, so the class runs in a collection without
 * parallelization, and Dispose puts both variables back.
 */
using FortuneKit.Application.Customers;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Tests.Pdf;

namespace SanmeigakuPro.Tests.Shell;

/// <summary>The chart JSON and the portable backup go under the user's Documents / local data folders, so HOME is moved.</summary>
[CollectionDefinition(nameof(HomeFolder), DisableParallelization = true)]
public sealed class HomeFolder;

/// <summary>The shell's export and practice commands, run from the view model through the real exporters.</summary>
[Collection(nameof(HomeFolder))]
public sealed class ShellExportTests : IDisposable
{
    /// <summary>
    /// The licence token is saved inside the host's constructor, before Shell is first resolved, so
    /// every command runs as a licensed shell.
    /// </summary>
    private readonly ShellHost _host = new(activated: true);
    /// <summary>
    /// Both variables are captured at construction so Dispose can restore them, even when a
    /// previous value was null.
    /// </summary>
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");
    private readonly string? _xdgData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
    private ShellViewModel Shell => _host.Shell;
    private string Out => Path.Combine(_host.Folder, "out");
    /// <summary>
    /// Home lies inside the host folder, so it is deleted together with the host.
    /// </summary>
    private string Home => Path.Combine(_host.Folder, "home");

    public ShellExportTests()
    {
        // Unix answers these folders only while they exist, as they always do on Windows.
        Directory.CreateDirectory(Path.Combine(Home, "Documents"));
        Directory.CreateDirectory(Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("HOME", Home);
        // With XDG_DATA_HOME cleared, .NET on Unix resolves local application data to
        // HOME/.local/share. That is where the backup test expects app-state.json.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        // Exports then go through the folder picker, which answers Out. Out is not created here,
        // so its absence at the end of the last test proves that nothing was written.
        Shell.AskPdfLocationEachTime = true;
        _host.Dialogs.PickedFolder = Out;
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _xdgData);
        _host.Dispose();
    }

    /// <summary>A saved customer read from the intake, as the reading screen does.</summary>
    private async Task ReadAsync(string name = "山田 花子", string birth = "1990/03/05")
    {
        // The intake fields must be set before CreateCustomerCommand, and the reading must run
        // after it. The reading sets the LastChart that most exports require.
        Shell.IntakeDisplayName = name;
        Shell.IntakeGenderText = "女";
        Shell.IntakeBirthDateText = birth;
        Shell.ReadingTheme = "総合鑑定";
        Shell.CreateCustomerCommand.Execute(null);
        await Shell.ExecuteReadingCommand.ExecuteAsync(null);
    }

    /// <summary>The status ends with the written file's path, which lies in the picked folder.</summary>
    private string Written(string? status, string? folder = null)
    {
        // The index [^1] takes the segment after the last newline. A status with no newline is
        // taken whole as the path.
        var path = status!.Split('\n')[^1];
        // The status is passed as the failure message, so a failed export shows its own text.
        Assert.True(File.Exists(path), status);
        // When folder is null the picked Out folder is expected. The chart JSON and backup tests
        // pass their fixed Documents folders instead.
        Assert.Equal(folder ?? Out, Path.GetDirectoryName(path));
        return path;
    }

    private static string PdfText(string path) => PdfTestKit.Text(path);

    [Fact]
    public async Task PdfReport_EachKind_ExportedAndPreviewed()
    {
        // The two extra customers give the compatibility step a partner B who differs from the
        // read customer.
        _host.AddCustomers(2);
        await ReadAsync();
        foreach (var kind in new[] { "standard", "summary", "annual", "lifetime" })
        {
            await Shell.ExportPdfReportCommand.ExecuteAsync(kind);
            // The expected name has no inner space, unlike the intake name used by ReadAsync.
            Assert.Contains("山田花子", PdfText(Written(Shell.PdfStatusMessage)));
            await Shell.RefreshPreviewCommand.ExecuteAsync(kind);
            Assert.NotEmpty(Shell.PreviewPages);
            // The preview status must begin with the total page count, so it must agree with
            // PreviewPages.
            Assert.StartsWith($"全{Shell.PreviewPages.Count}ページ", Shell.PreviewStatus);
        }

        Shell.SelectedCompatibilityCustomerB = Shell.Customers.First(c => c.DisplayName != "山田 花子");
        Shell.ExecuteCompatibilityCommand.Execute(null);
        await Shell.ExportPdfReportCommand.ExecuteAsync("compatibility");
        Assert.Contains(Shell.SelectedCompatibilityCustomerB.DisplayName, PdfText(Written(Shell.PdfStatusMessage)));
        // The pages are cleared first, so the NotEmpty that follows proves the compatibility
        // preview filled them again.
        Shell.PreviewPages.Clear();
        await Shell.RefreshPreviewCommand.ExecuteAsync("compatibility");
        Assert.NotEmpty(Shell.PreviewPages);
    }

    [Fact]
    public async Task TextReport_TxtAndRtf()
    {
        await ReadAsync();
        foreach (var (label, ext) in new[] { ("txt", ".txt"), ("rtf", ".rtf") })
        {
            Shell.SelectedTextExportFormatLabel = label;
            await Shell.ExportTextReportCommand.ExecuteAsync(null);
            var path = Written(Shell.TextExportStatus);
            Assert.Equal(ext, Path.GetExtension(path));
            Assert.Equal(label == "txt", File.ReadAllBytes(path)[..3].SequenceEqual(new byte[] { 0xEF, 0xBB, 0xBF })); // BOM for txt only
            Assert.Contains(label == "txt" ? "山田 花子" : "\\u23665?\\u30000?", File.ReadAllText(path)); // 山田 as RTF escapes
        }
    }

    [Fact]
    public async Task Ics_OfTheAppointmentsShown()
    {
        // The appointment falls on the first day of the 31-day window set below, so the exported
        // calendar must contain it.
        Shell.NewAppointmentName = "田中 様";
        Shell.NewAppointmentDate = "2026/07/01 10:00";
        Shell.AddAppointmentCommand.Execute(null);
        (Shell.IcsFromText, Shell.IcsDaysText) = ("2026/07/01", "31");

        await Shell.ExportIcsCommand.ExecuteAsync(null);

        var ics = File.ReadAllText(Written(Shell.IcsExportStatus));
        Assert.Contains("BEGIN:VEVENT", ics);
        Assert.Contains("田中 様", ics);
    }

    [Fact]
    public async Task Takujitsu_ScannedAndExported()
    {
        await ReadAsync();
        (Shell.TakujitsuSelectedPurpose, Shell.TakujitsuFromText, Shell.TakujitsuDaysText) = (Shell.TakujitsuPurposeOptions[0], "2026/07/01", "30");

        // A 30-day window gives one candidate per day, 30 in all. The status must quote how many
        // of these are marked recommended.
        Shell.ScanTakujitsuCommand.Execute(null);
        Assert.Equal(30, Shell.TakujitsuCandidates.Count);
        Assert.Contains($"{Shell.TakujitsuCandidates.Count(r => r.IsRecommended)}日", Shell.TakujitsuStatus);

        await Shell.ExportTakujitsuPdfCommand.ExecuteAsync(null);
        var pdf = PdfText(Written(Shell.PdfStatusMessage));
        Assert.Contains(Shell.TakujitsuPurposeOptions[0], pdf);
        Assert.Contains("候補日一覧", pdf);
    }

    [Fact]
    public async Task KaiunTecho_AndMonthlyDeepReport()
    {
        await ReadAsync();
        // One assignment gives both exports the same year.
        Shell.KaiunTechoYearText = Shell.MonthlyDeepReportYearText = "2026";

        await Shell.ExportKaiunTechoPdfCommand.ExecuteAsync(null);
        Assert.Contains("2026", PdfText(Written(Shell.PdfStatusMessage)));
        await Shell.ExportMonthlyDeepReportPdfCommand.ExecuteAsync(null);
        var monthly = PdfText(Written(Shell.MonthlyDeepReportStatus));
        Assert.Contains("山田花子", monthly);
        // The monthly report must reach month 12 of the chosen year.
        Assert.Contains("2026年12月の深掘り", monthly);
    }

    [Fact]
    public async Task ChangeReport_ListedSinceTheLastReading_AndExported()
    {
        await ReadAsync();
        Shell.RefreshDiffReportCommand.Execute(null);
        // Right after a reading, the basis is the last reading's date, today. The override then
        // moves the basis six months back, so the since list fills and the label marks it as set
        // by hand.
        Assert.Equal($"基準日（前回鑑定日）: {DateTime.Today:yyyy/MM/dd}", Shell.DiffReportBasisLabel);
        Shell.DiffReportFromDateOverride = DateTime.Today.AddMonths(-6);

        Shell.RefreshDiffReportCommand.Execute(null);
        Assert.NotEmpty(Shell.DiffReportSinceEvents);
        Assert.NotEmpty(Shell.DiffReportUpcomingEvents);
        Assert.Contains("（手動指定）", Shell.DiffReportBasisLabel);

        await Shell.ExportDiffReportPdfCommand.ExecuteAsync(null);
        Assert.Contains("山田花子", PdfText(Written(Shell.DiffReportStatus)));
    }

    [Fact]
    public async Task FamilyMatrix_AndRuleSetComparison()
    {
        _host.AddCustomers(3);
        Shell.SearchCustomersCommand.Execute(null);
        // SearchCustomersCommand fills GroupMembers. Every member is selected, so all three
        // customers go into the matrix.
        foreach (var member in Shell.GroupMembers) member.IsSelected = true;
        Shell.FamilyMatrixName = "山田家";
        await Shell.ExportFamilyMatrixPdfCommand.ExecuteAsync(null);
        Assert.Contains("山田家", PdfText(Written(Shell.PdfStatusMessage)));

        // The rule set comparison needs a reading, so the reading runs only after the family
        // export, which does not.
        await ReadAsync();
        await Shell.ExportRuleSetComparisonPdfCommand.ExecuteAsync(null);
        var comparison = PdfText(Written(Shell.PdfStatusMessage));
        Assert.Contains("山田花子", comparison);
        Assert.Contains("差の解説", comparison);
    }

    [Fact]
    public async Task MailPack_TemplatesSaved_DraftPolished_PdfExported()
    {
        await ReadAsync();
        // The template uses the {customerName} and {category} placeholders. Saving goes through
        // IMailTemplateStore, and the assertion reads the store back.
        Shell.MailTemplateGreeting = "{customerName} 様へ（{category}）";
        Shell.SaveMailTemplatesCommand.Execute(null);
        Assert.Equal("{customerName} 様へ（{category}）", _host.Get<IMailTemplateStore>().Load().Greeting);

        Shell.GenerateMailPackDraftCommand.Execute(null);
        // The draft must start with both placeholders filled: the customer's name and the selected
        // category label.
        Assert.StartsWith($"山田 花子 様へ（{Shell.SelectedMailPackCategoryLabel}）", Shell.MailPackDraftText);
        Assert.True(Shell.MailPackCharCount > 0);
        // The host's AI has no model, and the polisher was given an OfflineTextPolisher with the
        // fixture's trailer. The polished draft is therefore expected to end with that trailer.
        await Shell.PolishMailPackDraftCommand.ExecuteAsync(null);
        Assert.EndsWith(LocalAi.LocalAiFixture.Trailer, Shell.MailPackDraftText);

        await Shell.ExportMailPackPdfCommand.ExecuteAsync(null);
        Assert.Contains("山田花子様へ", PdfText(Written(Shell.MailPackStatus)));
    }

    [Fact]
    public async Task LecturerKit_FromABirthDateAlone()
    {
        (Shell.LecturerKitBirthText, Shell.LecturerKitGenderText) = ("1990/03/05", "女");
        (Shell.LecturerKitScopeLabel, Shell.LecturerKitLevelLabel) = ("陽占まで", "中級");

        // No customer or reading exists here, so the kit must be built from the birth date and
        // gender alone.
        await Shell.ExportLecturerKitPdfCommand.ExecuteAsync(null);

        Assert.Contains("教材用命式", PdfText(Written(Shell.LecturerKitStatus)));
    }

    [Fact]
    public async Task FollowUpCenter_RefreshedAndLettersWritten()
    {
        _host.AddCustomers(2);
        Shell.SearchCustomersCommand.Execute(null);

        Shell.RefreshFollowUpCenterCommand.Execute(null);
        Assert.NotEmpty(Shell.FollowUpEvents);
        // Two targets match the two customers added above, and the status must report that count.
        Assert.Equal(2, Shell.FollowUpTargets.Count);
        Assert.Contains("対象顧客 2 名", Shell.FollowUpStatus);

        foreach (var target in Shell.FollowUpTargets) target.IsSelected = true;
        await Shell.GenerateFollowUpLettersCommand.ExecuteAsync(null);
        Assert.StartsWith("フォローレターを 2 件作成しました。", Shell.FollowUpLetterStatus);
        Assert.True(Shell.CanOpenFollowUpLetterFolder);
        // One letter PDF is expected for each selected target, written straight into the picked
        // folder.
        var letters = Directory.GetFiles(Out, "*.pdf");
        Assert.Equal(2, letters.Length);
        // The sorted first and last files are joined, so the first customer's name may appear in
        // either letter.
        Assert.Contains("顧客001", PdfText(letters.Order().First()) + PdfText(letters.Order().Last()));
    }

    [Fact]
    public async Task PremiumBatch_ForEveryCustomerOnFile()
    {
        _host.AddCustomers(2);
        Shell.SearchCustomersCommand.Execute(null);
        // Three extra reports are switched on for two customers, so six PDFs (2 × 3) and a
        // creation count of 6 are expected.
        Shell.BatchIncludeTecho = Shell.BatchIncludeDiff = Shell.BatchIncludeMonthly = true;

        await Shell.RunPremiumBatchExportCommand.ExecuteAsync(null);

        Assert.StartsWith("一括量産が完了しました（作成 6 件）。", Shell.BatchExportStatus);
        Assert.Equal(6, Directory.GetFiles(Out, "*.pdf").Length);
        Assert.True(Shell.CanOpenBatchExportFolder);
    }

    [Fact]
    public async Task PrepSheet_ForTheDaysAppointments()
    {
        _host.AddCustomers(1);
        Shell.SearchCustomersCommand.Execute(null);
        (Shell.NewAppointmentName, Shell.NewAppointmentDate) = ("顧客001", "2026/07/01 10:00");
        Shell.AddAppointmentCommand.Execute(null);
        // The date matches the appointment, and the appointment's name matches the first customer
        // AddCustomers makes (its prefix plus "001").
        Shell.PrepSheetDateText = "2026/07/01";

        await Shell.ExportPrepSheetCommand.ExecuteAsync(null);

        var sheet = PdfText(Written(Shell.PrepSheetStatus));
        Assert.Contains("顧客001", sheet);
        Assert.Contains("命式サマリー", sheet); // the appointment found its customer
    }

    [Fact]
    public async Task PerpetualCalendar_ForAYear()
    {
        // The calendar needs only a year, so no reading is run.
        Shell.PerpetualCalendarPdfYearText = "2026";
        await Shell.ExportCalendarPdfCommand.ExecuteAsync(null);
        var calendar = PdfText(Written(Shell.PdfStatusMessage));
        Assert.Contains("2026", calendar);
        Assert.Contains("十二節入り一覧", calendar);
    }

    [Fact]
    public async Task ChartJson_MailDraft_LongTermAnnual_DateTools()
    {
        await ReadAsync();
        var chart = Shell.LastChart!;

        Shell.ExportChartJsonCommand.Execute(null);
        // The chart JSON does not use the picker. It goes to Documents/SanmeigakuPro/Exports under
        // the moved HOME.
        var json = File.ReadAllText(Written(Shell.JsonExportStatus, Path.Combine(Home, "Documents", "SanmeigakuPro", "Exports")));
        Assert.Contains($"\"Genmei\": \"{chart.Genmei}\"", System.Text.RegularExpressions.Regex.Unescape(json));

        Shell.GenerateMailDraftCommand.Execute(null);
        Assert.StartsWith("山田 花子 様", Shell.MailDraftText);
        Assert.Contains(chart.Genmei, Shell.MailDraftText);

        Shell.LongTermYears = "5";
        Shell.BuildLongTermAnnualCommand.Execute(null);
        Assert.Equal(5, Shell.LongTermAnnual.Count);
        // The first row is the current year, taken from DateTime.Now, followed by four more.
        Assert.Equal($"{DateTime.Now.Year}年", Shell.LongTermAnnual[0].Year);

        Shell.AuspiciousMonthText = "2026/02";
        Shell.RefreshAuspiciousDaysCommand.Execute(null);
        // February 2026 has 28 days, one row per day.
        Assert.Equal(28, Shell.AuspiciousDays.Count);

        Shell.DateJudgeText = "2026/07/01";
        Shell.JudgeDateCommand.Execute(null);
        Assert.Contains("理由：", Shell.DateJudgeResult);

        (Shell.KanjiQuery, Shell.KanjiRange) = ("甲子", "2000-2001");
        // A sexagenary day recurs every 60 days. From 2000/01/07 to 2001/12/31 is 724 days, so
        // steps 0 to 12 fit, giving 13 dates.
        Shell.LookupSexagenaryCommand.Execute(null);
        Assert.Equal(new DateOnly(2000, 1, 7), Shell.KanjiResults[0].Date); // 2000/01/01 was 戊午
        Assert.Equal(13, Shell.KanjiResults.Count);
        Assert.Contains("13 日見つかりました", Shell.StatusMessage);
    }

    [Fact]
    public void BatchReading_OfACsv()
    {
        // Out is created here because the CSV and the result file written beside it both live in
        // it.
        Directory.CreateDirectory(Out);
        var csv = Path.Combine(Out, "people.csv");
        // The file has a header and three rows. The third row has an unparseable date and an empty
        // gender, so it is the one expected to fail.
        File.WriteAllText(csv, "氏名,生年月日,性別\n山田 花子,1990/03/05,女\n佐藤 一郎,1975-11-02,男\n名無し,不明,\n");

        // The path is wrapped in double quotes, which the command must strip before opening the
        // file.
        Shell.BatchCsvPath = $"\"{csv}\"";
        Shell.RunBatchReadingCommand.Execute(null);

        // The results keep the rows' order, so the failure is the third entry.
        Assert.Equal([true, true, false], Shell.BatchResults.Select(r => r.Succeeded));
        Assert.StartsWith("3 件中 2 件を鑑定しました（失敗 1 件）。", Shell.BatchStatus);
        // The result file has four lines: a header plus one line for each input row, the failed
        // row included.
        Assert.Equal(4, File.ReadAllLines(Path.Combine(Out, "people_result.csv")).Length);
    }

    [Fact]
    public async Task PortableBackup_CreatedAndRestored()
    {
        // Two customers exist when the backup is taken.
        _host.AddCustomers(2);
        Shell.BackupRecoveryPassword = "correct horse";
        await Shell.CreatePortableBackupCommand.ExecuteAsync(null);
        // The backup does not use the picker; it lands in Documents/SanmeigakuPro/Backups under
        // the moved HOME.
        var backup = Written(Shell.PortableBackupStatus, Path.Combine(Home, "Documents", "SanmeigakuPro", "Backups"));

        // A third customer, with a different prefix, is added after the backup. The restore must
        // remove it.
        _host.AddCustomers(1, "後から");
        _host.Dialogs.PickedFile = backup;
        // The choose command takes its file from the dialog double, so the restore reads the
        // backup just written.
        Shell.ChoosePortableBackupFileCommand.Execute(null);
        await Shell.RestorePortableBackupCommand.ExecuteAsync(null);

        Assert.StartsWith("バックアップから復元しました", Shell.PortableBackupStatus);
        Assert.Equal("復元が完了しました。アプリを再起動してください。", Shell.StatusMessage);
        // The search blocks on .Result. A count of 2 shows that the customer added after the
        // backup is gone.
        var search = _host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 10, 0)).Result;
        Assert.Equal(2, search.Count);
        Assert.True(File.Exists(Path.Combine(Home, ".local", "share", "SanmeigakuPro", "app-state.json"))); // settings go to %LOCALAPPDATA%
    }

    [Fact]
    public async Task ExportsBeforeAnyReading_AskForAReadingFirst_AndWriteNothing()
    {
        const string pdf = "PDFは鑑定実行後に作成できます。";
        await Shell.ExportPdfReportCommand.ExecuteAsync("standard");
        Assert.Equal(pdf, Shell.PdfStatusMessage);
        await Shell.ExportPdfReportCommand.ExecuteAsync("compatibility");
        Assert.Contains("相性を計算してから", Shell.PdfStatusMessage);
        await Shell.RefreshPreviewCommand.ExecuteAsync("standard");
        Assert.Equal("プレビューは鑑定実行後に表示できます。", Shell.PreviewStatus);
        await Shell.ExportTextReportCommand.ExecuteAsync(null);
        Assert.Equal("テキスト/Word書き出しは鑑定実行後に作成できます。", Shell.TextExportStatus);
        foreach (var export in new[] { Shell.ExportTakujitsuPdfCommand, Shell.ExportKaiunTechoPdfCommand, Shell.ExportRuleSetComparisonPdfCommand })
        {
            // The status is reset before each command, so a message left by the previous loop pass
            // cannot satisfy the assertion.
            Shell.PdfStatusMessage = null;
            await export.ExecuteAsync(null);
            Assert.Equal(pdf, Shell.PdfStatusMessage);
        }
        // The monthly and change reports write to their own status fields rather than
        // PdfStatusMessage.
        await Shell.ExportMonthlyDeepReportPdfCommand.ExecuteAsync(null);
        Assert.Equal(pdf, Shell.MonthlyDeepReportStatus);
        await Shell.ExportDiffReportPdfCommand.ExecuteAsync(null);
        Assert.Equal(pdf, Shell.DiffReportStatus);
        await Shell.ExportMailPackPdfCommand.ExecuteAsync(null);
        Assert.Equal("先に「ドラフトを生成」してください。", Shell.MailPackStatus);
        Shell.ExportChartJsonCommand.Execute(null);
        Assert.Equal("鑑定実行後にエクスポートできます。", Shell.JsonExportStatus);

        // Neither the picked folder nor the Documents export folder may exist, which proves that
        // no command wrote or created anything.
        Assert.False(Directory.Exists(Out));
        Assert.False(Directory.Exists(Path.Combine(Home, "Documents", "SanmeigakuPro")));
    }
}
