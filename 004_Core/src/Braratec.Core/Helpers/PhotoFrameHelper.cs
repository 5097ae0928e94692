using System.Collections.Generic;
using Braratec.Core.Extensions;
using Braratec.Shared.Models;

namespace Braratec.Core.Helpers;

/// <summary>
/// 播放配置相关辅助类
/// </summary>
public class PhotoFrameHelper
{
    /// <summary>
    /// 播放时间间隔
    /// </summary>
    public static List<SettingInfo> PlayIntervals = new()
    {
        new() {Name = "10s", Value = 10},
        new() {Name = "30s", Value = 30},
        new() {Name = "1分钟", Value = 60},
        new() {Name = "3分钟", Value = 180},
        new() {Name = "10分钟", Value = 600},
        new() {Name = "30分钟", Value = 1800},
        new() {Name = "1小时", Value = 3600}
    };

    /// <summary>
    /// 播放顺序
    /// </summary>
    public static List<SettingInfo> PlayOrders = new()
    {
        new() {Name = "随机播放".Language(), Value = 0},
        new() {Name = "顺序播放".Language(), Value = 1}
    };

    /// <summary>
    /// 切换效果
    /// </summary>
    public static List<SettingInfo> PlayAnimations = new()
    {
        new() {Name = "淡入淡出".Language(), Value = 0},
        new() {Name = "渐显".Language(), Value = 1},
        new() {Name = "向左滑动".Language(), Value = 2},
        new() {Name = "向上滑动".Language(), Value = 3}
    };

    /// <summary>
    /// 无操作关闭时间
    /// </summary>
    public static List<SettingInfo> PlayTimes = new()
    {
        new() {Name = "5" + "分钟".Language(), Value = 300},
        new() {Name = "30" + "分钟".Language(), Value = 1800},
        new() {Name = "1" + "小时".Language(), Value = 3600},
        new() {Name = "2" + "小时".Language(), Value = 7200},
        new() {Name = "24" + "小时".Language(), Value = 86400},
        new() {Name = "永不关闭".Language(), Value = 0},
    };
}
