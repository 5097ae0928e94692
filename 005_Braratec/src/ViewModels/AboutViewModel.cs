/*
 * Backs the about screen. The constructor reads the auto-update flag from the shared CameraIni and
 * formats the current version. It then raises the update service's state-changed callback and
 * starts an update check, which sets HaveUpdate once a newer version is found. Changing AutoUpdate
 * writes the flag back and saves the configuration.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;

namespace Braratec.ViewModels
{
    public partial class AboutViewModel : BaseViewModel
    {
        [ObservableProperty]
        public partial bool AutoUpdate { get; set; }

        [ObservableProperty]
        public partial bool HaveUpdate { get; set; }

        [ObservableProperty]
        public partial string VersionText { get; set; }

        public AboutViewModel()
        {
            AutoUpdate = Ioc.Default.GetService<CameraIni>().AutoUpdate;

            var current = Ioc.Default.GetService<IUpdateService>().CurrentVersion;
            VersionText = $"V{current.Major}.{current.Minor}.{current.Build}";

            //更新状态
            Ioc.Default.GetService<IUpdateService>().UpdateStateChanged?.Invoke();

            // This call is not awaited, so construction finishes before the check does, and
            // HaveUpdate is never reset to false.
            CheckUpdate();

        }

        private async void CheckUpdate()
        {
            //updateInfo为空为当前已是最新版
            var updateInfo = await UpdateHelper.CheckUpdateVersion();
            if (updateInfo != null)
                HaveUpdate = true;
        }

        /// <summary>
        /// This also runs for the constructor's first assignment when the saved flag is true, which
        /// saves the configuration and fires the callback a second time.
        /// </summary>
        partial void OnAutoUpdateChanged(bool value)
        {
            var config = Ioc.Default.GetService<CameraIni>();
            config.AutoUpdate = value;
            config.Save();

            if (value)
                Ioc.Default.GetService<IUpdateService>().UpdateStateChanged?.Invoke();
        }

    }
}
