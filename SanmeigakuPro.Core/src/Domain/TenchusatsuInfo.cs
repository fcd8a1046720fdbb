using System.Collections.Generic;

namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 四柱の地支に天中殺が含まれるかを判定した結果をまとめた表示用ドメイン型。
/// </summary>
public sealed record TenchusatsuInfo(
    string GroupBranches,
    string GroupName,
    string Summary,
    IReadOnlyList<int> UpcomingYears);
