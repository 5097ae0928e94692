using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Braratec.Shared.Helper
{
    /// <summary>
    /// Windows 防火墙入站规则（netsh advfirewall）。需要管理员权限；失败时返回 false，不抛异常。
    /// </summary>
    public static class WindowsFirewallHelper
    {
        /// <summary>
        /// 本程序的 TCP 入站规则（任意本地端口）
        /// </summary>
        public static bool EnsureInboundTcpAnyLocalPortRule(string rule, bool removeOnly = false)
        {
            DeleteInboundRule(rule);
            return removeOnly || AddInboundRule(rule, $"protocol=TCP localport=any program=\"{Environment.ProcessPath}\"", true);
        }

        /// <summary>
        /// mDNS（UDP 5353）入站规则
        /// </summary>
        public static bool EnsureInboundMdnsRule(string rule, bool removeOnly = false)
        {
            DeleteInboundRule(rule);
            return removeOnly || AddInboundRule(rule, "protocol=UDP localport=5353", true);
        }

        public static bool EnsureInboundRuleForProgram(string rule, string exePath, bool enabled = true)
        {
            DeleteInboundRule(rule);
            return AddInboundRule(rule, $"program=\"{exePath}\"", enabled);
        }

        public static bool EnsureInboundTcpPortRule(string rule, int port, bool enabled = true)
        {
            DeleteInboundRule(rule);
            return AddInboundRule(rule, $"protocol=TCP localport={port}", enabled);
        }

        public static bool DeleteInboundRule(string rule)
        {
            return RunNetsh($"advfirewall firewall delete rule name=\"{rule}\" dir=in", out _);
        }

        static bool AddInboundRule(string rule, string match, bool enabled)
        {
            return RunNetsh($"advfirewall firewall add rule name=\"{rule}\" dir=in action=allow {match} enable={(enabled ? "yes" : "no")}", out _);
        }

        static Encoding OemEncoding()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);
        }

        internal static bool RunNetsh(string arguments, out string output)
        {
            output = string.Empty;
            try
            {
                using var process = Process.Start(new ProcessStartInfo("netsh", arguments)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    // netsh writes in the console (OEM) code page, e.g. 936 on Chinese Windows
                    StandardOutputEncoding = OemEncoding()
                });
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit(10000);
                return process.HasExited && process.ExitCode == 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
