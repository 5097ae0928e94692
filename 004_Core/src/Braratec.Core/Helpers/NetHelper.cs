/*
 * Asks WinINet's InternetGetConnectedState whether Windows considers the machine connected,
 * discarding the connection-type flags it reports.
 */
using System.Runtime.InteropServices;

namespace Braratec.Core.Helpers;

public class NetHelper
{
    /// <summary>
    /// 通过调用系统api函数判断是否有可用网络
    /// </summary>
    /// <returns></returns>
    public static bool IsConnectNet()
    {
        var state = 0;
        return InternetGetConnectedState(ref state, 0);
    }

    [DllImport("winInet.dll")]
    private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);
}
