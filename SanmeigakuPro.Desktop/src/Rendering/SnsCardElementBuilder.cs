/*
 * Builds the visual of one SNS card at its full pixel size: a heading for the template, the date,
 * the card's main 干支 in large type, a line of detail, a short text, and the practitioner's name
 * and seal at the foot. The content comes from SnsContentBuilder; the background and text colours
 * follow the colour theme. The customer's name never appears on a card (SNS posts must not name
 * the customer). The same element serves the studio's preview and the PNG export.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FortuneKit.Application.Operations;
using SanmeigakuPro.Application.Operations;
using SanmeigakuPro.Core.Domain;
using SanmeigakuPro.Core.Services;
using SanmeigakuPro.Desktop.Controls;

namespace SanmeigakuPro.Desktop.Rendering;

public static class SnsCardElementBuilder
{
    private static readonly FontFamily CardFont = new("Yu Mincho, MS Mincho");

    public static FrameworkElement Build(
        ChartResult chart,
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardColorThemeKind colorTheme,
        PractitionerProfile profile,
        double width,
        double height)
    {
        var (background, foreground, accent) = colorTheme switch
        {
            SnsCardColorThemeKind.Navy => (ChartColors.New("#0C2236"), ChartColors.New("#F5F0E6"), ChartColors.New("#D4A857")),
            SnsCardColorThemeKind.Kinari => (ChartColors.New("#F3EBDD"), ChartColors.New("#1A1410"), ChartColors.New("#8A2433")),
            _ => (ChartColors.New("#FFFFFF"), ChartColors.New("#1A1410"), ChartColors.New("#B08534")),
        };
        // Sizes are given for a 1080-wide card and scale with the width.
        var unit = width / 1080d;

        string heading;
        string dateLine;
        string main;
        string detail;
        string body;
        switch (template)
        {
            case SnsCardTemplateKind.BornToday:
                var born = SnsContentBuilder.BuildTodayBorn(date);
                heading = "今日生まれの人の星";
                dateLine = $"{born.Date:yyyy年M月d日}（{DayOfWeekKanji(born.Date)}）生まれ";
                main = born.Kanji;
                detail = $"日干 {born.DayStem}・{born.JuseiStar}";
                body = born.JuseiMeaning;
                break;
            case SnsCardTemplateKind.WeekCalendar:
                var week = SnsContentBuilder.BuildWeek(chart, date);
                heading = "今週の暦";
                dateLine = $"{week.WeekStart:yyyy年M月d日}〜{week.WeekStart.AddDays(6):M月d日}";
                main = "";
                detail = "";
                body = string.Join("\n", week.Days.Select(d => $"{d.Date:M/d}（{DayOfWeekKanji(d.Date)}）{d.Kanji}　{d.Mark}"));
                break;
            default:
                var today = SnsContentBuilder.BuildTodayKanji(chart, date);
                heading = "今日の干支";
                dateLine = $"{today.Date:yyyy年M月d日}（{DayOfWeekKanji(today.Date)}）";
                main = today.Kanji;
                detail = $"{today.BranchGlyph}の日　{today.Mark}";
                body = today.Hint;
                break;
        }

        var stack = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        stack.Children.Add(Line(heading, 56 * unit, accent, FontWeights.Bold));
        stack.Children.Add(Line(dateLine, 40 * unit, foreground, FontWeights.Normal, 24 * unit));
        if (main.Length > 0)
        {
            stack.Children.Add(Line(main, 240 * unit, foreground, FontWeights.Bold, 40 * unit));
        }
        if (detail.Length > 0)
        {
            stack.Children.Add(Line(detail, 44 * unit, accent, FontWeights.SemiBold, 16 * unit));
        }
        stack.Children.Add(Line(body, (template == SnsCardTemplateKind.WeekCalendar ? 52 : 40) * unit, foreground, FontWeights.Normal, 48 * unit));

        var footerText = string.IsNullOrWhiteSpace(profile.SealMark) ? profile.Brand : $"{profile.Brand}　{profile.SealMark}";
        var footer = Line(footerText, 32 * unit, accent, FontWeights.SemiBold);
        footer.VerticalAlignment = VerticalAlignment.Bottom;

        var layout = new Grid();
        layout.Children.Add(stack);
        layout.Children.Add(footer);

        return new Border
        {
            Width = width,
            Height = height,
            Background = background,
            BorderBrush = accent,
            BorderThickness = new Thickness(12 * unit),
            Padding = new Thickness(72 * unit),
            Child = layout,
        };
    }

    private static TextBlock Line(string text, double fontSize, Brush brush, FontWeight weight, double topMargin = 0) => new()
    {
        Text = text,
        FontFamily = CardFont,
        FontSize = fontSize,
        FontWeight = weight,
        Foreground = brush,
        TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.Wrap,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = new Thickness(0, topMargin, 0, 0),
    };

    private static string DayOfWeekKanji(DateOnly date) => "日月火水木金土"[(int)date.DayOfWeek].ToString();
}
