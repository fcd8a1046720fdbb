/*
 * Defines the follow-up event record scheduled for a customer and the fixed set of event kind
 * strings, with All listing every kind in a stable order.
 */
using SanmeigakuPro.Core.Domain;

namespace SanmeigakuPro.Core.Services;

/// <summary>フォローアップ（顧客サービス）の予定イベント。</summary>
public sealed record FollowUpEvent(
    string CustomerId,
    string CustomerName,
    DateOnly Date,
    string Kind,
    string Title,
    string Detail);

/// <summary>フォローアップ種別。</summary>
public static class FollowUpKinds
{
    public const string AnnualTenchusatsuEnter = "年運天中殺入り";
    public const string AnnualTenchusatsuExit = "年運天中殺明け";
    public const string LuckCycleSwitch = "大運切替";
    public const string DoubleTenchusatsuStart = "二重天中殺開始";
    public const string Birthday = "誕生日";
    public const string MonthlyTenchusatsu = "月運天中殺";
    public const string Other = "転機日";

    /// <summary>
    /// All repeats each constant, so a new kind must also be added here to appear in the list.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        AnnualTenchusatsuEnter, AnnualTenchusatsuExit, LuckCycleSwitch,
        DoubleTenchusatsuStart, Birthday, MonthlyTenchusatsu, Other,
    ];
}
