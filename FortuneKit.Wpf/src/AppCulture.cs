/*
 * Dates are shown and parsed as 1985/06/15 or yyyy年M月d日 everywhere. A Japanese user setting may
 * pick the Japanese era calendar for the current culture, which would turn those into era years,
 * so the culture's calendar is set to the Gregorian one for this thread and every new thread.
 */
using System.Globalization;

namespace FortuneKit.Wpf;

public static class AppCulture
{
    public static void EnsureGregorianCalendar()
    {
        var culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
        if (culture.DateTimeFormat.Calendar is not GregorianCalendar)
        {
            var gregorian = culture.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault();
            if (gregorian is null) return;
            culture.DateTimeFormat.Calendar = gregorian;
        }
        CultureInfo.CurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
    }
}
