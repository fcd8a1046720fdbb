namespace SanmeigakuPro.Application.Operations;

/// <summary>顧客ごとの鑑定室メモの保存先。</summary>
public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);

    void Append(string customerId, CockpitNoteEntry entry);

    void Update(string customerId, CockpitNoteEntry entry);

    void Delete(string customerId, string entryId);

    void DeleteAll(string customerId);
}

/// <summary>報告書構成設定の保存先。未保存なら Load は null。</summary>
public interface IReportLayoutStore
{
    ReportLayoutSettings? Load();

    void Save(ReportLayoutSettings settings);

    void Reset();
}
