/*
 * The practitioner's branding printed on every report: name, sub-name, domain, accent colour, seal
 * and the boilerplate text, which reports print as their disclaimer. Brand is the name line that
 * report headings show: the name, followed by the sub-name when there is one.
 */
namespace FortuneKit.Application.Operations;

/// <summary>鑑定士プロフィール（鑑定書のブランディング）。</summary>
public sealed record PractitionerProfile(
    string PractitionerName,
    string SubName,
    string Domain,
    string AccentColor,
    string SealMark,
    string BoilerplateText)
{
    public string Brand => string.IsNullOrWhiteSpace(SubName) ? PractitionerName : $"{PractitionerName}　{SubName}";

    public string Disclaimer => BoilerplateText;
}
