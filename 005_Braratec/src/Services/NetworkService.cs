/*
 * Turns on the Windows mobile hotspot through the WinRT tethering API, sharing an
 * Internet-connected profile under a chosen SSID and passphrase. TryOpenNetworkHotspotAsync fills
 * in missing credentials and records them in HotspotName and HotspotPassWord. It then picks a
 * profile via GetInternetConnectionProfile, applies the access-point configuration and starts
 * tethering if it is not already on. Progress and failures go to the console, and any failure or
 * exception yields false rather than propagating.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;
using Braratec.Shared.Interfaces;

namespace Braratec.Services
{
    public class NetworkService : INetworkService
    {
        public string HotspotName { get; private set; } = "Braratec-Hotspot";
        public string HotspotPassWord { get; private set; }

        public async Task<bool> TryOpenNetworkHotspotAsync(string networkName, string password)
        {

            if (string.IsNullOrEmpty(networkName))
            {
                networkName = HotspotName;
            }
            if (string.IsNullOrEmpty(password))
            {
                // The N format gives 32 hex digits without hyphens; taking the first 8 gives an
                // eight-character hex passphrase, the minimum length WPA2 accepts.
                password = Guid.NewGuid().ToString("N").Substring(0, 8); // 生成随机密码
            }
            // Both are stored before the hotspot is tried, so they hold the last requested values
            // even when starting later fails.
            HotspotName = networkName;
            HotspotPassWord = password;
            try
            {
                // 获取可用的网络连接配置文件
                var connectionProfile = GetInternetConnectionProfile();
                if (connectionProfile == null)
                {
                    Console.WriteLine("错误：未找到可用的 Internet 连接。");
                    return false;
                }

                // 创建网络操作员的Tethering管理器
                var networkOperatorManager = NetworkOperatorTetheringManager.CreateFromConnectionProfile(connectionProfile);

                // 检查当前热点状态
                var operationalState = networkOperatorManager.TetheringOperationalState;
                var currentConfig = networkOperatorManager.GetCurrentAccessPointConfiguration();

                // 创建新的热点配置
                var newConfiguration = new NetworkOperatorTetheringAccessPointConfiguration
                {
                    Ssid = networkName,
                    Passphrase = password
                };
                // 更新热点配置
                await networkOperatorManager.ConfigureAccessPointAsync(newConfiguration);
                // Checked after the configuration is sent: if tethering is already on, the method
                // reports success without calling StartTetheringAsync.
                if (networkOperatorManager.TetheringOperationalState == TetheringOperationalState.On)
                {
                    Console.WriteLine("热点已经处于开启状态。");
                    Console.WriteLine($"SSID: {newConfiguration.Ssid}  密码: {newConfiguration.Passphrase}");
                    return true;
                }
                // 启动热点（无论当前状态，启动即包含新配置）
                Console.WriteLine("正在启动热点...");
                var result = await networkOperatorManager.StartTetheringAsync();
                // Any status other than Success falls through to the final return false.
                if (result.Status == TetheringOperationStatus.Success)
                {
                    Console.WriteLine("热点启动成功！");
                    Console.WriteLine($"SSID: {newConfiguration.Ssid}  密码: {newConfiguration.Passphrase}");
                    Console.WriteLine($"当前连接的设备数: {networkOperatorManager.ClientCount}");
                    return true;
                }
                else
                {
                    Console.WriteLine($"热点启动失败，状态: {result.Status}");
                    Console.WriteLine("可能原因：无线网卡不支持、驱动程序问题或系统策略限制。");
                }
                networkOperatorManager = null;
                newConfiguration = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"发生异常: {ex.Message}");
                Console.WriteLine("\n请检查以下条件：");
                Console.WriteLine("1. 程序是否以管理员身份运行？");
                Console.WriteLine("2. 操作系统是否为 Windows 10 版本 19041 或更高？");
                Console.WriteLine("3. 无线网卡是否支持热点功能？(可通过命令 'netsh wlan show drivers' 查看)");
            }
            return false;
        }

        /// <summary>
        /// 获取一个活跃的、提供 Internet 访问的网络连接配置文件。
        /// </summary>
        /// <returns>有效的 ConnectionProfile，如果不存在则返回 null。</returns>
        private static ConnectionProfile GetInternetConnectionProfile()
        {
            // 获取所有活跃的连接配置文件
            var connectionProfiles = NetworkInformation.GetConnectionProfiles()
                .Where(p => p.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess)
                .ToList();

            // No profile with Internet access means there is nothing to share; the caller then
            // returns false.
            if (connectionProfiles.Count == 0)
            {
                return null;
            }

            // 尝试获取当前的互联网连接
            var internetProfile = NetworkInformation.GetInternetConnectionProfile();
            // Prefers the system's current Internet profile when it is among the filtered ones.
            // Otherwise the first filtered profile is used, so with several connections the choice
            // depends on the order the API returns them in.
            if (internetProfile != null && connectionProfiles.Contains(internetProfile))
            {
                return internetProfile;
            }

            // 如果当前没有互联网连接或不在列表中，返回第一个可用的活跃连接
            return connectionProfiles.First();
        }

    }
}
