/*
 * Copies a screen rectangle into a bitmap of the same size and saves it as a PNG at the given
 * path. A width or height of zero or less makes the Bitmap constructor throw.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Braratec.Core.Helpers;

/// <summary>
/// 屏幕截图
/// </summary>
public static class ScreenCaptureHelper
{
    /// <summary>
    /// 截图并保存到指定文件路径
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    public static void CaptureScreen(string fileName, int x, int y, int width, int height)
    {
        //创建一个表示屏幕的矩形
        var bounds = new Rectangle(x, y, width, height);
        //依次创建图片和画板
        using var bitmap = new Bitmap(bounds.Width, bounds.Height);
        // CopyFromScreen reads from screen coordinates (x, y) and writes to the bitmap's origin.
        // For example, x=100, y=50, width=200, height=100 captures screen pixels 100–299 across
        // and 50–149 down. The Graphics object is disposed before Save runs.
        using (var g = Graphics.FromImage(bitmap))
        {
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            //执行画图操作，将指定区域截图复制到图片
            g.CopyFromScreen(bounds.X, bounds.Y, 0, 0, bounds.Size);
        }
        //保存图片
        bitmap.Save(fileName, ImageFormat.Png);
    }
}
