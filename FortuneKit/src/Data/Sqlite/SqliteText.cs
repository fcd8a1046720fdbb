/*
 * Times are stored as UTC text of one fixed width ("O" format), so text order is time order and
 * range comparisons work in SQL. They are read back in the machine's local offset.
 */
using System.Globalization;

namespace FortuneKit.Data.Sqlite;

internal static class SqliteText
{
    public static string FromTime(DateTimeOffset value) => value.UtcDateTime.ToString("O", CultureInfo.InvariantCulture);

    public static DateTimeOffset ToTime(string text) => DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind).ToLocalTime();
}
