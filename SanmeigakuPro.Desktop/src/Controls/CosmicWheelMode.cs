/*
 * Two mutually exclusive display modes for a wheel control.
 */
namespace SanmeigakuPro.Desktop.Controls;

public enum CosmicWheelMode { TwelveBranch, SixtyKanshi }
