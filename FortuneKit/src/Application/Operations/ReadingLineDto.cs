namespace FortuneKit.Application.Operations;

/// <summary>鑑定結果の要約1行（区分・項目・値・補足）。</summary>
public sealed record ReadingLineDto(string Group, string Label, string Value, string Note);
