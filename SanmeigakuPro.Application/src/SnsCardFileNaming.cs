/*
 * Builds an exported SNS card's PNG file name by mapping the template, size and colour theme to
 * fixed slugs and joining them with the date; it keeps no state.
 */
namespace SanmeigakuPro.Application.Operations;

/// <summary>
/// SNSカード書き出しファイル名の純規則（ディレクトリ名生成の一般方針に沿う）。
/// テンプレート種別・撮影日・画像比率・配色に一意に対応していなければならない。
/// </summary>
public static class SnsCardFileNaming
{
    /// <summary>
    /// sns_{種別}_{yyyyMMdd}_{比率}_{配色}.png
    /// 種別スラグ: kyo-kanshi / kyo-umare / konshu-koyomi
    /// 比率スラグ: square / portrait
    /// 配色スラグ: white / navy / kinari
    /// </summary>
    public static string BuildFileName(
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardSizeKind size,
        SnsCardColorThemeKind colorTheme)
    {
        // Any template value without its own arm falls back to "kyo-kanshi".
        var t = template switch
        {
            SnsCardTemplateKind.BornToday => "kyo-umare",
            SnsCardTemplateKind.WeekCalendar => "konshu-koyomi",
            _ => "kyo-kanshi",
        };
        // Every size except Portrait yields "square".
        var s = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        var c = colorTheme switch
        {
            SnsCardColorThemeKind.Navy => "navy",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };

        // For example, WeekCalendar with Portrait and Navy gives
        // sns_konshu-koyomi_{yyyyMMdd}_portrait_navy.png.
        return $"sns_{t}_{date:yyyyMMdd}_{s}_{c}.png";
    }
}
