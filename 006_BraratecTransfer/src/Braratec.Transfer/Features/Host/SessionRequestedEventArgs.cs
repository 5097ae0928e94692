using System;

namespace Braratec.Transfer;

/// <summary>
/// 会话请求事件参数
/// </summary>
public class SessionRequestedEventArgs : EventArgs
{
    public ITransferSession Session { get; }
    /// <summary>
    /// 对方设备信息
    /// </summary>
    public DeviceInfoMessage DeviceInfo { get; }
    /// <summary>
    /// 接受连接
    /// </summary>
    public bool Accept { get; set; }
    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="session">会话</param>
    /// <param name="deviceInfo">设备信息</param>
    public SessionRequestedEventArgs(ITransferSession session, DeviceInfoMessage deviceInfo)
    {
        Session = session;
        DeviceInfo = deviceInfo;
    }
}
