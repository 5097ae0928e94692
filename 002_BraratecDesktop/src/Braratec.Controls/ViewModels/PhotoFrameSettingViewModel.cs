/*
 * Loads the photo-frame playback settings from the shared AppIni service, shows each choice as an
 * entry picked from a fixed option list, and writes the choices back on save. A bool setting that
 * was never stored defaults to true. Each list setting is stored as the position of the chosen
 * entry in its list, not as its Value. So the order of each list must stay the same, or saved
 * settings will point to different entries.
 */
using System.Collections.ObjectModel;
using Braratec.Shared.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

namespace Braratec.Controls.ViewModels
{
    public partial class PhotoFrameSettingViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool autoPlay = true;
        [ObservableProperty]
        private bool showDateTime = true;
        [ObservableProperty]
        private bool showWeather = true;
        [ObservableProperty]
        private bool haveVoice = true;
        [ObservableProperty]
        private SettingInfo playInterval;
        [ObservableProperty]
        private SettingInfo playOrder;

        [ObservableProperty]
        private SettingInfo playAnimation;

        [ObservableProperty]
        private SettingInfo playTime;
        public ObservableCollection<SettingInfo> PlayIntervals { get; set; }
        public ObservableCollection<SettingInfo> PlayOrders { get; set; }

        public ObservableCollection<SettingInfo> PlayAnimations { get; set; }
        public ObservableCollection<SettingInfo> PlayTimes { get; set; }
        public PhotoFrameSettingViewModel()
        {
            // The same AppIni instance from the IoC container is read here and written again in
            // SaveSettings.
            var old = Ioc.Default.GetService<AppIni>();
            AutoPlay = old.AutoPlay ?? true;
            ShowDateTime = old.ShowDateTime ?? true;
            ShowWeather = old.ShowWeather ?? true;
            HaveVoice = old.HaveVoice ?? true;
            PlayIntervals = new ObservableCollection<SettingInfo>()
            {
                new SettingInfo(){ Name="10s" ,Value=10},
                  new SettingInfo(){ Name="30s" ,Value=30},
                  new SettingInfo(){ Name="1"+LangHelper.GetText("分钟") ,Value=60},
                  new SettingInfo(){ Name= "3"+LangHelper.GetText("分钟"),Value=180},
                  new SettingInfo(){ Name= "10"+LangHelper.GetText("分钟") ,Value=600},
                  new SettingInfo(){ Name= "30"+LangHelper.GetText("分钟") ,Value=1800},
                  new SettingInfo(){ Name= "1"+LangHelper.GetText("小时"),Value=3600}
            };
            // The stored number is an index into this list, not a count of seconds. Null selects
            // the first entry (10s), and the index must lie between 0 and 6.
            PlayInterval = PlayIntervals[old.PlayInterval ?? 0];

            PlayOrders = new ObservableCollection<SettingInfo>()
            {
                   new SettingInfo(){ Name=LangHelper.GetText("随机播放") ,Value=0},
                  new SettingInfo(){ Name=LangHelper.GetText("顺序播放") ,Value=1}
            };

            PlayOrder = PlayOrders[old.PlayOrder ?? 0];

            PlayAnimations = new ObservableCollection<SettingInfo>()
            {
                   new SettingInfo(){ Name=LangHelper.GetText("淡入淡出") ,Value=0},
                   new SettingInfo(){ Name=LangHelper.GetText("渐显") ,Value=1},
                   new SettingInfo(){ Name=LangHelper.GetText("向左滑动") ,Value=2},
                  new SettingInfo(){ Name=LangHelper.GetText("向上滑动") ,Value=3}
            };

            PlayAnimation = PlayAnimations[old.PlayAnimation ?? 0];

            PlayTimes = new ObservableCollection<SettingInfo>()
            {
                   new SettingInfo(){ Name="5"+LangHelper.GetText("分钟") ,Value=60*5},
                  new SettingInfo(){ Name="30"+LangHelper.GetText("分钟") ,Value=60*30},
                  new SettingInfo(){ Name="1"+LangHelper.GetText("小时"),Value=3600},
                  new SettingInfo(){ Name= "2"+LangHelper.GetText("小时"),Value=7200},
                  new SettingInfo(){ Name= "24"+LangHelper.GetText("小时") ,Value=7200*12},
                  new SettingInfo(){ Name= LangHelper.GetText("永不关闭") ,Value=0}
            };
            // When no value is stored, this picks index 0, which is the 5-minute entry.
            PlayTime = PlayTimes[old.PlayTime ?? 0];
        }
        /// <summary>
        /// Stores each selection as its position in its list, using IndexOf, so the constructor can
        /// restore it. A selection that is not an item of its list gives -1. Save then persists the
        /// updated AppIni.
        /// </summary>
        [RelayCommand]
        private void SaveSettings()
        {
            var old = Ioc.Default.GetService<AppIni>();
            old.AutoPlay = AutoPlay;
            old.ShowDateTime = ShowDateTime;
            old.ShowWeather = ShowWeather;
            old.PlayInterval = PlayIntervals.IndexOf(PlayInterval);
            old.PlayOrder = PlayOrders.IndexOf(PlayOrder);
            old.PlayAnimation = PlayAnimations.IndexOf(PlayAnimation);
            old.PlayTime = PlayTimes.IndexOf(PlayTime);
            old.HaveVoice = HaveVoice;
            old.Save();
        }

    }
}
