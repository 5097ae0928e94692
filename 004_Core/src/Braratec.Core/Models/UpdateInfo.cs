namespace Braratec.Core.Models;

/// <summary>
/// 更新地址返回的版本信息（JSON：{"version":"1.2.3","isConstraint":false,"url":"安装包地址"}）
/// </summary>
public class UpdateInfo
{
    /// <summary>
    /// 新版本号
    /// </summary>
    public string Version { get; set; }

    /// <summary>
    /// 是否强制更新
    /// </summary>
    public bool IsConstraint { get; set; }

    /// <summary>
    /// 安装包下载地址
    /// </summary>
    public string Url { get; set; }
}
