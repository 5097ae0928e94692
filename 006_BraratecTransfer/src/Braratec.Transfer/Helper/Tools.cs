/*
 * Two groups of helpers: one picks the machine's LAN IPv4 address, the other starts or stops the
 * FileTransferWebApi executable in a subfolder beside the application. Address selection filters
 * interfaces with IsCandidateNetworkInterface and addresses with IsUsableIPv4Address, then ranks
 * interfaces with GetNetworkPriority. The process helpers find running instances by process name,
 * so they also end copies started from other folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Braratec.Transfer.Helper
{
    public class Tools
    {
        public static IPAddress? GetLocalIPv4()
        {
            var candidate = NetworkInterface.GetAllNetworkInterfaces()
                .Where(IsCandidateNetworkInterface)
                .Select(ni => new { NetworkInterface = ni, Properties = ni.GetIPProperties() })
                .Where(x => x.Properties.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == AddressFamily.InterNetwork &&
                    !IPAddress.Any.Equals(g.Address) &&
                    !IPAddress.None.Equals(g.Address)))
                .Select(x => new
                {
                    Priority = GetNetworkPriority(x.NetworkInterface),
                    Address = x.Properties.UnicastAddresses
                        .Select(a => a.Address)
                        .FirstOrDefault(IsUsableIPv4Address)
                })
                .Where(x => x.Address != null)
                .OrderBy(x => x.Priority)
                .Select(x => x.Address)
                .FirstOrDefault();

            if (candidate != null)
            {
                return candidate;
            }

            // Fallback when no interface has a gateway: take the first usable address on any
            // candidate interface, or return null if there is none.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(IsCandidateNetworkInterface)
                .SelectMany(ni => ni.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(IsUsableIPv4Address);
        }

        private static bool IsCandidateNetworkInterface(NetworkInterface ni)
        {
            if (ni.OperationalStatus != OperationalStatus.Up)
                return false;

            if (ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                return false;

            if (ni.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                return false;

            // Name and description are both matched case-insensitively, so either field containing
            // these words excludes the adapter.
            if (ni.Description.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                return false;

            if (ni.Description.Contains("Wi-Fi Direct", StringComparison.OrdinalIgnoreCase))
                return false;

            if (ni.Name.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                return false;

            if (ni.Name.Contains("Wi-Fi Direct", StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        private static bool IsUsableIPv4Address(IPAddress address)
        {
            if (address.AddressFamily != AddressFamily.InterNetwork)
                return false;

            if (IPAddress.IsLoopback(address))
                return false;

            var bytes = address.GetAddressBytes();
            if (bytes[0] == 169 && bytes[1] == 254)
                return false;

            if (bytes[0] == 192 && bytes[1] == 168 && bytes[2] == 137)
                return false;

            return true;
        }

        private static int GetNetworkPriority(NetworkInterface networkInterface)
        {
            // Lower is preferred: a Wi-Fi adapter with a gateway beats a wired one, and both beat
            // any other type.
            return networkInterface.NetworkInterfaceType switch
            {
                NetworkInterfaceType.Wireless80211 => 0,
                NetworkInterfaceType.Ethernet => 1,
                NetworkInterfaceType.GigabitEthernet => 1,
                _ => 2
            };
        }

        public static bool TryOpenWebApi()
        {
            string exeName = "FileTransferWebApi.exe";
            string workingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string exePath = Path.Combine(workingDirectory, "FileTransferWebApi", exeName);

            // Without the bundled executable, nothing is killed or started and the result is
            // false.
            if (!File.Exists(exePath))
            {
                return false;
            }

            // Matching is by name only, so every process called FileTransferWebApi is ended before
            // the new one starts, wherever it was launched from.
            var runningProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
            if (runningProcesses != null && runningProcesses.Length > 0)
            {
                foreach (var process in runningProcesses)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(); // 等旧进程释放 5041 端口
                    }
                    catch (Exception)
                    {
                        // 忽略已退出或无权限终止的进程。
                    }
                }
            }

            try
            {
                // The runas verb requests elevation, which requires UseShellExecute; the server is
                // told to listen on every interface at port 5041. Any exception from
                // Process.Start, such as a declined elevation prompt, becomes false.
                var webApiProcess = Process.Start(new ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = "--urls http://0.0.0.0:5041",
                    WorkingDirectory = Path.GetDirectoryName(exePath),
                    UseShellExecute = true,
                    Verb = "runas",
                    WindowStyle = ProcessWindowStyle.Hidden
                });

                return webApiProcess != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool TryCloseWebApi()
        {
            string exeName = "FileTransferWebApi.exe";
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileTransferWebApi", exeName);

            // Returns false when the executable is absent, even if a process of that name is
            // running.
            if (!File.Exists(exePath))
            {
                return false;
            }

            var runningProcesses = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName));
            if (runningProcesses != null && runningProcesses.Length > 0)
            {
                foreach (var process in runningProcesses)
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {
                        // 忽略已退出或无权限终止的进程。
                    }
                }

                // True means at least one matching process was found, not that every Kill
                // succeeded; unlike TryOpenWebApi, this does not wait for exit.
                return true;
            }

            // 没有要关闭的 WebApi 进程，视为无需关闭。
            return false;
        }
    }
}
