/*
 * Runs a chart reading, fans the result out to the dependent screens, and turns the stored results
 * into previews and exported files. A reading validates the intake form into a birth profile and
 * runs the engine off the UI thread. It then pushes the chart to learning, practice, dashboard,
 * cockpit and theme view models, compares every rule set and may record a history session.
 * Compatibility keeps two charts and the analyzer result in fields that the compatibility preview
 * and export read later. Every export and preview depends on LastChart, PreviewText or that
 * compatibility state, so a reading or compatibility run must come first. Failures are reported
 * through status properties rather than thrown.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.ViewModels;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Presentation.Models;
using SanmeigakuPro.Presentation.Navigation;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // A null profile comes with a message in validationError; that message becomes the status
        // and all earlier results stay on screen unchanged.
        var profile = BuildBirthProfileFromIntake(out var validationError);
        if (profile is null)
        {
            StatusMessage = validationError;
            return;
        }
        try
        {
            // 暦計算・テキスト生成（数十ms〜）はUIスレッドを塞がないよう
            // バックグラウンドで実行し、完了後に画面へ反映する。
            var result = await Task.Run(
                () => _executeReading.Execute(
                    profile,
                    SelectedRuleSetId,
                    ReadingTheme));
            // Learning must be loaded before Dashboard.Refresh, because the dashboard is fed
            // Learning.ProgressSnapshot.
            MonthlyFortunes = result.MonthlyFortunes;
            LastChart = result.Chart;
            Learning.Load(result.Chart);
            ReadingPractice.Load(result.Chart, ReadingTheme);
            Flashcards.Load();
            Dashboard.Refresh(Learning.ProgressSnapshot);
            // Both texts go through ApplyTrialTextCap; later code prefers ReadingEditorText and
            // falls back to PreviewText.
            PreviewText = ApplyTrialTextCap(result.Text.DraftText);
            ReadingEditorText = ApplyTrialTextCap(result.Text.DeliveryText);
            // The key is built from the same profile, rule set and theme that produced this
            // result.
            _readingSubjectKey = MakeReadingSubjectKey(profile, SelectedRuleSetId, ReadingTheme);
            // QualityWarnings is cleared and refilled rather than replaced, so bound views keep
            // the same collection instance.
            QualityWarnings.Clear();
            foreach (var warning in result.Text.QualityWarnings)
            {
                QualityWarnings.Add(warning);
            }

            // The rule-set comparison is a second background pass. If it throws, the outer catch
            // sets the error status, but the chart, texts and warnings assigned above stay in
            // place.
            var comparisonRows = await Task.Run(() => _executeReading.CompareAllRuleSets(profile));
            RuleSetComparisonRows.Clear();
            foreach (var row in comparisonRows)
            {
                RuleSetComparisonRows.Add(row);
            }

            // This flag keeps the save-failure message from being overwritten by the success
            // status further down.
            var historySaveFailed = false;
            // History is written only for a selected customer from the real list, never for sample
            // fallback customers.
            if (SelectedCustomer is not null && !CustomersAreSampleFallback)
            {
                try
                {
                    // The birth date is stored as yyyy-MM-dd text, the gender as its enum name,
                    // and the delivery text and chart snapshot JSON are saved alongside.
                    await _createReadingSession.ExecuteAsync(
                        new CreateReadingSessionRequest(
                            SelectedCustomer.CustomerId,
                            SelectedRuleSetId,
                            ReadingTheme,
                            result.Chart.Input.DisplayName,
                            result.Chart.Input.BirthDate.ToString("yyyy-MM-dd"),
                            result.Chart.Input.Gender.ToString(),
                            result.Text.DeliveryText,
                            BuildReadingSnapshotJson(result.Chart)));
                }
                catch (Exception saveEx)
                {
                    // 鑑定結果は画面に出ているので、履歴保存失敗で全体を失敗扱いにしない
                    historySaveFailed = true;
                    // The same failure text is shown in both the history area and the main status
                    // line.
                    ReadingHistoryStatus = "鑑定は完了しましたが、履歴を保存できませんでした: " + saveEx.Message;
                    StatusMessage = ReadingHistoryStatus;
                }
            }
            // The cockpit is refreshed even when the history save failed, because the reading
            // itself succeeded.
            RefreshCockpit();
            if (!historySaveFailed)
            {
                StatusMessage = "鑑定を実行しました。";
            }
            // Only the success path switches to the workbench; any exception leaves the current
            // screen selected.
            SelectedScreen = AppScreen.ChartWorkbench;
        }
        catch (Exception ex)
        {
            // Catches failures from the engine, the comparison and the Load/Refresh calls on sub
            // view models alike.
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Pushes LastChart into each dependent view model. Cockpit and Presentation also get the
    /// edited delivery text, falling back to the draft when the editor text is null.
    /// </summary>
    private void RefreshCockpit()
    {
        Cockpit.SetChart(LastChart, SelectedCustomer?.CustomerId ?? "", ReadingEditorText ?? PreviewText);
        SnsStudio.SetChart(LastChart);
        Presentation.SetChart(LastChart, ReadingEditorText ?? PreviewText);
        Library.SetChart(LastChart);
        ThemeLifeMap.SetChart(LastChart);
        ThemeWealth.SetChart(LastChart);
        ThemeHealth.SetChart(LastChart);
        ThemeRelationship.SetChart(LastChart);
        ThemeCareer.SetChart(LastChart);
        ThemeMoving.SetChart(LastChart);
    }

    /// <summary>
    /// Only the five detail themes map to a view model; LifeMap and any other value give null.
    /// ScreenFor, by contrast, falls back to the life map screen.
    /// </summary>
    private ThemeDetailViewModel? ThemeDetailViewModelFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Wealth => ThemeWealth,
        ThemeKind.Health => ThemeHealth,
        ThemeKind.Relationship => ThemeRelationship,
        ThemeKind.Career => ThemeCareer,
        ThemeKind.Moving => ThemeMoving,
        _ => null,
    };

    private static AppScreen ScreenFor(ThemeKind theme) => theme switch
    {
        ThemeKind.Wealth => AppScreen.ThemeWealth,
        ThemeKind.Health => AppScreen.ThemeHealth,
        ThemeKind.Relationship => AppScreen.ThemeRelationship,
        ThemeKind.Career => AppScreen.ThemeCareer,
        ThemeKind.Moving => AppScreen.ThemeMoving,
        _ => AppScreen.ThemeLifeMap,
    };

    /// <summary>
    /// The screen changes only when the computation reports success; on failure the status message
    /// explains why.
    /// </summary>
    [RelayCommand]
    private void ExecuteCompatibility()
    {
        if (ComputeOneToOneCompatibility())
        {
            SelectedScreen = AppScreen.Compatibility;
        }
    }

    /// <summary>
    /// Runs synchronously on the caller's thread, unlike ExecuteReadingAsync. Person A comes from
    /// the intake form and B from the resolved partner. Both charts use the selected rule set with
    /// a fixed compatibility theme label, and only the Chart part of each result is used.
    /// </summary>
    public bool ComputeOneToOneCompatibility()
    {
        var profileA = BuildBirthProfileFromIntake(out var validationError);
        if (profileA is null)
        {
            StatusMessage = validationError;
            return false;
        }
        var partner = ResolveCompatibilityPartner();
        if (partner is null)
        {
            StatusMessage = "相性鑑定の相手が選択されていません。";
            return false;
        }
        try
        {
            var chartA = _executeReading.Execute(profileA, SelectedRuleSetId, "相性鑑定").Chart;
            var chartB = _executeReading.Execute(PartnerToProfile(partner), SelectedRuleSetId, "相性鑑定").Chart;
            // The charts are stored for BuildCompatibilityExportContent, which needs these two
            // fields and LastCompatibility all to be non-null.
            _lastCompatibilityChartA = chartA;
            _lastCompatibilityChartB = chartB;
            LastCompatibility = CompatibilityAnalyzer.Analyze(chartA, chartB);
            // The pair insight is looked up only when the premium library is enabled; it stays
            // null when disabled or when no pair entry exists for the two center stars.
            CompatibilityPairInsight = PremiumReadingLibrary.Enabled
                ? PremiumReadingLibrary.FindCompatibilityPair(
                    LastCompatibility.CenterStarA,
                    LastCompatibility.CenterStarB)?.Body
                : null;
            ThemeLifeMap.SetCompatibility(LastCompatibility, _lastCompatibilityChartA, _lastCompatibilityChartB);
            StatusMessage = profileA.DisplayName + " × " + partner.DisplayName + " の相性を計算しました。";
            return true;
        }
        catch (Exception ex)
        {
            StatusMessage = "相性鑑定でエラーが発生しました: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Partner order: the explicit B choice, then the first customer whose id differs from the
    /// selected one, then the first customer even if it is the same person. For example, with [X,
    /// Y] and X selected, the partner is Y; with [X] alone it is X. The result is null only with no
    /// B choice and an empty list.
    /// </summary>
    private CustomerListItem? ResolveCompatibilityPartner()
        => SelectedCompatibilityCustomerB
           ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId)
           ?? Customers.FirstOrDefault();

    /// <summary>
    /// Gender is matched exactly against two fixed labels; any other label, including blank,
    /// becomes Unknown.
    /// </summary>
    private static BirthProfile PartnerToProfile(CustomerListItem partner)
        => new(
            partner.DisplayName,
            partner.BirthDate,
            partner.GenderLabel == "男" ? FortuneKit.Domain.Gender.Male
            : partner.GenderLabel == "女" ? FortuneKit.Domain.Gender.Female
            : FortuneKit.Domain.Gender.Unknown);

    /// <summary>
    /// Returns null until a compatibility run has stored a result and both charts. Otherwise it
    /// returns the subject line, the generated body and the table rows shared by preview and PDF
    /// export.
    /// </summary>
    private (string ClientDisplayName, string Body, IReadOnlyList<ReadingLineDto> Lines)? BuildCompatibilityExportContent()
    {
        var result = LastCompatibility;
        if (result is null || _lastCompatibilityChartA is null || _lastCompatibilityChartB is null)
        {
            return null;
        }

        var chartA = _lastCompatibilityChartA;
        var chartB = _lastCompatibilityChartB;

        // The chart's input name wins; the analyzer's stored name is used only when that name is
        // blank or whitespace.
        var nameA = string.IsNullOrWhiteSpace(chartA.Input.DisplayName) ? result.NameA : chartA.Input.DisplayName;
        var nameB = string.IsNullOrWhiteSpace(chartB.Input.DisplayName) ? result.NameB : chartB.Input.DisplayName;
        var subject = nameA + "・" + nameB;

        var body = _compatibilityTextGenerator.Generate(chartA, chartB, result);
        // 中心星同士の呼応文があれば、定型文の後に添える。
        var pairText = PremiumReadingLibrary.BuildCompatibilitySectionText(
            result.CenterStarA, result.CenterStarB);
        if (pairText is not null)
        {
            // A blank line separates the generated body from the appended pair text.
            body += "\n\n" + pairText;
        }

        var lines = BuildCompatibilityReportLines(chartA, chartB, result);
        return (subject, body, lines);
    }

    /// <summary>
    /// Row layout: one basic row per person with day pillar, genmei and tenchusatsu group, then a
    /// total-score row. After those come one row per relation and one row per theme score. Newlines
    /// in the summary become full-width spaces so it fits in one cell.
    /// </summary>
    public static IReadOnlyList<ReadingLineDto> BuildCompatibilityReportLines(
        ChartResult chartA,
        ChartResult chartB,
        CompatibilityResult result)
    {
        var lines = new List<ReadingLineDto>
        {
            new(
                "基本情報",
                chartA.Input.DisplayName,
                chartA.DayPillar.Pillar.Kanji + "（元命 "
                    + chartA.Genmei + "）",
                chartA.Tenchusatsu.GroupName),
            new(
                "基本情報",
                chartB.Input.DisplayName,
                chartB.DayPillar.Pillar.Kanji + "（元命 "
                    + chartB.Genmei + "）",
                chartB.Tenchusatsu.GroupName),
            new(
                "基本情報",
                "総合得点",
                $"{result.TotalScore}点",
                result.Summary.Replace("\n", "　")),
        };

        foreach (var relation in result.Relations)
        {
            lines.Add(new(
                "位相法・関係",
                relation.Category,
                relation.Relation + "（"
                    + relation.Members + "）",
                relation.Note));
        }

        foreach (var theme in result.Themes)
        {
            lines.Add(new(
                "テーマ別スコア",
                theme.Theme,
                $"{theme.Score}点（{theme.Grade}）",
                theme.Comment));
        }

        return lines;
    }

    /// <summary>
    /// Rendered preview pages as raw image bytes, replaced in full on each successful render.
    /// </summary>
    public ObservableCollection<byte[]> PreviewPages { get; } = new();

    private bool _previewRerenderPending;

    /// <summary>
    /// Overlapping calls are dropped while IsPreviewBusy is set. A null or blank kind reuses the
    /// last kind, so a design-theme change re-renders the same report.
    /// </summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        if (IsPreviewBusy)
        {
            return;
        }
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind!;
        var request = BuildPreviewRequest(_previewKind);
        // A null request means the needed reading or compatibility state is missing, so nothing
        // renders.
        if (request is null)
        {
            PreviewStatus = "プレビューは鑑定実行後に表示できます。";
            return;
        }
        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // The old pages are cleared only after rendering succeeds; on error the previous pages
            // remain visible with the error status.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            PreviewPages.Clear();
            foreach (var page in pages)
            {
                PreviewPages.Add(page);
            }
            // The status names the selected design theme, falling back to a default label when its
            // id is not among the options.
            var themeName = DesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ ／ デザイン: {themeName}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = "プレビュー生成でエラー: " + ex.Message;
        }
        finally
        {
            // Always reset, even after an error, so the next refresh is not blocked by the busy
            // guard.
            IsPreviewBusy = false;
            if (_previewRerenderPending)
            {
                _previewRerenderPending = false;
                _ = RefreshPreviewAsync(_previewKind);
            }
        }
    }

    /// <summary>
    /// A re-render is started only when a preview already exists or is in progress, so changing the
    /// theme before any preview does no rendering work.
    /// </summary>
    protected override void OnDesignThemeChanged()
    {
        if (IsPreviewBusy)
        {
            _previewRerenderPending = true;
        }
        else if (PreviewPages.Count > 0)
        {
            _ = RefreshPreviewAsync(_previewKind);
        }
    }

    /// <summary>
    /// Matching is case-insensitive, and null or unknown kinds map to Standard. For example,
    /// "Annual" becomes AnnualFortune and "Lifelong" becomes Lifetime.
    /// </summary>
    private static ReportExportKind MapPreviewKind(string? kind) => (kind ?? "").ToLowerInvariant() switch
    {
        "summary" => ReportExportKind.Summary,
        "annual" or "naming" or "detail" => ReportExportKind.AnnualFortune,
        "compatibility" => ReportExportKind.Compatibility,
        "company" or "business" or "lifetime" or "lifelong" or "一生" => ReportExportKind.Lifetime,
        _ => ReportExportKind.Standard,
    };

    /// <summary>
    /// Compatibility previews need the stored compatibility state and send no chart SVG, calendar,
    /// birth date or gender. Other kinds need LastChart and non-blank PreviewText. Both render into
    /// the temp folder because a preview writes no file for the user.
    /// </summary>
    private ReportExportRequest? BuildPreviewRequest(string? kind)
    {
        var previewKind = MapPreviewKind(kind);
        if (previewKind == ReportExportKind.Compatibility)
        {
            var compatContent = BuildCompatibilityExportContent();
            if (compatContent is null)
            {
                return null;
            }
            return new ReportExportRequest(
                compatContent.Value.ClientDisplayName,
                "相性鑑定",
                SelectedRuleSetName,
                compatContent.Value.Body,
                compatContent.Value.Lines,
                System.IO.Path.GetTempPath(),
                previewKind,
                CurrentProfile(),
                null,
                IsTrial,
                null,
                null,
                null,
                SelectedDesignThemeId,
                null,
                null);
        }

        // Whitespace-only PreviewText counts as no reading, even if LastChart is set.
        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            return null;
        }
        var clientDisplayName = LastChart.Input.DisplayName;
        var body = ReadingEditorText ?? PreviewText ?? "";
        var reportLines = BuildReportLines(LastChart, MonthlyFortunes);
        return new ReportExportRequest(
            clientDisplayName,
            ReadingTheme,
            SelectedRuleSetName,
            body,
            reportLines,
            System.IO.Path.GetTempPath(),
            previewKind,
            CurrentProfile(),
            Presenter is null ? null : ChartSvgBuilder.Build(Presenter),
            IsTrial,
            null,
            null,
            null,
            SelectedDesignThemeId,
            LastChart.Input.BirthDate.ToString("yyyy年M月d日"),
            LastChart.Input.Gender switch
            {
                FortuneKit.Domain.Gender.Male => "男性",
                FortuneKit.Domain.Gender.Female => "女性",
                _ => null,
            });
    }

    /// <summary>
    /// Preconditions are checked before any folder picker opens, so a missing reading never prompts
    /// for a location.
    /// </summary>
    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        var exportKind = (kind ?? "").ToLowerInvariant();
        var isCompatibility = exportKind == "compatibility";

        (string ClientDisplayName, string Body, IReadOnlyList<ReadingLineDto> ReportLines)? compatContent = null;
        if (isCompatibility)
        {
            compatContent = BuildCompatibilityExportContent();
            if (compatContent is null)
            {
                PdfStatusMessage = "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。";
                return;
            }
        }
        else
        {
            if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
            {
                PdfStatusMessage = "PDFは鑑定実行後に作成できます。";
                return;
            }
        }

        // Even without a prompt, the folder is written back to PdfSaveFolder and AppState, so the
        // last used location persists.
        var folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var chosen = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (chosen is null)
            {
                PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
                return;
            }
            folder = chosen;
        }
        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);

        try
        {
            ReportExportRequest request;
            if (compatContent is not null)
            {
                request = new ReportExportRequest(
                    compatContent.Value.ClientDisplayName,
                    "相性鑑定",
                    SelectedRuleSetName,
                    compatContent.Value.Body,
                    compatContent.Value.ReportLines,
                    folder,
                    ReportExportKind.Compatibility,
                    CurrentProfile(),
                    null,
                    IsTrial,
                    null,
                    null,
                    null,
                    SelectedDesignThemeId,
                    null,
                    null);
            }
            else
            {
                // 鑑定書に添える今月の日運カレンダー図
                var today = System.DateTime.Now;
                // The calendar always covers the current month from the local clock, not the birth
                // month.
                var calendarSvg = ChartSvgBuilder.DayCalendarSvg(
                    AuspiciousDayCalculator.ForMonth(LastChart!, today.Year, today.Month),
                    today.Year,
                    today.Month,
                    LastChart!.Profile.VoidLabel);
                var calendarTitle = $"{today.Year}年{today.Month}月の日運カレンダー";

                // Three kind strings all select the lifetime report, and the same three map to the
                // Lifetime kind below.
                var isLifetime = exportKind == "lifetime" || exportKind == "一生" || exportKind == "lifelong";
                var reportLines = BuildReportLines(LastChart, MonthlyFortunes);
                if (isLifetime)
                {
                    // 一生鑑定書では生年から101年分の年運を行として末尾に加える。
                    var lifetimeFortunes = _engine.BuildAnnualFortuneRange(
                        LastChart, LastChart.Input.BirthDate.Year, 101);

                    // Lifetime rows are appended after the regular rows, so the standard table
                    // comes first in the report.
                    reportLines = reportLines
                        .Concat(BuildLifetimeReportLines(LastChart, lifetimeFortunes))
                        .ToList();
                }

                var body = ReadingEditorText ?? PreviewText ?? "";
                request = new ReportExportRequest(
                    LastChart.Input.DisplayName,
                    ReadingTheme,
                    SelectedRuleSetName,
                    body,
                    reportLines,
                    folder,
                    exportKind switch
                    {
                        "summary" => ReportExportKind.Summary,
                        "annual" => ReportExportKind.AnnualFortune,
                        "lifetime" or "一生" or "lifelong" => ReportExportKind.Lifetime,
                        _ => ReportExportKind.Standard,
                    },
                    CurrentProfile(),
                    Presenter is null ? null : ChartSvgBuilder.Build(Presenter),
                    IsTrial,
                    calendarSvg,
                    calendarTitle,
                    JapaneseOldCalendar.ToOldCalendar(LastChart.Input.BirthDate)?.Format(),
                    SelectedDesignThemeId,
                    LastChart.Input.BirthDate.ToString("yyyy年M月d日"),
                    LastChart.Input.Gender switch
                    {
                        FortuneKit.Domain.Gender.Male => "男性",
                        FortuneKit.Domain.Gender.Female => "女性",
                        _ => null,
                    });
            }

            // The exporter's message and output path are shown together in the PDF status; the
            // main status gets only the message.
            var result = await _exportPdf.ExecuteAsync(request);
            PdfStatusMessage = result.Message + "\n" + result.FilePath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// These labels feed SelectedTextExportFormatLabel, whose prefix picks the output format.
    /// </summary>
    public IReadOnlyList<string> TextExportFormatOptions { get; } = new List<string> { "txt", "rtf" };

    [RelayCommand]
    private async Task ExportTextReportAsync()
    {
        // Premium is checked first, so non-premium users see the edition message even before
        // running a reading.
        if (!AppEdition.IsPremium)
        {
            TextExportStatus = "テキスト/Word書き出しはプロプレミアム版限定の機能です。";
            return;
        }

        if (LastChart is null || string.IsNullOrWhiteSpace(PreviewText))
        {
            TextExportStatus = "テキスト/Word書き出しは鑑定実行後に作成できます。";
            return;
        }

        var outputDir = ResolveProToolsPdfOutputDirectory("テキスト/Word書き出しの保存先を選択");
        if (outputDir is null)
        {
            TextExportStatus = "書き出しをキャンセルしました（保存先が選択されていません）。";
            return;
        }

        // Any label starting with "rtf", in any case, selects RTF; every other label, including
        // "txt", selects plain text.
        var format = SelectedTextExportFormatLabel.StartsWith("rtf", StringComparison.OrdinalIgnoreCase)
            ? TextReportFormat.Rtf
            : TextReportFormat.PlainText;

        try
        {
            var body = ReadingEditorText ?? PreviewText ?? "";
            var reportLines = BuildReportLines(LastChart, MonthlyFortunes);
            var request = new TextReportExportRequest(
                LastChart.Input.DisplayName,
                ReadingTheme,
                SelectedRuleSetName,
                body,
                reportLines,
                outputDir,
                format,
                CurrentProfile());

            // The exporter runs on a background thread and its message and path replace the text
            // export status.
            var result = await Task.Run(() => _textReportExporter.Export(request));
            TextExportStatus = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            TextExportStatus = "テキスト/Word書き出しでエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Shared folder resolution for the premium exports. It returns null only when the picker is
    /// cancelled; otherwise the folder is persisted as the PDF folder, just as in
    /// ExportPdfReportAsync.
    /// </summary>
    private string? ResolveProToolsPdfOutputDirectory(string pickerTitle)
    {
        var folder = PdfSaveFolderDisplay;
        if (AskPdfLocationEachTime)
        {
            var chosen = SaveLocationPicker.PickFolder(pickerTitle, folder);
            if (chosen is null)
            {
                return null;
            }
            folder = chosen;
        }

        PdfSaveFolder = folder;
        AppState.SetLastPdfFolder(folder);
        return folder;
    }

    [RelayCommand]
    private async Task ExportCalendarPdfAsync()
    {
        if (!AppEdition.IsPremium)
        {
            PdfStatusMessage = "干支万年暦PDFはプロプレミアム版限定の機能です。";
            return;
        }

        // Any integer passes this check after trimming; the message asks for four digits, but that
        // width is not enforced here.
        if (!int.TryParse(PerpetualCalendarPdfYearText.Trim(), out var year))
        {
            PdfStatusMessage = "年は西暦4桁の数字で入力してください。";
            return;
        }

        var folder = ResolveProToolsPdfOutputDirectory("干支万年暦PDFの保存先を選択");
        if (folder is null)
        {
            PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。";
            return;
        }

        try
        {
            // LastChart may be null here, because this export does not require a prior reading.
            var request = new PerpetualCalendarPdfRequest(
                year,
                folder,
                LastChart,
                CurrentProfile(),
                IsTrial,
                SelectedDesignThemeId);
            var result = await Task.Run(() => _calendarPdfExporter.Export(request));
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex)
        {
            PdfStatusMessage = "干支万年暦PDFの作成でエラーが発生しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void ExitPresentationMode()
    {
        // Leaving presentation mode always returns to the live cockpit screen.
        SelectedScreen = AppScreen.LiveCockpit;
    }

    [RelayCommand]
    private async Task ExportSnsCardAsync()
    {
        // Premium and a prior reading are both required before any folder is requested.
        if (!AppEdition.IsPremium)
        {
            SnsStatusMessage = "SNS投稿素材スタジオはプロプレミアム版限定の機能です。";
            return;
        }

        if (LastChart is null)
        {
            SnsStatusMessage = "先に鑑定を実行してください。";
            return;
        }

        var folder = ResolveProToolsPdfOutputDirectory("SNS投稿素材PNGの保存先を選択");
        if (folder is null)
        {
            SnsStatusMessage = "出力をキャンセルしました（保存先が選択されていません）。";
            return;
        }

        try
        {
            // The template, date, size and color theme all come from the current selections in
            // SnsStudio.
            var request = new SnsCardExportRequest(
                SnsStudio.SelectedTemplate,
                LastChart,
                SnsStudio.SelectedDate,
                SnsStudio.SelectedSize,
                SnsStudio.SelectedColorTheme,
                CurrentProfile(),
                folder);
            var result = await Task.Run(() => _snsCardImageExporter.Export(request));
            // Exactly one image is produced, and its pixel size from the result is reported
            // together with the output path.
            SnsStatusMessage = $"1枚出力しました（{result.Width}×{result.Height}）\n" + result.OutputPath;
        }
        catch (Exception ex)
        {
            SnsStatusMessage = "SNS投稿素材の出力でエラーが発生しました: " + ex.Message;
        }
    }
}
