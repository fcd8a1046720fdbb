/*
 * Supplies solar-term start times and winter-solstice times from CSV masters, or from generated
 * fixed approximate dates when the term CSV is absent. Terms are sorted once in the constructor,
 * and each lookup scans that list, either by year and name or by time. Years missing from the
 * optional solstice table fall back to the midpoint estimate, and MasterVersion records which
 * sources were used.
 */
using System.Globalization;

namespace SanmeigakuPro.Core.Services;

public sealed record SetsuTerm(
    int Year,
    string TermName,
    DateTime StartJst,
    int SolarMonthIndex,
    string MonthBranch);

public sealed class CsvSolarTermProvider : ISolarTermProvider
{
    private readonly List<SetsuTerm> _terms;
    private readonly IReadOnlyDictionary<int, DateTime> _winterSolstices;

    private CsvSolarTermProvider(
        IEnumerable<SetsuTerm> terms,
        string masterVersion,
        IReadOnlyDictionary<int, DateTime>? winterSolstices = null)
    {
        // Sorting is required whatever the CSV row order: FindPreviousOrEqual stops at the first
        // term later than its argument, and FindNext takes the first later one.
        _terms = terms.OrderBy(static t => t.StartJst).ToList();
        MasterVersion = masterVersion;
        _winterSolstices = winterSolstices ?? new Dictionary<int, DateTime>();
    }

    public string MasterVersion { get; }
    public IReadOnlyList<SetsuTerm> Terms => _terms;

    /// <summary>
    /// Without the term CSV, the solstice path is ignored and every solstice is estimated. With
    /// both files, the loaded terms are reused in a new instance and the version gains a suffix.
    /// </summary>
    public static CsvSolarTermProvider LoadOrFallback(string csvPath, string? winterSolsticePath = null)
    {
        if (!File.Exists(csvPath))
        {
            return new(BuildApproximateTerms(), "approximate_fallback");
        }
        var provider = Load(csvPath);
        if (winterSolsticePath != null && File.Exists(winterSolsticePath))
        {
            var solstices = LoadWinterSolstices(winterSolsticePath);
            return new(provider._terms, provider.MasterVersion + "+winter_solstice_jst_1900_2100", solstices);
        }
        return provider;
    }

    public static CsvSolarTermProvider Load(string csvPath)
    {
        var terms = new List<SetsuTerm>();
        // Skip(1) drops the header row. Columns are year, name, start time, then index at 4 and
        // branch at 5. Column 3 is not read, but a row with fewer than six fields still throws.
        foreach (var line in File.ReadLines(csvPath).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            var cols = line.Split(',');
            if (cols.Length < 6)
            {
                throw new FormatException($"Invalid solar-term row: {line}");
            }
            terms.Add(new(
                int.Parse(cols[0], CultureInfo.InvariantCulture),
                cols[1],
                ParseJst(cols[2]),
                int.Parse(cols[4], CultureInfo.InvariantCulture),
                cols[5]));
        }
        if (terms.Count == 0)
        {
            throw new InvalidOperationException("Solar-term master contains no rows.");
        }
        return new(terms, "solar_terms_setsu_jst_1900_2100");
    }

    public SetsuTerm FindRisshun(int year)
    {
        return _terms.FirstOrDefault(t => t.Year == year && t.TermName == "立春")
            ?? throw new InvalidOperationException($"立春 is missing for {year}.");
    }

    /// <summary>
    /// Returns the last term starting at or before jst, so a time exactly at a term's start belongs
    /// to that term. A time before the first term throws.
    /// </summary>
    public SetsuTerm FindPreviousOrEqual(DateTime jst)
    {
        SetsuTerm? previous = null;
        foreach (var term in _terms)
        {
            if (term.StartJst > jst)
            {
                break;
            }
            previous = term;
        }
        return previous ?? throw new ArgumentOutOfRangeException(nameof(jst), "Date is before solar-term master range.");
    }

    public SetsuTerm FindNext(DateTime jst)
    {
        return _terms.FirstOrDefault(t => t.StartJst > jst)
            ?? throw new ArgumentOutOfRangeException(nameof(jst), "Date is after solar-term master range.");
    }

    public DateTime ApproximateWinterSolstice(int year)
    {
        var current = _terms.FirstOrDefault(t => t.Year == year && t.TermName == "大雪")
            ?? throw new InvalidOperationException($"大雪 is missing for {year}.");
        var next = _terms.FirstOrDefault(t => t.Year == year + 1 && t.TermName == "小寒")
            ?? throw new InvalidOperationException($"小寒 is missing for {year + 1}.");
        // Adds half the gap between 大雪 of year and the 小寒 tagged year + 1 to the 大雪 start. For
        // example, starts of Dec 7 00:00 and Jan 6 00:00 are 30 days apart, which gives Dec 22
        // 00:00.
        return current.StartJst + TimeSpan.FromTicks((next.StartJst - current.StartJst).Ticks / 2);
    }

    /// <summary>
    /// 冬至の実値（特定日・時刻）。
    /// master 外の year は近似（ApproximateWinterSolstice）へ縮退する。
    /// </summary>
    public DateTime FindWinterSolstice(int year)
    {
        return _winterSolstices.TryGetValue(year, out var jst)
            ? jst
            : ApproximateWinterSolstice(year);
    }

    private static Dictionary<int, DateTime> LoadWinterSolstices(string csvPath)
    {
        var dict = new Dictionary<int, DateTime>();
        foreach (var line in File.ReadLines(csvPath).Skip(1))
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }
            var cols = line.Split(',');
            if (cols.Length < 2)
            {
                throw new FormatException($"Invalid winter-solstice row: {line}");
            }
            // A repeated year keeps its last row. Unlike Load, an empty file yields an empty
            // table, which leaves every year on the estimate.
            dict[int.Parse(cols[0], CultureInfo.InvariantCulture)] = ParseJst(cols[1]);
        }
        return dict;
    }

    private static DateTime ParseJst(string value)
    {
        // Months, days and hours may have one or two digits. The result carries no time zone, and
        // no conversion is applied.
        var formats = new[] { "yyyy/M/d H:mm", "yyyy/MM/dd HH:mm", "yyyy/M/d HH:mm", "yyyy/MM/dd H:mm" };
        return DateTime.ParseExact(
            value.Trim(),
            formats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None);
    }

    private static IEnumerable<SetsuTerm> BuildApproximateTerms()
    {
        var names = new[] { "立春", "啓蟄", "清明", "立夏", "芒種", "小暑", "立秋", "白露", "寒露", "立冬", "大雪", "小寒" };
        var branches = new[] { "寅", "卯", "辰", "巳", "午", "未", "申", "酉", "戌", "亥", "子", "丑" };
        var months = new[] { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 1 };
        var days = new[] { 4, 6, 5, 6, 6, 7, 8, 8, 8, 7, 7, 6 };
        for (var year = 1900; year <= 2100; year++)
        {
            for (var i = 0; i < 12; i++)
            {
                // 小寒 falls in January, so it is dated and tagged with the next calendar year, as
                // in the CSV. Every generated term starts at 12:00.
                var calendarYear = months[i] == 1 ? year + 1 : year;
                if (calendarYear <= 2101)
                {
                    yield return new(
                        calendarYear,
                        names[i],
                        new DateTime(calendarYear, months[i], days[i], 12, 0, 0),
                        i,
                        branches[i]);
                }
            }
        }
    }
}
