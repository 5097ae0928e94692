/*
 * Holds the primary display's outer size, read once at type initialization, next to a settable
 * 1920x1080 reference size.
 */
using Microsoft.UI.Windowing;

namespace Braratec.Core.Helpers;
public class DpiUtils {
    public static int Width { get; set; } = DisplayArea.Primary.OuterBounds.Width;
    public static int Height { get; set; } = DisplayArea.Primary.OuterBounds.Height;
    public static double DefaultWidth { get; set; } = 1920;
    public static double DefaultHeight { get; set; } = 1080;
}
