namespace SanmeigakuPro.Core.Domain;

/// <summary>人体星(三命名書体系)の個別表示。暦/姓名タブで共通利用される。</summary>
public sealed record JintaiStar(string Position, string Star, string SourceLabel, string Element);
