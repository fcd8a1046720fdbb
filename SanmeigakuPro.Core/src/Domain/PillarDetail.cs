using System.Collections.Generic;

namespace SanmeigakuPro.Core.Domain;

/// <summary>出生図の四柱(年/月/日/時)の個別表示。暦/姓名タブで共通利用される。</summary>
public sealed record PillarDetail(string Position, Pillar Pillar, IReadOnlyList<HiddenStemEntry> HiddenStems, string SelectedHiddenStem, bool IsTenchusatsuBranch);
