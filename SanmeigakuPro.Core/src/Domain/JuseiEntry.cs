namespace SanmeigakuPro.Core.Domain;

/// <summary>十二大従星(三命名鑑版の簡易割り当て)の個別表示。</summary>
public sealed record JuseiEntry(string Period, string BodyPosition, string Star, string SourceBranch, int Energy, string StageName);
