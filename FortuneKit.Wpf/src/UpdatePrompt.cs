/*
 * Plain stand-in for the update check against the vendor's update server: no update server is
 * named anywhere in this program, so nothing is checked. It returns at once and never throws.
 */
using System.Windows;

namespace FortuneKit.Wpf;

public static class UpdatePrompt
{
    /// <summary>
    /// The meaning of the last argument isn't recoverable from its only caller; this stand-in
    /// ignores all three.
    /// </summary>
    public static void StartBackgroundCheck(Window owner, string productId, bool flag)
    {
    }
}
