/*
 * The services that write one report, calendar or image file from a request and describe the
 * written file in a result. The PDF, text and .ics writers live in SanmeigakuPro.Pdf; the SNS card
 * writer lives in the desktop part.
 */
namespace SanmeigakuPro.Application.Operations;

public interface IPerpetualCalendarPdfExporter
{
    PerpetualCalendarPdfResult Export(PerpetualCalendarPdfRequest request);
}

public interface ITakujitsuReportPdfExporter
{
    TakujitsuReportPdfResult Export(TakujitsuReportPdfRequest request);
}

public interface IKaiunTechoPdfExporter
{
    KaiunTechoPdfResult Export(KaiunTechoPdfRequest request);
}

public interface IMonthlyDeepReportPdfExporter
{
    MonthlyDeepReportPdfResult Export(MonthlyDeepReportPdfRequest request);
}

public interface IDiffReportPdfExporter
{
    DiffReportPdfResult Export(DiffReportPdfRequest request);
}

public interface IFamilyMatrixPdfExporter
{
    FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request);
}

public interface IRuleSetComparisonPdfExporter
{
    RuleSetComparisonPdfResult Export(RuleSetComparisonPdfRequest request);
}

public interface ILifeMapPdfExporter
{
    LifeMapPdfResult Export(LifeMapPdfRequest request);
}

public interface IThemeDetailPdfExporter
{
    ThemeDetailPdfResult Export(ThemeDetailPdfRequest request);
}

public interface IMailReadingPdfExporter
{
    MailReadingPdfResult Export(MailReadingPdfRequest request);
}

public interface ILecturerKitPdfExporter
{
    LecturerKitPdfResult Export(LecturerKitPdfRequest request);
}

public interface IFollowUpLetterPdfExporter
{
    FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request);
}

public interface IPrepSheetPdfExporter
{
    PrepSheetPdfResult Export(PrepSheetPdfRequest request);
}

public interface ITextReportExporter
{
    TextReportExportResult Export(TextReportExportRequest request);
}

public interface IIcsExporter
{
    IcsExportResult Export(IcsExportRequest request);
}

public interface ISnsCardImageExporter
{
    SnsCardExportResult Export(SnsCardExportRequest request);

    /// <summary>指定日から7日分のカードを書き出す。</summary>
    IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request);
}
