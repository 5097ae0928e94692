namespace Braratec.Core.Models;

/// <summary>
/// 相机属性的取值范围（亮度、对比度、色调、白平衡、聚焦、曝光、缩放）
/// </summary>
public class SettingInfo
{
    public bool Supported { get; set; }
    public double Min { get; set; }
    public double Max { get; set; }
    public double Step { get; set; }
    public double Default { get; set; }
}
