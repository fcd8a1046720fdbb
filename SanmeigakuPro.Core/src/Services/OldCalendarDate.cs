/*
 * Holds a lunisolar year, month, day and leap flag, and formats them as Japanese text.
 */
namespace SanmeigakuPro.Core.Services;

/// <summary>
/// 旧暦の年月日。IsLeapMonth は当月が閏月かどうか。
/// </summary>
public sealed record OldCalendarDate(int Year, int Month, int Day, bool IsLeapMonth)
{
    public string Format() => $"{Year}年 {(IsLeapMonth ? "閏" : "")}{Month}月{Day}日";
}
