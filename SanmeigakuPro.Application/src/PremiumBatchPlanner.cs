/*
 * Splits a customer list into those who can get paid reports and the names of those lacking a
 * birth date. It also turns comma-separated kind text into a deduplicated list of report kinds,
 * falling back to all three kinds, and Label gives each kind its display text.
 */
using FortuneKit.Application.Customers;

namespace SanmeigakuPro.Application.Operations;

/// <summary>選択された顧客（または全件）から有料レポートの生成対象を抽出する。</summary>
public sealed record PremiumBatchTargetSelection(
    IReadOnlyList<CustomerListItemDto> Targets,
    IReadOnlyList<string> SkippedNoBirthDateNames);

public static class PremiumBatchPlanner
{
    public static PremiumBatchTargetSelection SelectTargets(
        IReadOnlyList<CustomerListItemDto> customers,
        IReadOnlyCollection<string>? selectedCustomerIds = null)
    {
        // A null or empty selection means every customer; otherwise the input order is kept and
        // ids matching no customer are ignored.
        IReadOnlyList<CustomerListItemDto> pool = selectedCustomerIds is { Count: > 0 }
            ? [.. customers.Where(c => selectedCustomerIds.Contains(c.CustomerId))]
            : customers;

        var targets = new List<CustomerListItemDto>();
        var skipped = new List<string>();
        foreach (var c in pool)
        {
            // A birth date left at its default value counts as missing, and only the display name
            // is recorded.
            if (c.BirthDate == default)
            {
                skipped.Add(c.DisplayName);
                continue;
            }
            targets.Add(c);
        }
        return new PremiumBatchTargetSelection(targets, skipped);
    }

    /// <summary>カンマ区切りの種別テキストを <see cref="PremiumBatchKind"/> 列に変換する。
    /// 不明なテキストは無視し、すべて無効ならデフォルト（手帳・差分・月運の 3 種類）を返す。</summary>
    public static IReadOnlyList<PremiumBatchKind> ParseKinds(string? kindsText)
    {
        if (string.IsNullOrWhiteSpace(kindsText))
            return [PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly];

        var parsed = new List<PremiumBatchKind>();
        foreach (var raw in kindsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // Matching ignores case; for example "Diff, techo, DIFF, x" yields [Diff, Techo],
            // since x maps to null and the repeat is dropped.
            var mapped = raw.ToLowerInvariant() switch
            {
                "techo" or "手帳" or "kaiun-techo" => (PremiumBatchKind?)PremiumBatchKind.Techo,
                "diff" or "差分" => PremiumBatchKind.Diff,
                "monthly" or "月運" => PremiumBatchKind.Monthly,
                _ => null,
            };
            if (mapped is { } k && !parsed.Contains(k))
                parsed.Add(k);
        }
        return parsed.Count > 0 ? parsed
            : [PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly];
    }

    /// <summary>
    /// Values without a listed label fall back to the enum member name.
    /// </summary>
    public static string Label(this PremiumBatchKind kind) => kind switch
    {
        PremiumBatchKind.Techo => "年間開運手帳",
        PremiumBatchKind.Diff => "差分レポート",
        PremiumBatchKind.Monthly => "月運深掘りレポート",
        _ => kind.ToString(),
    };
}

public sealed record PremiumBatchResultItem(
    string CustomerName,
    PremiumBatchKind Kind,
    bool Success,
    string? OutputPath,
    string? Error);
