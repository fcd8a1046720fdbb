/*
 * The product editions. AppEdition holds the running one; the shell's titles and menus differ by
 * edition.
 */
namespace FortuneKit.Presentation.Services;

public enum FortuneEditionKind
{
    Trial,
    Learning,
    Standard,
    Pro,
    Premium
}
