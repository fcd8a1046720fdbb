/*
 * Drives the shell's premium tools. It turns selected customers or the last computed chart into
 * charts through the reading use case, then feeds those charts to group compatibility analysis,
 * the PDF exporters and the mail draft builder. Each command follows the same path: check the
 * premium edition where required, validate the selection or input, ask for an output folder, run
 * charting and export on a background task, and write the result or the exception message into a
 * status property. The mail commands share state: generating a draft stores the bare body in
 * _mailPackBodyOnly, which the mail PDF needs. Polishing only rewrites the framed draft text.
 */
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Navigation;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Trims before matching, so surrounding spaces don't matter. Both the short and the long form
    /// of each label are accepted, and anything else, including an empty string, falls through to
    /// Unknown.
    /// </summary>
    private static Gender ParseGender(string text) => text.Trim() switch
    {
        "男" or "男性" => Gender.Male,
        "女" or "女性" => Gender.Female,
        _ => Gender.Unknown
    };

    /// <summary>
    /// Collects the chart's computed values into an anonymous object and serialises it as indented
    /// JSON. The birth date uses a fixed yyyy-MM-dd pattern and gender its enum name. When the
    /// chart has no Shugojin, that member is written as null.
    /// </summary>
    private static string BuildReadingSnapshotJson(ChartResult chart)
    {
        // 表層文言を含まない数理要素のみ
        var snapshot = new
        {
            chart.Input.DisplayName,
            BirthDate = chart.Input.BirthDate.ToString("yyyy-MM-dd"),
            Gender = chart.Input.Gender.ToString(),
            RuleSet = chart.Profile.DisplayName,
            Pillars = chart.Pillars.Select(p => new { p.Position, p.Pillar.Kanji, p.SelectedHiddenStem }),
            chart.Genmei,
            Jintai = chart.JintaiStars.Select(j => new { j.Position, j.Star, j.SourceLabel }),
            Jusei = chart.JuseiEntries.Select(j => new { j.Period, j.Star, j.Energy }),
            chart.EnergyTotal,
            Tenchusatsu = chart.Tenchusatsu.GroupName,
            Shugojin = chart.Shugojin?.PrimaryStems,
            Elements = chart.ElementScores
        };
        return System.Text.Json.JsonSerializer.Serialize(snapshot, new System.Text.Json.JsonSerializerOptions { WriteIndented = true });
    }

    /// <summary>
    /// True whenever the process was started with any argument, because the first element of
    /// GetCommandLineArgs is the program itself.
    /// </summary>
    private static bool IsDiagnosticLaunch() => Environment.GetCommandLineArgs().Length > 1;

    /// <summary>
    /// Charts each selected member under the current rule set and hands the named charts to the
    /// analyzer, which returns the pairs and a summary.
    /// </summary>
    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        var selected = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        // The analysis works on pairs, so two members are the minimum. With fewer, only the
        // summary changes and the pairs already shown stay.
        if (selected.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }
        try
        {
            var members = selected.Select(c =>
            {
                // Exact label comparison: only the short male and female labels map to a gender,
                // so the long forms that ParseGender accepts become Unknown here.
                var gender = c.GenderLabel == "男" ? Gender.Male
                    : c.GenderLabel == "女" ? Gender.Female
                    : Gender.Unknown;
                // Every member is charted with the compatibility theme, and only the Chart part of
                // the result is kept.
                var chart = _executeReading.Execute(new BirthProfile(c.DisplayName, c.BirthDate, gender),
                    SelectedRuleSetId, "相性鑑定").Chart;
                return (c.DisplayName, chart);
            }).ToList();
            var analysis = GroupCompatibilityAnalyzer.Analyze(members);
            // Pairs are replaced rather than merged, so recalculating with a different selection
            // leaves no rows from the earlier run.
            GroupPairs.Clear();
            foreach (var pair in analysis.Pairs)
            {
                GroupPairs.Add(pair);
            }
            // GroupEdges gets an explicit change notice after the rebuild so that bindings on it
            // refresh.
            OnPropertyChanged(nameof(GroupEdges));

            GroupSummary = analysis.Summary;
            StatusMessage = $"{selected.Count} 名のグループ相性を計算しました。";
        }
        catch (Exception ex)
        {
            // Charting and analysis both run before GroupPairs is cleared, so if either throws,
            // the previous pairs remain on screen beside this error text.
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Charts members the same way group compatibility does, but wraps them as matrix members. It
    /// runs synchronously and is called from a background task by the matrix export.
    /// </summary>
    private List<FamilyMatrixMember> BuildFamilyMatrixMembers(IReadOnlyList<CustomerListItem> selected) =>
        selected.Select(c =>
        {
            var gender = c.GenderLabel == "男" ? Gender.Male
                : c.GenderLabel == "女" ? Gender.Female
                : Gender.Unknown;
            var chart = _executeReading.Execute(new BirthProfile(c.DisplayName, c.BirthDate, gender),
                SelectedRuleSetId, "相性鑑定").Chart;
            return new FamilyMatrixMember(c.DisplayName, chart);
        }).ToList();

    [RelayCommand]
    private async Task ExportFamilyMatrixPdfAsync()
    {
        if (!AppEdition.IsPremium)
        {
            PdfStatusMessage = "家族相性マトリクスPDFはプロプレミアム版限定の機能です。";
            return;
        }
        var selected = GroupMembers.Where(m => m.IsSelected).Select(m => m.Customer).ToList();
        // The matrix accepts three to six members inclusive. For example, selecting 2 or 7 stops
        // here, before any folder dialog opens.
        if (selected.Count < 3)
        {
            PdfStatusMessage = $"家族相性マトリクスPDFは{3}名以上を選んでください。";
            return;
        }
        if (selected.Count > 6)
        {
            PdfStatusMessage = $"家族相性マトリクスPDFは{6}名までに対応しています。選択を{6}名以下にしてください。";
            return;
        }
        // A null result means no folder was chosen. All input checks come first, so the dialog
        // only appears once the input is valid.
        var outputDirectory = ResolveProToolsPdfOutputDirectory("家族相性マトリクスPDFの保存先を選択");
        if (outputDirectory is null)
        {
            PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }
        try
        {
            // Charting every member can take time, so it runs off the UI thread, and so does the
            // export below.
            var members = await Task.Run(() => BuildFamilyMatrixMembers(selected));
            // An empty or whitespace-only matrix name falls back to the default family title.
            var title = string.IsNullOrWhiteSpace(FamilyMatrixName) ? "ご家族" : FamilyMatrixName;
            var request = new FamilyMatrixPdfRequest(title, members, outputDirectory, CurrentProfile(), IsTrial, SelectedDesignThemeId);
            var result = await Task.Run(() => _familyMatrixPdfExporter.Export(request));
            // The PDF status shows the message and the output path on two lines, while the shell
            // status shows only the message.
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "家族相性マトリクスPDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task ExportRuleSetComparisonPdfAsync()
    {
        if (!AppEdition.IsPremium)
        {
            PdfStatusMessage = "流派比較レポートPDFはプロプレミアム版限定の機能です。";
            return;
        }
        // The comparison reuses the input of the last reading, so a reading must have been run
        // first.
        if (LastChart is null)
        {
            PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
            return;
        }
        var outputDirectory = ResolveProToolsPdfOutputDirectory("流派比較レポートPDFの保存先を選択");
        if (outputDirectory is null)
        {
            PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }
        try
        {
            // The input is captured before the background task starts, so the comparison uses the
            // profile current at click time even if LastChart changes meanwhile.
            var subjectProfile = LastChart.Input;
            var entries = await Task.Run(() => _executeReading.BuildRuleSetComparisonEntries(subjectProfile));
            var request = new RuleSetComparisonPdfRequest(
                subjectProfile.DisplayName, entries, outputDirectory, CurrentProfile(), IsTrial, SelectedDesignThemeId);
            var result = await Task.Run(() => _ruleSetComparisonPdfExporter.Export(request));
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "流派比較レポートPDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    #region メール鑑定パック

    /// <summary>
    /// Category and length choices come straight from MailDraftBuilder for the pickers. The
    /// selected label is resolved from MailPackCategoryId each time it is read.
    /// </summary>
    public IReadOnlyList<MailDraftBuilder.CategoryOption> MailPackCategories { get; } = MailDraftBuilder.Categories;
    public IReadOnlyList<int> MailPackTargetCharOptions { get; } = MailDraftBuilder.TargetCharOptions;
    public string SelectedMailPackCategoryLabel => MailDraftBuilder.ResolveCategory(MailPackCategoryId).Label;

    private string _mailPackBodyCategoryLabel = "";
    private int _mailPackBodyTargetChars;

    partial void OnMailPackCategoryIdChanged(string value) => OnPropertyChanged(nameof(SelectedMailPackCategoryLabel));

    /// <summary>
    /// Copies the stored greeting, closing and disclaimer into the editable properties, overwriting
    /// any unsaved edits.
    /// </summary>
    private void LoadMailTemplates()
    {
        var stored = _mailTemplateStore.Load();
        MailTemplateGreeting = stored.Greeting;
        MailTemplateClosing = stored.Closing;
        MailTemplateDisclaimer = stored.Disclaimer;
    }

    [RelayCommand]
    private void SaveMailTemplates()
    {
        if (!AppEdition.IsPremium)
        {
            MailTemplateStatus = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        // All three templates are always saved together, as one set.
        _mailTemplateStore.Save(new MailTemplateSet(MailTemplateGreeting, MailTemplateClosing, MailTemplateDisclaimer));
        MailTemplateStatus = $"テンプレートを保存しました（{DateTime.Now:HH:mm}）。";
    }

    /// <summary>
    /// Plain text replacement of the two placeholders, applied in order. Other braces stay as
    /// written, and a customer name that itself contains {category} is also replaced by the second
    /// call.
    /// </summary>
    private static string FillMailTemplate(string template, string customerName, string category) =>
        template.Replace("{customerName}", customerName).Replace("{category}", category);

    [RelayCommand]
    private void GenerateMailPackDraft()
    {
        if (!AppEdition.IsPremium)
        {
            MailPackStatus = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (LastChart is null)
        {
            MailPackStatus = "鑑定実行後にメール鑑定ドラフトを生成できます。";
            return;
        }
        try
        {
            var category = MailDraftBuilder.ResolveCategory(MailPackCategoryId);
            // A fresh reading runs on the last chart's input with the category's theme and the
            // currently selected rule set, which may differ from the rule set that produced
            // LastChart.
            var snapshot = _executeReading.Execute(LastChart.Input, SelectedRuleSetId, category.ReadingTheme);
            // The builder shapes the delivery text for the chosen category and target length. It
            // returns the count, the bounds and the used headings that the status line reports.
            var draft = MailDraftBuilder.Build(snapshot.Text.DeliveryText, MailPackCategoryId, MailPackTargetChars);

            // The bare body is kept apart from the framed draft so the PDF export can place the
            // templates around it itself. A later polish or hand edit of the draft text therefore
            // never reaches the PDF.
            _mailPackBodyOnly = draft.Text;
            _mailPackBodyCategoryLabel = category.Label;
            _mailPackBodyTargetChars = MailPackTargetChars;
            // A blank addressee falls back to the chart's display name, and a typed one is
            // trimmed.
            var addressee = string.IsNullOrWhiteSpace(MailPackAddressee)
                ? LastChart.Input.DisplayName
                : MailPackAddressee.Trim();
            var greeting = FillMailTemplate(MailTemplateGreeting, addressee, category.Label);
            var closing = FillMailTemplate(MailTemplateClosing, addressee, category.Label);
            var disclaimer = FillMailTemplate(MailTemplateDisclaimer, addressee, category.Label);
            // Sections are joined with blank lines in a fixed order: greeting, body, closing,
            // disclaimer.
            MailPackDraftText = greeting + "\n\n" + draft.Text + "\n\n" + closing + "\n\n" + disclaimer;
            MailPackCharCount = draft.CharCount;
            MailPackStatus = $"本文 {draft.CharCount}字（目標 {MailPackTargetChars}字・許容 {draft.LowerBound}〜{draft.UpperBound}字）／使用セクション {draft.UsedHeadings.Count}件";
            StatusMessage = "メール鑑定ドラフトを生成しました。";
        }
        catch (Exception ex)
        {
            MailPackStatus = "ドラフト生成でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private async Task PolishMailPackDraftAsync()
    {
        if (!AppEdition.IsPremium)
        {
            MailPackStatus = "メール鑑定パックはプロプレミアム版限定の機能です。";
            return;
        }
        if (string.IsNullOrWhiteSpace(MailPackDraftText))
        {
            MailPackStatus = "仕上げ対象のドラフトがありません。先に「ドラフトを生成」してください。";
            return;
        }
        // The whole framed draft, templates included, is sent for polishing, and the result
        // replaces it. Mode tells which way the polishing was done.
        var polished = await _polishText.ExecuteAsync(MailPackDraftText);
        MailPackDraftText = polished.Text;
        MailPackStatus = $"AI仕上げ: {polished.Mode}（文意が変わる場合があるため、送信前に必ず内容をご確認ください）";
    }

    [RelayCommand]
    private async Task ExportMailPackPdfAsync()
    {
        if (!AppEdition.IsPremium)
        {
            MailPackStatus = "メール鑑定PDFはプロプレミアム版限定の機能です。";
            return;
        }
        // This requires a generated body, not just draft text, so text typed into the draft box
        // alone isn't enough.
        if (string.IsNullOrWhiteSpace(_mailPackBodyOnly))
        {
            MailPackStatus = "先に「ドラフトを生成」してください。";
            return;
        }
        var outputDirectory = ResolveProToolsPdfOutputDirectory("メール鑑定PDFの保存先を選択");
        if (outputDirectory is null)
        {
            MailPackStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }
        try
        {
            var categoryLabel = _mailPackBodyCategoryLabel;
            // Unlike draft generation, LastChart may be null here. In that case the generic
            // customer title becomes the addressee.
            var addressee = string.IsNullOrWhiteSpace(MailPackAddressee)
                ? LastChart?.Input.DisplayName ?? "お客様"
                : MailPackAddressee.Trim();
            // Templates are filled again from the current template text and addressee, so template
            // edits made after generating the draft do appear in the PDF. The body stays the
            // generated one.
            var request = new MailReadingPdfRequest(
                addressee,
                categoryLabel,
                _mailPackBodyTargetChars,
                _mailPackBodyOnly,
                FillMailTemplate(MailTemplateGreeting, addressee, categoryLabel),
                FillMailTemplate(MailTemplateClosing, addressee, categoryLabel),
                FillMailTemplate(MailTemplateDisclaimer, addressee, categoryLabel),
                outputDirectory,
                CurrentProfile(),
                IsTrial);
            var result = await Task.Run(() => _mailReadingPdfExporter.Export(request));
            MailPackStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            MailPackStatus = "メール鑑定PDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    #endregion

    #region 講師キットPDF

    /// <summary>
    /// These labels are what the pickers bind to. They must match the strings the two parse methods
    /// below switch on.
    /// </summary>
    public IReadOnlyList<string> LecturerKitScopeOptions { get; } = ["陰占のみ", "陽占まで", "陰陽統合"];
    public IReadOnlyList<string> LecturerKitLevelOptions { get; } = ["初級", "中級"];

    /// <summary>
    /// Any label other than the first two, including an empty one, becomes Integrated.
    /// </summary>
    private static LecturerKitScope ParseLecturerKitScope(string label) => label switch
    {
        "陰占のみ" => LecturerKitScope.InsenOnly,
        "陽占まで" => LecturerKitScope.ThroughYousen,
        _ => LecturerKitScope.Full
    };

    /// <summary>
    /// Anything but the intermediate label yields Beginner.
    /// </summary>
    private static LecturerKitLevel ParseLecturerKitLevel(string label) =>
        label == "中級" ? LecturerKitLevel.Intermediate : LecturerKitLevel.Beginner;

    [RelayCommand]
    private async Task ExportLecturerKitPdfAsync()
    {
        if (!AppEdition.IsPremium)
        {
            LecturerKitStatus = "講師キットPDFはプロプレミアム版限定の機能です。";
            return;
        }
        // Accepts slash or hyphen separators, with or without leading zeros, for example 1990/2/3
        // or 1990-02-03. Any other form stops here.
        if (!TryParseDate(LecturerKitBirthText, out var birth))
        {
            LecturerKitStatus = "教材用の生年月日は yyyy/MM/dd 形式で入力してください。";
            return;
        }
        // Exact comparison without trimming, so any other text, padded labels included, gives
        // Unknown.
        var gender = LecturerKitGenderText == "女" ? Gender.Female
            : LecturerKitGenderText == "男" ? Gender.Male
            : Gender.Unknown;
        var scope = ParseLecturerKitScope(LecturerKitScopeLabel);
        var level = ParseLecturerKitLevel(LecturerKitLevelLabel);
        var outputDirectory = ResolveProToolsPdfOutputDirectory("講師キットPDFの保存先を選択");
        if (outputDirectory is null)
        {
            LecturerKitStatus = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }
        try
        {
            // The worksheet chart uses a fixed display name and the general theme, independent of
            // any customer record.
            var profile = new BirthProfile("教材用命式", birth, gender);
            var chart = await Task.Run(() => _executeReading.Execute(profile, SelectedRuleSetId, "総合鑑定").Chart);
            var worksheet = LecturerKitContentBuilder.Build(chart, scope, level);
            var request = LecturerKitContentBuilder.ToPdfRequest(
                worksheet, "教材用命式", birth, gender, scope, level, outputDirectory, CurrentProfile(), IsTrial);
            var result = await Task.Run(() => _lecturerKitPdfExporter.Export(request));
            LecturerKitStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            LecturerKitStatus = "講師キットPDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    #endregion

    /// <summary>
    /// Eight fixed records whose gender labels use the short form, which the exact-match mappings
    /// above recognise.
    /// </summary>
    private static IEnumerable<CustomerListItem> SampleCustomers() =>
    [
        new("C-001", "佐藤 太郎", "サトウ タロウ", new DateOnly(1985, 6, 15), null, "男", "総合鑑定"),
        new("C-002", "鈴木 花子", "スズキ ハナコ", new DateOnly(1987, 9, 22), null, "女", "結婚鑑定"),
        new("C-003", "田中 美咲", "タナカ ミサキ", new DateOnly(1990, 2, 3), null, "女", "仕事鑑定"),
        new("C-004", "山本 健", "ヤマモト ケン", new DateOnly(1978, 11, 22), null, "男", "総合鑑定"),
        new("C-005", "高橋 優子", "タカハシ ユウコ", new DateOnly(1992, 4, 10), null, "女", "年運鑑定"),
        new("C-006", "伊藤 隆", "イトウ タカシ", new DateOnly(1972, 8, 30), null, "男", "仕事鑑定"),
        new("C-007", "小林 美智子", "コバヤシ ミチコ", new DateOnly(1965, 3, 25), null, "女", "家族鑑定"),
        new("C-008", "中村 駿", "ナカムラ シュン", new DateOnly(2000, 7, 7), null, "男", "未実行")
    ];

    private void ApplyCustomerToIntake(CustomerListItem? customer)
    {
        // A cleared selection leaves the intake fields as they were.
        if (customer is null)
        {
            return;
        }

        IntakeDisplayName = customer.DisplayName;
        IntakeBirthDateText = customer.BirthDate.ToString("yyyy/MM/dd");
        IntakeGenderText = customer.GenderLabel;
    }

    /// <summary>
    /// Maps back to the short labels; Unknown gets the unknown label.
    /// </summary>
    private static string GenderLabel(Gender gender) => gender switch
    {
        Gender.Male => "男",
        Gender.Female => "女",
        _ => "不明"
    };

    /// <summary>
    /// InvariantCulture makes the slash in the patterns match a literal slash. Leading and trailing
    /// spaces are trimmed first, and with DateTimeStyles.None any other whitespace makes parsing
    /// fail.
    /// </summary>
    private static bool TryParseDate(string text, out DateOnly date) =>
        DateOnly.TryParseExact(
            text.Trim(),
            ["yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d"],
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None,
            out date);
}
