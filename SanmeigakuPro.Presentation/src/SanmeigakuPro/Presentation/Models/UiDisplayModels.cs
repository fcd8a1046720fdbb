namespace SanmeigakuPro.Presentation.Models;

/// <summary>顧客アラートの 1 行。</summary>
public sealed record CustomerAlert(string DisplayName, string When, string Detail);

/// <summary>長期推命の年表の 1 行。</summary>
public sealed record LongTermAnnualRow(
    string Year,
    string Age,
    string Kanji,
    string Shusei,
    string Jusei,
    string Note,
    bool IsCurrent);

/// <summary>占断履歴の 1 行。</summary>
public sealed record ReadingHistoryRow(
    string SessionId,
    string When,
    string Theme,
    string RuleSet,
    string ReadingText,
    string ChartSnapshotJson);

/// <summary>目的別択日の候補日の 1 行。IsRecommended は ◎・○ の日。</summary>
public sealed record TakujitsuCandidateRow(
    string DateLabel,
    string Kanji,
    string Mark,
    string Headline,
    string Reasons,
    bool IsRecommended);
