namespace Braratec.Core.Interfaces;

/// <summary>
/// 当前版本和更新状态
/// </summary>
public interface IUpdateService
{
    Version CurrentVersion { get; }

    /// <summary>
    /// 更新状态改变（调用方直接调用或 += ）
    /// </summary>
    Action UpdateStateChanged { get; set; }
}
