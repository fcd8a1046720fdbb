/*
 * Builds a teaching worksheet from a ChartResult by turning chart answers into labelled fields,
 * each flagged as masked or shown, and then converts the worksheet into a PDF request. Build uses
 * the scope to pick which field groups to fill and the level to pick which fields to mask. It then
 * counts cells and attaches hint steps and a quiz from LearningContentBuilder. ToPdfRequest copies
 * the finished worksheet, field by field, into DTOs alongside caller-supplied birth, gender,
 * profile and output settings.
 */
using FortuneKit.Application.Operations;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Presentation.ViewModels;

public sealed record LecturerKitField(string Label, string Answer, bool IsMasked);

public sealed record LecturerKitWorksheet(
    IReadOnlyList<LecturerKitField> PillarFields,
    IReadOnlyList<LecturerKitField> JintaiFields,
    IReadOnlyList<LecturerKitField> JuseiFields,
    LecturerKitField? TenchusatsuField,
    IReadOnlyList<LearningStep> HintSteps,
    IReadOnlyList<QuizItem> Quiz,
    int MaskedCellCount,
    int TotalCellCount);

public static class LecturerKitContentBuilder
{
    public static LecturerKitWorksheet Build(
        ChartResult chart,
        LecturerKitScope scope,
        LecturerKitLevel level)
    {
        var isBeginner = level == LecturerKitLevel.Beginner;

        // Pillar fields are present at every scope. The day pillar is masked at every level, while
        // year and month are masked only for beginners.
        var pillarFields = new List<LecturerKitField>
        {
            new("年柱", chart.YearPillar.Pillar.Kanji, isBeginner),
            new("月柱", chart.MonthPillar.Pillar.Kanji, isBeginner),
            new("日柱", chart.DayPillar.Pillar.Kanji, true),
        };

        var jintaiFields = new List<LecturerKitField>();
        // Jintai stars are listed for every scope except InsenOnly. Beginners see all of them
        // masked; at other levels only the 胸 position is hidden.
        if (scope != LecturerKitScope.InsenOnly)
        {
            foreach (var jintai in chart.JintaiStars)
            {
                var masked = isBeginner || jintai.Position == "胸";
                jintaiFields.Add(new LecturerKitField(jintai.Position, jintai.Star, masked));
            }
        }

        var juseiFields = new List<LecturerKitField>();
        LecturerKitField? tenchusatsuField = null;
        // Jusei entries and tenchusatsu appear only in Full scope. They are all masked for
        // beginners and all shown otherwise, so tenchusatsuField stays null for narrower scopes.
        if (scope == LecturerKitScope.Full)
        {
            foreach (var entry in chart.JuseiEntries)
            {
                juseiFields.Add(new LecturerKitField(entry.Period, entry.Star, isBeginner));
            }

            tenchusatsuField = new LecturerKitField("天中殺", chart.Tenchusatsu.GroupBranches, isBeginner);
        }

        // Worked example for Full scope with 5 jintai entries (one at 胸) and 3 jusei entries:
        // total is 3+5+3+1 = 12. At a non-beginner level only the day pillar and 胸 are masked,
        // giving 2.
        var totalCells = pillarFields.Count + jintaiFields.Count + juseiFields.Count + (tenchusatsuField is null ? 0 : 1);
        var maskedCells = pillarFields.Count(f => f.IsMasked)
                        + jintaiFields.Count(f => f.IsMasked)
                        + juseiFields.Count(f => f.IsMasked)
                        + (tenchusatsuField?.IsMasked == true ? 1 : 0);

        var steps = LearningContentBuilder.BuildSteps(chart);
        var quiz = LearningContentBuilder.BuildQuiz(chart);

        // Beginners get the whole quiz. Other levels get at most the first four items, or fewer if
        // the quiz is shorter.
        IReadOnlyList<QuizItem> printedQuiz = isBeginner ? quiz : quiz.Take(4).ToList();

        return new LecturerKitWorksheet(
            pillarFields,
            jintaiFields,
            juseiFields,
            tenchusatsuField,
            steps,
            printedQuiz,
            maskedCells,
            totalCells);
    }

    public static LecturerKitPdfRequest ToPdfRequest(
        this LecturerKitWorksheet worksheet,
        string materialLabel,
        DateOnly birth,
        FortuneKit.Domain.Gender gender,
        LecturerKitScope scope,
        LecturerKitLevel level,
        string outputDirectory,
        PractitionerProfile? profile = null,
        bool isTrial = false)
    {
        // The static local gives the pillar, jintai, jusei and tenchusatsu fields one identical
        // mapping.
        static LecturerKitFieldDto MapField(LecturerKitField x) => new(x.Label, x.Answer, x.IsMasked);

        // A null TenchusatsuField carries through as null. ToList gives the request its own lists
        // rather than lazy projections over the worksheet.
        return new LecturerKitPdfRequest(
            MaterialLabel: materialLabel,
            Birth: birth,
            Gender: gender,
            Scope: scope,
            Level: level,
            PillarFields: worksheet.PillarFields.Select(MapField).ToList(),
            JintaiFields: worksheet.JintaiFields.Select(MapField).ToList(),
            JuseiFields: worksheet.JuseiFields.Select(MapField).ToList(),
            TenchusatsuField: worksheet.TenchusatsuField is null ? null : MapField(worksheet.TenchusatsuField),
            HintSteps: worksheet.HintSteps.Select(y => new LecturerKitHintDto(y.No, y.Title, y.Formula, y.Explanation)).ToList(),
            Quiz: worksheet.Quiz.Select(q => new LecturerKitQuizDto(
                q.No,
                q.Question,
                q.Choices.Select(c => new LecturerKitQuizChoiceDto(c.Label, c.Text, c.IsCorrect)).ToList(),
                q.AnswerText,
                q.Explanation)).ToList(),
            OutputDirectory: outputDirectory,
            Profile: profile,
            IsTrial: isTrial);
    }
}
