namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 開運ガイド: 大運(10年周期)の運気の流れに沿った指針。
/// </summary>
/// <param name="Element">運の五行。</param>
/// <param name="Basis">依拠している大運（干支と星、年齢幅）。</param>
/// <param name="Colors">運をめぐらす色（五行に対応した色域）。</param>
/// <param name="Direction">運の方角（五行に対応した方位）。</param>
/// <param name="Season">運の季節（五行に対応した季節）。</param>
/// <param name="GoodKanshi">相性の良い日の干支。</param>
/// <param name="Action">開運のための行動。</param>
public sealed record KaiunGuide(
    string Element,
    string Basis,
    string Colors,
    string Direction,
    string Season,
    string GoodKanshi,
    string Action);
