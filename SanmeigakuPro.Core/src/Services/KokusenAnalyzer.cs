/*
 * Lists directed overcoming lines between stars. Every ordered pair of distinct positions is
 * tested in both directions, using each star's element. A line is added from the overcoming star
 * to the overcome one. The result is a new list, which is empty when nothing overcomes.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 人体星どうしの五行の相剋を調べる。
/// 剋する星から、剋される星に向かう線を作る。
/// </summary>
public static class KokusenAnalyzer
{
    public static IReadOnlyList<KokusenLine> Analyze(IReadOnlyList<JintaiStar> jintaiStars)
    {
        var lines = new List<KokusenLine>();

        for (int i = 0; i < jintaiStars.Count; i++)
        {
            for (int j = 0; j < jintaiStars.Count; j++)
            {
                if (i == j) continue;

                var fromStar = jintaiStars[i];
                var toStar = jintaiStars[j];
                var fromElement = ShuseiCatalog.StarElement(fromStar.Star);
                var toElement = ShuseiCatalog.StarElement(toStar.Star);

                if (Controls(fromElement, toElement))
                {
                    lines.Add(new KokusenLine(
                        fromStar.Position, toStar.Position,
                        fromStar.Star, toStar.Star,
                        fromElement, toElement));
                }
            }
        }

        return lines;
    }

    private static bool Controls(string from, string to)
    {
        int fi = Array.IndexOf(Sexagenary.Elements, from);
        int ti = Array.IndexOf(Sexagenary.Elements, to);
        // An element overcomes the one two places after it, wrapping around, so index 3 overcomes
        // index 0; unknown elements never match.
        return fi >= 0 && ti >= 0 && (fi + 2) % 5 == ti;
    }
}
