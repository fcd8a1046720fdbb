/*
 * Charts every person of a three-column CSV (氏名,生年月日,性別) under one rule set and writes the
 * results to a CSV beside the input (or to the given path). A header line starting with 氏名 and
 * blank lines are skipped. A row that cannot be read or calculated becomes a failed row with the
 * reason, and the batch goes on with the next one.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Domain;
using SanmeigakuPro.Application.Readings;
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Application.Batch;

/// <summary>一括鑑定の1行（表示用）。失敗した行は Message に理由を持つ。</summary>
public sealed record BatchReadingRow(
    int LineNumber,
    string Name,
    string BirthDate,
    string Gender,
    string YearPillar,
    string MonthPillar,
    string DayPillar,
    string Genmei,
    string Tenchusatsu,
    string EnergyTotal,
    bool Succeeded,
    string Message);

public sealed record BatchReadingResult(
    IReadOnlyList<BatchReadingRow> Rows,
    int Total,
    int Success,
    int Failed,
    string OutputCsvPath);

public sealed class BatchReadingUseCase
{
    /// <summary>
    /// Patterns are read with the invariant culture. For example, "1985/3/7" matches yyyy/M/d and
    /// "19850307" matches yyyyMMdd.
    /// </summary>
    private static readonly string[] DateFormats = ["yyyy/MM/dd", "yyyy/M/d", "yyyy-MM-dd", "yyyy-M-d", "yyyyMMdd"];

    private readonly ExecuteReadingUseCase _executeReading;

    public BatchReadingUseCase(ExecuteReadingUseCase executeReading) => _executeReading = executeReading;

    public BatchReadingResult Execute(string csvPath, string ruleSetId, string? outputPath = null)
    {
        var rows = new List<BatchReadingRow>();
        var lines = File.ReadAllLines(csvPath, Encoding.UTF8);
        for (var i = 0; i < lines.Length; i++)
        {
            // Each cell is trimmed of spaces, then of surrounding double quotes, then of spaces
            // again. For example, ` "山田" ` becomes 山田.
            var cols = lines[i].Split(',').Select(c => c.Trim().Trim('"').Trim()).ToArray();
            // A header is skipped only on the first line when its first cell is exactly 氏名.
            // Skipped lines still count toward line numbers, because rows use i + 1.
            if (cols.All(c => c.Length == 0) || (i == 0 && cols[0] == "氏名")) continue;
            rows.Add(ReadRow(i + 1, cols, ruleSetId));
        }

        // With no output path given, the result goes into the input's folder. For example,
        // people.csv becomes people_result.csv.
        var output = outputPath ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(csvPath))!, Path.GetFileNameWithoutExtension(csvPath) + "_result.csv");
        var csv = new StringBuilder().AppendLine("行,氏名,生年月日,性別,年柱,月柱,日柱,元命,天中殺,エネルギー,結果");
        foreach (var r in rows)
        {
            csv.AppendLine(string.Join(",", new object[] { r.LineNumber, r.Name, r.BirthDate, r.Gender, r.YearPillar, r.MonthPillar, r.DayPillar, r.Genmei, r.Tenchusatsu, r.EnergyTotal, r.Message }
                .Select(v => Quote(v.ToString()!))));
        }
        // The file is written with a UTF-8 byte-order mark and replaces any existing file at that
        // path.
        File.WriteAllText(output, csv.ToString(), new UTF8Encoding(true));
        var success = rows.Count(r => r.Succeeded);
        return new BatchReadingResult(rows, rows.Count, success, rows.Count - success, output);
    }

    private BatchReadingRow ReadRow(int lineNumber, string[] cols, string ruleSetId)
    {
        var name = cols[0];
        var birth = cols.Length > 1 ? cols[1] : "";
        var genderText = cols.Length > 2 ? cols[2] : "";
        // A missing name or an unreadable date fails the row before any reading is run.
        if (name.Length == 0 || !DateOnly.TryParseExact(birth, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var birthDate))
        {
            return Failed(lineNumber, name, birth, genderText, "氏名または生年月日（yyyy/MM/dd）を読み取れません");
        }

        // Any other text, including an empty cell, maps to Unknown, while the row keeps the
        // original text.
        var gender = genderText switch
        {
            "男" or "男性" => Gender.Male,
            "女" or "女性" => Gender.Female,
            _ => Gender.Unknown,
        };
        try
        {
            // Any exception from the reading becomes a failed row, and the batch carries on.
            var chart = _executeReading.Execute(new BirthProfile(name, birthDate, gender), ruleSetId, "総合鑑定").Chart;
            // The date is written back in one format, so "1985-3-7" is reported as 1985/03/07
            // regardless of how it was entered.
            return new BatchReadingRow(lineNumber, name, birthDate.ToString("yyyy/MM/dd"), genderText,
                chart.YearPillar.Pillar.Kanji, chart.MonthPillar.Pillar.Kanji, chart.DayPillar.Pillar.Kanji,
                chart.Genmei, chart.Tenchusatsu.GroupName, chart.EnergyTotal.ToString(CultureInfo.InvariantCulture), true, "OK");
        }
        catch (Exception ex)
        {
            return Failed(lineNumber, name, birth, genderText, ex.Message);
        }
    }

    /// <summary>
    /// Failed rows keep the raw input, leave every chart column empty and prefix the reason with
    /// エラー:.
    /// </summary>
    private static BatchReadingRow Failed(int lineNumber, string name, string birth, string gender, string message) =>
        new(lineNumber, name, birth, gender, "", "", "", "", "", "", false, "エラー: " + message);

    /// <summary>
    /// A value containing a comma, a quote or a line break is wrapped in quotes with its inner
    /// quotes doubled. For example, a"b becomes "a""b".
    /// </summary>
    private static string Quote(string value) =>
        value.IndexOfAny([',', '"', '\r', '\n']) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
}
