/*
 * Supplies one fixed default practitioner profile: a generic name, an empty sub-name and domain, a
 * dark accent colour, the seal 命, and a disclaimer that results are not guaranteed.
 */
using FortuneKit.Application.Operations;

namespace SanmeigakuPro.Application.Operations;

/// <summary>算命学鑑定書の既定の鑑定士プロフィール。</summary>
public static class SanmeiBranding
{
    public static PractitionerProfile DefaultProfile { get; } = new(
        PractitionerName: "算命学 鑑定",
        SubName: "",
        Domain: "",
        AccentColor: "#1C2A18",
        SealMark: "命",
        BoilerplateText:
            "本書は算命学に基づく傾向の整理であり、将来の結果を保証するものではありません"
            + "。医療・法律・税務・投資など専門領域の判断は各分野の専門家へご相談ください。");
}
