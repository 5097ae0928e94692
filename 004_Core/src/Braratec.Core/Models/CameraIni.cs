using Braratec.Core.Helpers;
using BraratecCore.Helpers;

namespace Braratec.Core.Models;

/// <summary>
/// 相机与程序设置（Cache\cameraini.ini）
/// </summary>
public partial class CameraIni
{
    private static string IniPath => Path.Combine(FolderHelper.CacheFolder(), "cameraini.ini");

    public void Load()
    {
        var iniInfo = new ConfigManager<CameraIni>(IniPath).Load();
        if (iniInfo == null) return;
        foreach (var prop in typeof(CameraIni).GetProperties())
            prop.SetValue(this, prop.GetValue(iniInfo));
    }

    public void Save()
    {
        new ConfigManager<CameraIni>(IniPath).Save(this);
    }

    /// <summary>
    /// 换相机后恢复相机的默认设置
    /// </summary>
    public void ReSet()
    {
        ResolutionRatio = string.Empty;
        Brightness = Contrast = Hue = Exposure = Angle = null;
        Horizontal = Vertical = null;
        WhiteBalance = WhiteBalanceType.Normal;
        AutoFocus = null;
        Save();
    }

    /// <summary>
    /// 检查更新的地址，空时不检查
    /// </summary>
    [ConfigSection("Update")]
    public string UpdateUrl { get; set; } = string.Empty;

    [ConfigSection("Update")]
    public bool AutoUpdate { get; set; }

    public BraratecType BraratecType { get; set; } = BraratecType.Camera;
    public DirectionType DirectionType { get; set; } = DirectionType.Right;
    public bool OpenWarningTone { get; set; } = true;
    public bool ShowGridLine { get; set; }

    [ConfigSection("Camera")]
    public string CameraId { get; set; } = string.Empty;

    [ConfigSection("Camera")]
    public string ResolutionRatio { get; set; } = string.Empty;

    [ConfigSection("Camera")]
    public double? Brightness { get; set; }

    [ConfigSection("Camera")]
    public double? Contrast { get; set; }

    [ConfigSection("Camera")]
    public double? Hue { get; set; }

    [ConfigSection("Camera")]
    public double? Exposure { get; set; }

    [ConfigSection("Camera")]
    public WhiteBalanceType WhiteBalance { get; set; } = WhiteBalanceType.Normal;

    [ConfigSection("Camera")]
    public bool? AutoFocus { get; set; }

    [ConfigSection("Camera")]
    public double? Angle { get; set; }

    /// <summary>
    /// 水平翻转：1 正常，-1 翻转
    /// </summary>
    [ConfigSection("Camera")]
    public int? Horizontal { get; set; }

    /// <summary>
    /// 垂直翻转：1 正常，-1 翻转
    /// </summary>
    [ConfigSection("Camera")]
    public int? Vertical { get; set; }

    /// <summary>
    /// 画笔颜色 #AARRGGBB（WriteColor 的保存形式）
    /// </summary>
    [ConfigSection("WriteBoard")]
    public string WriteColorText { get; set; } = "#FFFF0000";

    [ConfigSection("WriteBoard")]
    public double WriteThickness { get; set; } = 4;

    [ConfigSection("WriteBoard")]
    public double EraseWidth { get; set; } = 40;

    [ConfigSection("WriteBoard")]
    public double EraseHeight { get; set; } = 40 * 1.59;
}
