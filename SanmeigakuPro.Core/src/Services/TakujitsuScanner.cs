/*
 * Rates each day from fromDate forward. It calls DateFortuneAnalyzer.Analyze once per date and
 * copies the kanji, mark, headline and reasons into one candidate per day, in date order.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>One evaluated day in a beneficial-day scan.</summary>
public sealed record TakujitsuCandidate(
    DateOnly Date, string Kanji, string Mark, string Headline,
    IReadOnlyList<string> Reasons);

/// <summary>
/// Evaluates each day in a date range and lets the caller pick and filter the results.
///
/// Pure reuse: no new astrology logic, just loops <see cref="DateFortuneAnalyzer.Analyze"/>
/// over a range. The number of days is clamped to 1..<see cref="MaxDays"/>.
/// </summary>
public static class TakujitsuScanner
{
    public const int MaxDays = 93;  // ~3 months

    public static IReadOnlyList<TakujitsuCandidate> Scan(
        ChartResult chart, DateOnly fromDate, int days)
    {
        // Example: days of 0 or -5 scan one day, and 200 scans 93. The list is sized to this count
        // up front.
        int count = Math.Clamp(days, 1, MaxDays);
        var results = new List<TakujitsuCandidate>(count);
        for (int i = 0; i < count; i++)
        {
            // AddDays throws ArgumentOutOfRangeException if the range runs past DateOnly.MaxValue.
            var d = fromDate.AddDays(i);
            var f = DateFortuneAnalyzer.Analyze(chart, d);
            results.Add(new TakujitsuCandidate(d, f.Kanji, f.Mark, f.Headline, f.Reasons));
        }
        return results;
    }
}
