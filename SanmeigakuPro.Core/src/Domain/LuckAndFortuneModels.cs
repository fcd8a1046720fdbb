namespace SanmeigakuPro.Core.Domain;

/// <summary>
/// 大運。十年ごとに切り替わる運勢周期を表すモデル。
/// </summary>
/// <param name="Order">大運の順序。</param>
/// <param name="StartAge">開始年齢。</param>
/// <param name="EndAge">終了年齢。</param>
/// <param name="StartYear">開始年。</param>
/// <param name="Pillar">大運干支。</param>
/// <param name="Shusei">十大主星。</param>
/// <param name="Jusei">十二大従星。</param>
/// <param name="JuseiEnergy">従星のエネルギー値。</param>
/// <param name="IsTenchusatsu">天中殺に該当する場合は true。</param>
/// <param name="Note">補足メモ。</param>
public sealed record LuckCycle(
    int Order,
    int StartAge,
    int EndAge,
    int StartYear,
    Pillar Pillar,
    string Shusei,
    string Jusei,
    int JuseiEnergy,
    bool IsTenchusatsu,
    string Note);

/// <summary>
/// 年運。対象年の干支と補助情報を表すモデル。
/// </summary>
/// <param name="Year">西暦年。</param>
/// <param name="Age">年齢。</param>
/// <param name="Pillar">年干支。</param>
/// <param name="Shusei">十大主星。</param>
/// <param name="Jusei">十二大従星。</param>
/// <param name="JuseiEnergy">従星のエネルギー値。</param>
/// <param name="IsTenchusatsu">対象年が天中殺に該当する場合は true。</param>
/// <param name="Note">補足メモ。</param>
public sealed record AnnualFortune(
    int Year,
    int Age,
    Pillar Pillar,
    string Shusei,
    string Jusei,
    int JuseiEnergy,
    bool IsTenchusatsu,
    string Note);

/// <summary>
/// 月運。二十四節気切替ベースの月柱を表すモデル。
/// </summary>
/// <param name="Year">年。</param>
/// <param name="TermLabel">節入りラベル。</param>
/// <param name="TermName">節入り名。</param>
/// <param name="Pillar">月柱。</param>
/// <param name="Shusei">十大主星。</param>
/// <param name="Jusei">十二大従星。</param>
/// <param name="JuseiEnergy">従星のエネルギー値。</param>
/// <param name="IsTenchusatsu">月柱が天中殺に該当する場合は true。</param>
/// <param name="Note">補足メモ。</param>
public sealed record MonthlyFortuneRow(
    int Year,
    string TermLabel,
    string TermName,
    Pillar Pillar,
    string Shusei,
    string Jusei,
    int JuseiEnergy,
    bool IsTenchusatsu,
    string Note);
