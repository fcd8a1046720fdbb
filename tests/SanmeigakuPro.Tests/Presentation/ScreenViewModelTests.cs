/*
 * Drives the remaining screens' view models through their commands, using the shared reading's
 * chart and JSON stores in a per-instance temp folder that Dispose deletes. Answer replaces the
 * confirmation prompt and can be flipped mid-test, so one test can check both the declined and the
 * accepted delete. The tests cover month navigation in the perpetual calendar, presentation script
 * timing, live-cockpit notes, library filtering, report chapter layout, SNS card previews, and
 * chart SVG output under a culture whose decimal separator is a comma.
 */
using System.Globalization;
using System.Xml.Linq;
using FortuneKit.Presentation.Services;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Presentation.ViewModels;
using SanmeigakuPro.Text.Library;

namespace SanmeigakuPro.Tests.Presentation;

/// <summary>The other screens' view models, built with the constructors ShellViewModel uses; stores in a temp folder.</summary>
public sealed class ScreenViewModelTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("sanmei-screens-").FullName;
    private readonly SanmeigakuPro.Core.Domain.ChartResult _chart = PresentationSetup.Reading.Chart;
    private readonly string _text = PresentationSetup.Reading.Text.DeliveryText;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>Stands in for the WPF message box.</summary>
    private sealed class Answer(bool yes) : IConfirmationDialog
    {
        /// <summary>
        /// Yes is settable so a test can decline one prompt and accept the next.
        /// </summary>
        public bool Yes { get; set; } = yes;
        public bool Confirm(string title, string message) => Yes;
    }

    [Fact]
    public void PerpetualCalendar_NavigatesMonths_AndMarksTheYearSwitch()
    {
        // The calendar starts in January, so going back one month must also roll the year back.
        var vm = new PerpetualCalendarViewModel(PresentationSetup.SolarTerms) { SelectedYear = 2024, SelectedMonth = 1 };
        vm.ShowMonthCommand.Execute(null);
        vm.PreviousMonthCommand.Execute(null);
        // The previous December has 31 days.
        Assert.Equal((2023, 12, 31), (vm.SelectedYear, vm.SelectedMonth, vm.Days.Count));
        vm.NextMonthCommand.Execute(null);
        vm.NextMonthCommand.Execute(null);
        // Two steps forward land in the February of a leap year, which has 29 days.
        Assert.Equal((2024, 2, 29), (vm.SelectedYear, vm.SelectedMonth, vm.Days.Count));
        // That February contains the start-of-spring term, so the summary names both year pillars
        // and the switch.
        Assert.Equal("年干支: 癸卯 → 甲辰（月内に立春があり切り替わります）", vm.YearPillarSummary);
        // Exactly one day of the month is marked as a setsu day.
        Assert.Equal(new DateOnly(2024, 2, 4), Assert.Single(vm.Days, d => d.IsSetsuDay).Date);
        vm.SetPersonChart(_chart);
        // Setting a person's chart adds that person's tenchusatsu marks to the days.
        Assert.Contains(vm.Days, d => d.IsTenchusatsuDay);
    }

    [Fact]
    public void PresentationScript_Has30And60MinuteBudgets()
    {
        var vm = new PresentationModeViewModel();
        vm.SetChart(_chart, _text);
        // The default course splits its time as 15+15+20+10, which is 60 minutes.
        Assert.Equal([15, 15, 20, 10], vm.ScriptChapters.Select(c => c.MinutesBudget));
        Assert.NotEmpty(vm.ScriptChapters[0].Sections);
        Assert.NotEmpty(vm.ScriptChapters[1].Sections);
        vm.SetCourseMinutesCommand.Execute(30);
        // The 30-minute course scales the chapters to 8+7+10+5, which is 30 minutes.
        Assert.Equal([8, 7, 10, 5], vm.ScriptChapters.Select(c => c.MinutesBudget));
        Assert.Equal(ScriptChapterKind.Matome, vm.ScriptChapters[3].Kind);
    }

    [Fact]
    public void LiveCockpit_ShowsSnapshot_AndAddsEditsAndDeletesNotes()
    {
        var store = new JsonCockpitNoteStore(Path.Combine(_dir, "cockpit-notes.json"));
        var dialog = new Answer(false);
        // The fixed date makes the this-year line start with that year.
        var vm = new LiveCockpitViewModel(PresentationSetup.Engine, PresentationSetup.SolarTerms, store, dialog) { NowProvider = () => new DateOnly(2026, 3, 10) };
        vm.SetChart(_chart, "C-1", _text);
        Assert.Contains(_chart.DayPillar.Pillar.Kanji, vm.PillarLine);
        Assert.StartsWith("2026年", vm.ThisYearLine);
        Assert.NotEmpty(vm.Sections);

        vm.NoteText = "初回のメモ";
        vm.SaveNoteToHistoryCommand.Execute(null);
        // The test selects the single saved note, edits it, and then checks that the store holds
        // one note with the new text.
        vm.SelectedNote = Assert.Single(vm.NoteHistory);
        vm.BeginEditSelectedNoteCommand.Execute(null);
        vm.NoteText = "修正したメモ";
        vm.UpdateSelectedNoteCommand.Execute(null);
        Assert.Equal("修正したメモ", Assert.Single(store.Load("C-1")).Text);

        vm.SelectedNote = vm.NoteHistory[0];
        // The dialog answers no, so this delete keeps the note; after the answer changes to yes,
        // the same command removes it.
        vm.DeleteSelectedNoteCommand.Execute(null);
        Assert.Single(store.Load("C-1"));
        dialog.Yes = true;
        vm.DeleteSelectedNoteCommand.Execute(null);
        Assert.Empty(store.Load("C-1"));

        // Clearing the chart leaves the view with no sections.
        vm.SetChart(null, "", "");
        Assert.True(vm.HasNoSections);
    }

    [Fact]
    public void LibraryViewer_FiltersByCategoryAndText()
    {
        var vm = new LibraryViewerViewModel();
        Assert.Equal(vm.TotalCount, vm.Entries.Count);
        vm.SelectedCategory = vm.Categories[1];
        // After filtering, the hit count must equal the category's own count, and every entry must
        // be in that category.
        Assert.Equal(vm.Categories[1].Count, vm.HitCount);
        Assert.All(vm.Entries, e => Assert.Equal(vm.Categories[1].Name, e.Category));

        var word = vm.Entries[0].Title;
        // Searching for an entry's title must return only entries whose title or body contains the
        // word.
        vm.SearchText = word;
        Assert.NotEmpty(vm.Entries);
        Assert.All(vm.Entries, e => Assert.True(e.Title.Contains(word) || e.Body.Contains(word)));

        vm.SelectedCategory = vm.Categories[0];
        vm.SearchText = "";
        vm.SetChart(_chart);
        vm.RelatedOnly = true;
        Assert.Equal(vm.RelatedCount, vm.HitCount);
        // The related-only filter must narrow the entries to some but not all of them.
        Assert.InRange(vm.RelatedCount, 1, vm.TotalCount - 1);
    }

    [Fact]
    public void ReportStudio_ReordersSavesAndResets()
    {
        var path = Path.Combine(_dir, "report-layout.json");
        var vm = new ReportStudioViewModel(new JsonReportLayoutStore(path));
        // Moving the entry at index 2 up twice leaves it at index 1, which shows the first entry
        // stays in place.
        var second = vm.StandardChapters[2];
        vm.MoveChapterUpCommand.Execute(second);
        vm.MoveChapterUpCommand.Execute(second);
        Assert.Same(second, vm.StandardChapters[1]);
        second.IsEnabled = false;
        vm.SaveCommand.Execute(null);

        var reopened = new ReportStudioViewModel(new JsonReportLayoutStore(path));
        Assert.Equal((second.Key, false), (reopened.StandardChapters[1].Key, reopened.StandardChapters[1].IsEnabled));
        // After reopening, the last entry is still the closing chapter.
        Assert.Equal("__closing__", reopened.StandardChapters[^1].Key);

        reopened.ResetToDefaultCommand.Execute(null);
        // Reset deletes the saved file and restores the catalog order between the fixed first and
        // last entries.
        Assert.False(File.Exists(path));
        Assert.Equal(ReportLayoutCatalog.StandardChapters.Select(c => c.Key), reopened.StandardChapters.Skip(1).SkipLast(1).Select(c => c.Key));
    }

    [Fact]
    public void SnsStudio_PreviewsEachTemplate()
    {
        var vm = new SnsStudioViewModel { SelectedDateText = "2026/07/20" };
        vm.SetChart(_chart);
        vm.ApplyDateCommand.Execute(null);
        // The headline begins with the applied date followed by a full-width space.
        Assert.StartsWith("2026年7月20日　", vm.PreviewHeadline);
        vm.SelectTemplateCommand.Execute(SnsCardTemplateKind.BornToday);
        Assert.StartsWith("2026年7月20日生まれの人　日干 ", vm.PreviewHeadline);
        Assert.NotEmpty(vm.PreviewBody);
        vm.SelectTemplateCommand.Execute(SnsCardTemplateKind.WeekCalendar);
        Assert.EndsWith("〜の暦", vm.PreviewHeadline);
        // The week calendar body has seven lines.
        Assert.Equal(7, vm.PreviewBody.Split('\n').Length);
    }

    [Fact]
    public void ChartPresenter_Rows_AndEightSvgsValidInAnyCulture()
    {
        var p = new ChartPresenter(_chart, PresentationSetup.Reading.MonthlyFortunes);
        Assert.Equal(["年柱", "月柱", "日柱"], p.PillarRows.Select(r => r.Position));
        Assert.Equal(_chart.LuckCycles.Count, p.LuckRows.Count);
        Assert.Equal($"{_chart.LuckCycles[0].StartAge}-{_chart.LuckCycles[0].EndAge}", p.LuckCurve[0].Ages);
        // Radar ratios are scaled so that the largest element is exactly 1.0.
        Assert.Equal(1.0, p.ElementRadar.Max(e => e.Ratio));
        Assert.Equal(PresentationSetup.Reading.MonthlyFortunes.Count, p.MonthlyRows.Count);

        var culture = CultureInfo.CurrentCulture;
        // German formatting writes decimals with a comma, so any coordinate formatted with the
        // current culture would fail the invariant parse below.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var svgs = ChartSvgBuilder.Build(p);
            Assert.Equal(8, svgs.Count);
            // The 剋線 arrowheads are painted after the opaque cells, so none is hidden under one.
            var jintai = XElement.Parse(svgs[0]).Elements().Select(e => e.Name.LocalName).ToList();
            // Among the root's children, the last rect must come before the first polygon.
            Assert.True(jintai.LastIndexOf("rect") < jintai.IndexOf("polygon"));
            foreach (var svg in svgs)
            {
                var root = XElement.Parse(svg);
                Assert.Equal("svg", root.Name.LocalName);
                // Only coordinate attributes are checked, and each must parse as a float under the
                // invariant culture.
                foreach (var a in root.Descendants().Attributes().Where(a => a.Name.LocalName is "x" or "y" or "cx" or "cy" or "x1" or "y1" or "x2" or "y2"))
                    Assert.True(double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _), a.ToString());
            }
        }
        finally
        {
            // The original culture is restored even when an assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }
}
