/*
 * The two reading-text writers: one for a single chart and theme, one for a pair of charts and
 * their compatibility result. SanmeigakuPro.Text implements both.
 */
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;

namespace SanmeigakuPro.Application.Readings;

public interface IProfessionalReadingTextGenerator
{
    ReadingTextDto Generate(ChartResult chart, string theme);
}

public interface ICompatibilityReadingTextGenerator
{
    string Generate(ChartResult chartA, ChartResult chartB, CompatibilityResult result);
}
