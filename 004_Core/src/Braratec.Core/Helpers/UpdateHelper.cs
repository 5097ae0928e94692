using System.Net.Http.Json;
using Braratec.Core.Models;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Braratec.Core.Helpers;

/// <summary>
/// 检查更新：GET CameraIni.UpdateUrl，返回 UpdateInfo 的 JSON
/// </summary>
public static class UpdateHelper
{
    /// <summary>
    /// 有新版本时返回更新信息；已是最新、没有更新地址或没有应答时返回 null
    /// </summary>
    public static async Task<UpdateInfo> CheckUpdateVersion()
    {
        var url = Ioc.Default.GetService<CameraIni>()?.UpdateUrl;
        if (string.IsNullOrWhiteSpace(url)) return null;
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var info = await client.GetFromJsonAsync<UpdateInfo>(url);
            if (info != null && Version.Parse(info.Version) > AppVersionHelper.GetEntryAssemblyVersion())
                return info;
        }
        catch (Exception)
        {
            // 没有应答或应答无效：视为没有更新
        }
        return null;
    }
}
