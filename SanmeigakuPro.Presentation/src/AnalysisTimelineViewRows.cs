namespace SanmeigakuPro.Presentation.ViewModels;

/// <summary>大運進行曲線 1 点</summary>
public sealed record LuckCurvePoint(
    string Ages,
    string Jusei,
    int Energy,
    bool IsTenchusatsu,
    bool IsCurrent);

/// <summary>要素ごとの強弱レーダー用の得点</summary>
public sealed record ElementRadarPoint(
    string Element,
    double Score,
    double Ratio);
