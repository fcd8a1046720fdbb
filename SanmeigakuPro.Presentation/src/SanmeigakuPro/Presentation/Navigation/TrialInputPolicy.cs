/*
 * The trial's input limit: without activation a chart can be computed only for birth dates inside
 * a fixed window. The shell moves the intake date into the window when the trial starts and
 * refuses dates outside it with OutOfRangeMessage.
 */
namespace SanmeigakuPro.Presentation.Navigation;

/// <summary>体験版で入力できる生年月日の範囲。</summary>
public static class TrialInputPolicy
{
    public static DateOnly WindowStart { get; } = new(1980, 1, 1);

    public static DateOnly WindowEnd { get; } = new(1989, 12, 31);

    /// <summary>体験版の開始時に入れる生年月日（範囲内）。</summary>
    public static DateOnly DefaultDate { get; } = new(1985, 6, 15);

    public static bool IsAllowed(DateOnly birthDate) => birthDate >= WindowStart && birthDate <= WindowEnd;

    public static string OutOfRangeMessage { get; } =
        $"体験版で鑑定できる生年月日は {WindowStart:yyyy/MM/dd}〜{WindowEnd:yyyy/MM/dd} です。すべての生年月日の鑑定は製品版でご利用いただけます。";

    public static string RangeNotice { get; } =
        $"（体験版で入力できる生年月日: {WindowStart:yyyy/MM/dd}〜{WindowEnd:yyyy/MM/dd}）";
}
