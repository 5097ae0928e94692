using System;
using System.Linq;

namespace Braratec.Shared.Helper
{
    /// <summary>
    /// 当前连接的 Wi-Fi 名称和密码（netsh wlan）
    /// </summary>
    public static class WifiInfo
    {
        public static bool GetCurrentWifiSsidAndPassword(out string ssid, out string password)
        {
            password = string.Empty;
            ssid = string.Empty;
            if (!WindowsFirewallHelper.RunNetsh("wlan show interfaces", out var interfaces))
                return false;
            ssid = ValueOf(interfaces, "SSID");
            if (string.IsNullOrEmpty(ssid))
                return false;
            if (WindowsFirewallHelper.RunNetsh($"wlan show profile name=\"{ssid}\" key=clear", out var profile))
                password = ValueOf(profile, "Key Content", "关键内容");
            return true;
        }

        // netsh 的输出为 “名称    : 值” 一行一项
        static string ValueOf(string output, params string[] names)
        {
            return output.Split('\n')
                .Select(line => line.Split(':', 2))
                .Where(parts => parts.Length == 2 && names.Contains(parts[0].Trim(), StringComparer.OrdinalIgnoreCase))
                .Select(parts => parts[1].Trim())
                .FirstOrDefault() ?? string.Empty;
        }
    }
}
