using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Braratec.Core.Extensions;
using Braratec.Core.Models;

namespace Braratec.ViewModels
{
    /// <summary>
    /// 更新：下载安装包到缓存的 Updates 文件夹，下载完成后运行安装程序
    /// </summary>
    public partial class UpdateViewModel : BaseViewModel
    {
        private readonly UpdateInfo updateInfo;
        private string installerPath;

        [ObservableProperty]
        public partial string VersionText { get; set; }

        [ObservableProperty]
        public partial UpdateDownLoadType DownLoadType { get; set; }

        [ObservableProperty]
        public partial double Progress { get; set; }

        public UpdateViewModel(UpdateInfo updateInfo)
        {
            this.updateInfo = updateInfo;
            VersionText = $"V{updateInfo.Version}";
        }

        /// <summary>
        /// 立即更新 / 重新下载
        /// </summary>
        [RelayCommand]
        private async Task DownLoad()
        {
            DownLoadType = UpdateDownLoadType.DownLoading;
            Progress = 0;
            try
            {
                installerPath = Path.Combine(FolderHelper.CacheUpdateDir(), Path.GetFileName(new Uri(updateInfo.Url).LocalPath));
                using var client = new HttpClient();
                using var response = await client.GetAsync(updateInfo.Url, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                var total = response.Content.Headers.ContentLength ?? 0;
                await using (var source = await response.Content.ReadAsStreamAsync())
                await using (var target = File.Create(installerPath))
                {
                    var buffer = new byte[81920];
                    long received = 0;
                    int read;
                    while ((read = await source.ReadAsync(buffer)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read));
                        received += read;
                        if (total > 0)
                            Progress = received * 100.0 / total;
                    }
                }
                Progress = 100;
                DownLoadType = UpdateDownLoadType.Completed;
            }
            catch (Exception e)
            {
                e.LogError();
                DownLoadType = UpdateDownLoadType.Failed;
            }
        }

        /// <summary>
        /// 立即安装：运行安装程序并退出
        /// </summary>
        [RelayCommand]
        private void Install()
        {
            Process.Start(new ProcessStartInfo(installerPath) { UseShellExecute = true });
            Environment.Exit(0);
        }
    }
}
