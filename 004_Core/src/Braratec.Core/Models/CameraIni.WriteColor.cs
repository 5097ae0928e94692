using System.Globalization;
using Braratec.Core.Helpers;
using Windows.UI;

namespace Braratec.Core.Models;

public partial class CameraIni
{
    /// <summary>
    /// 画笔颜色，保存在 WriteColorText
    /// </summary>
    [ConfigSection("WriteBoard")]
    public Color WriteColor
    {
        get
        {
            var argb = uint.Parse(WriteColorText.TrimStart('#'), NumberStyles.HexNumber);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
        set => WriteColorText = $"#{value.A:X2}{value.R:X2}{value.G:X2}{value.B:X2}";
    }
}
