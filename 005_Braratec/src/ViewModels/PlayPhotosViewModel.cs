/*
 * View model for a full-screen photo slideshow window. The constructor reads settings from AppIni,
 * builds the photo list and its play order, and starts a 5-second clock timer, an hourly weather
 * timer (only for Chinese UI) and a 60-second music timer. The clock timer also counts elapsed
 * seconds and closes every open window once the configured play time is reached. The settings and
 * frame dialogs are modal, and their results are written back into these properties when the
 * dialog is accepted. Dispose stops the timers.
 */
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Newtonsoft.Json.Linq;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Shared;
using Braratec.Shared.Interfaces;
using Braratec.Shared.Models;
using Braratec.Views.Wins;
using WinRT.Interop;
using Window = System.Windows.Window;

namespace Braratec.ViewModels;

public partial class PlayPhotosViewModel : ObservableObject
{
    #region 属性

    [ObservableProperty]
    private bool autoPlay;

    [ObservableProperty]
    private bool showDateTime;

    [ObservableProperty]
    private bool showWeather;

    [ObservableProperty]
    private bool showTools;

    [ObservableProperty]
    private string timeText;

    [ObservableProperty]
    private string dateText;

    [ObservableProperty]
    private string addressText;

    [ObservableProperty]
    private string weatherText;

    [ObservableProperty]
    private string photoBorder;

    [ObservableProperty]
    private string weatherImg;

    [ObservableProperty]
    private bool isChina;

    public SettingInfo PlayInterval { get; set; }

    public SettingInfo PlayOrder { get; set; }

    public SettingInfo PlayAnimation { get; set; }

    public SettingInfo PlayTime { get; set; }

    public LanguageViewModel LanguageViewModel { get; set; }

    private PlayPhotosWindow window;

    private DispatcherTimer dateTimer;

    private DispatcherTimer weatherTimer;

    private DispatcherTimer musicTimer;

    private bool haveVoice;

    private long seconds = 0;

    private string addressCode;

    private Window photoFrameWindow;

    private Window settingWindow;

    public List<string> Photos;

    public List<int> PhotoOrders;
    #endregion

    /// <summary>
    /// The hard-coded values set first are replaced by the ini values below. Each "?? true" or "??
    /// 0" default applies only when the ini key is absent.
    /// </summary>
    public PlayPhotosViewModel(PlayPhotosWindow _window)
    {
        AutoPlay = true;

        ShowDateTime = true;

        ShowWeather = true;

        ShowTools = true;

        TimeText = DateTime.Now.ToString("HH:mm");

        DateText = $"{DateTime.Now.Month:d2}{"月".Language()}{DateTime.Now.Day:d2}{"日".Language()}   {GetWeekday(DateTime.Now.DayOfWeek)}";

        haveVoice = true;

        LanguageViewModel = Ioc.Default.GetService<LanguageViewModel>() ?? new();

        IsChina = Ioc.Default.GetService<ILanguageService>().GetLanguage() == LanguageType.zh;

        window = _window;

        var ini = Ioc.Default.GetService<AppIni>();

        AutoPlay = ini.AutoPlay ?? true;

        ShowDateTime = ini.ShowDateTime ?? true;

        ShowWeather = ini.ShowWeather ?? true;

        haveVoice = ini.HaveVoice ?? true;

        // Each ini value is an index into the matching PhotoFrameHelper table, and a missing value
        // selects entry 0.
        PlayInterval = PhotoFrameHelper.PlayIntervals[ini.PlayInterval ?? 0];

        PlayOrder = PhotoFrameHelper.PlayOrders[ini.PlayOrder ?? 0];

        PlayAnimation = PhotoFrameHelper.PlayAnimations[ini.PlayAnimation ?? 0];

        PlayTime = PhotoFrameHelper.PlayTimes[ini.PlayTime ?? 0];

        InitPhotoBorder();

        // LoadPhotos must run before InitOrders, because InitOrders sizes the order list from
        // Photos.Count.
        LoadPhotos();
        InitOrders();

        dateTimer = new();
        dateTimer.Interval = TimeSpan.FromSeconds(5);
        dateTimer.Tick += DateTimer_Tick;
        dateTimer.Start();

        // The address lookup and weather refresh run only for Chinese UI, so weatherTimer stays
        // null otherwise. InitAddress is started without awaiting, and its result lands in the
        // bound properties later.
        if (IsChina)
        {
            _ = InitAddress();

            weatherTimer = new();
            weatherTimer.Interval = TimeSpan.FromSeconds(3600);
            weatherTimer.Tick += Weather_Tick;
            weatherTimer.Start();
        }

        // The music timer is always created, so a later settings change can start it even when
        // sound was off at startup.
        musicTimer = new();
        musicTimer.Interval = TimeSpan.FromSeconds(60);
        musicTimer.Tick += MusicTimer_Tick;

        if (haveVoice)
        {
            BackgroundMusicHelper.PlayAudio();
            musicTimer.Start();
        }
    }

    /// <summary>
    /// Photos is reset to empty first. The file list is fully built before anything is added, so
    /// any exception leaves Photos empty rather than partly filled.
    /// </summary>
    private void LoadPhotos()
    {
        try
        {
            Photos = [];

            if (!Directory.Exists(FolderHelper.PhotoFrame())) return;

            // Keeps only .jpg, .jpeg and .png files, matched in any letter case, sorted
            // oldest-created first.
            var files = Directory.EnumerateFiles(FolderHelper.PhotoFrame())
                .Where(f => Path.GetExtension(f)!.ToLower() is string ext &&
                (ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                 ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                 ext.Equals(".png", StringComparison.OrdinalIgnoreCase)))
                .OrderBy(File.GetCreationTime)
                .ToList();

            if (files != null && files.Count > 0)
            {
                foreach (var item in files)
                {
                    Photos.Add(item);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// PhotoOrders holds indexes into Photos. Order value 0 shuffles by sorting on random keys, so
    /// 3 photos might give [2,0,1]. Any other value gives [0,1,2]. If the value is not an int or
    /// there are no photos, the previous PhotoOrders is left as it was, which may be null.
    /// </summary>
    private void InitOrders()
    {
        if (PlayOrder.Value is not int order) return;

        if (Photos == null || Photos.Count <= 0) return;

        if (order == 0)
        {
            var rng = new Random();
            PhotoOrders = Enumerable.Range(0, Photos.Count).OrderBy(x => rng.Next()).ToList();
        }
        else
        {
            PhotoOrders = [.. Enumerable.Range(0, Photos.Count)];
        }
    }

    private void InitPhotoBorder()
    {
        var dir = AppContext.BaseDirectory;
        // The border image file name is built from PhotoFrameImageName, e.g. value 3 gives
        // maxborder3.png under Resources/Images.
        PhotoBorder = Path.Combine(dir, "Resources", "Images", $"maxborder{Ioc.Default.GetService<AppIni>().PhotoFrameImageName.Value}.png");
    }

    /// <summary>
    /// Sets AddressText from "city" and addressCode from "code" in the position response. Then, if
    /// a code was found, it chains straight into RefreshWeather. Failures are swallowed, leaving
    /// both values unchanged.
    /// </summary>
    private async Task InitAddress()
    {
        try
        {
            using var httpClient = new HttpClient();
            var response = await httpClient.GetAsync("https://weather.example/api/weatherApi/rest/position");
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(json))
                {
                    var obj = JObject.Parse(json);
                    AddressText = obj["city"]?.ToString() ?? "";
                    addressCode = obj["code"]?.ToString() ?? "";
                    if (!string.IsNullOrEmpty(addressCode))
                        await RefreshWeather();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private async Task RefreshWeather()
    {
        try
        {
            // With no station code yet, the address lookup is retried first, and the refresh gives
            // up if it still yields nothing.
            if (string.IsNullOrEmpty(addressCode))
            {
                await InitAddress();
                if (string.IsNullOrEmpty(addressCode))
                    return;
            }
            using var httpClient = new HttpClient();
            // The current tick count is appended so that each request URL differs.
            var response = await httpClient.GetAsync($"https://weather.example/api/weatherApi/rest/weather?stationid={addressCode}&_={DateTime.Now.Ticks}");
            if (response.IsSuccessStatusCode)
            {
                string json = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(json))
                {
                    var obj = JObject.Parse(json);
                    // Weather is shown only when msg is "success" and data.real.weather exists.
                    // Otherwise the previous text and image stay.
                    if (Equals(obj.Value<string>("msg"), "success"))
                    {
                        var data = obj.Value<JObject>("data");
                        if (data != null)
                        {
                            var realData = data.Value<JObject>("real");
                            if (realData != null)
                            {
                                var weatherData = realData.Value<JObject>("weather");
                                if (weatherData != null)
                                {
                                    // The cast truncates toward zero, so 23.7 shows as 23° and
                                    // -1.5 as -1°.
                                    WeatherText = $"{weatherData.Value<string>("info")} {((int)weatherData.Value<double>("temperature"))}°";
                                    GetWeatherImg(weatherData.Value<string>("info"));
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// The checks are independent ifs, so the last matching keyword wins. Text matching both the
    /// third and fifth checks ends on the fifth image. Text matching none leaves WeatherImg
    /// unchanged.
    /// </summary>
    private void GetWeatherImg(string info)
    {
        if (string.IsNullOrEmpty(info))
            return;

        if (info.Contains("晴"))
        {
            WeatherImg = Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "晴.png");
        }
        if (info.Contains("阴"))
        {
            WeatherImg = Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "阴.png");
        }
        if (info.Contains("雨"))
        {
            WeatherImg = Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "雨.png");
        }
        if (info.Contains("雪"))
        {
            WeatherImg = Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "雪.png");
        }
        if (info.Contains("云"))
        {
            WeatherImg = Path.Combine(AppContext.BaseDirectory, "Resources", "Images", "多云.png");
        }
    }

    [RelayCommand]
    private void OpenPhotoFrameWindow()
    {
        // The WinUI window handle is passed so the service can parent the dialog. The returned
        // dialog is a WPF Window, per the alias at the top.
        if (Ioc.Default.GetService<IPhotoService>().OpenPhotoFrameWindow(WindowNative.GetWindowHandle(window)) is Window win)
        {
            // Kept in a field so DateTimer_Tick can close it when play time runs out while the
            // dialog is open.
            photoFrameWindow = win;
            photoFrameWindow.ShowDialog();
            // Only an accepted dialog reloads the border, since the chosen frame image name is
            // read back from AppIni.
            if (photoFrameWindow.DialogResult == true)
            {
                InitPhotoBorder();
            }
        }
    }

    [RelayCommand]
    private void OpenSettingWindow()
    {
        if (Ioc.Default.GetService<IPhotoService>().OpenSettingWindow(WindowNative.GetWindowHandle(window)) is Window win)
        {
            settingWindow = win;
            settingWindow.ShowDialog();
            if (settingWindow.DialogResult == true)
            {
                var ini = Ioc.Default.GetService<AppIni>();
                ShowDateTime = ini.ShowDateTime ?? true;
                ShowWeather = ini.ShowWeather ?? true;
                // Each setting is compared by Name and replaced only when it changed, so unchanged
                // settings keep their current instance.
                if (!Equals(PhotoFrameHelper.PlayIntervals[ini.PlayInterval ?? 0].Name, PlayInterval.Name))
                {
                    PlayInterval = PhotoFrameHelper.PlayIntervals[ini.PlayInterval ?? 0];
                }
                if (!Equals(PhotoFrameHelper.PlayOrders[ini.PlayOrder ?? 0].Name, PlayOrder.Name))
                {
                    PlayOrder = PhotoFrameHelper.PlayOrders[ini.PlayOrder ?? 0];
                    // A changed order rebuilds PhotoOrders, so a shuffle is redrawn.
                    InitOrders();
                }
                if (!Equals(PhotoFrameHelper.PlayAnimations[ini.PlayAnimation ?? 0].Name, PlayAnimation.Name))
                {
                    PlayAnimation = PhotoFrameHelper.PlayAnimations[ini.PlayAnimation ?? 0];
                }
                if (!Equals(PhotoFrameHelper.PlayTimes[ini.PlayTime ?? 0].Name, PlayTime.Name))
                {
                    PlayTime = PhotoFrameHelper.PlayTimes[ini.PlayTime ?? 0];
                    // A changed play time restarts the countdown from zero.
                    seconds = 0;
                }
                AutoPlay = ini.AutoPlay ?? true;
                // A null HaveVoice never equals the bool, so this branch runs and treats it as
                // true.
                if (!Equals(ini.HaveVoice, haveVoice))
                {
                    haveVoice = ini.HaveVoice ?? true;
                    if (haveVoice)
                    {
                        BackgroundMusicHelper.PlayAudio();
                        musicTimer.Start();
                    }
                    else
                    {
                        BackgroundMusicHelper.StopAudio();
                        musicTimer.Stop();
                    }
                }

                // Runs after every accepted settings dialog, whether or not anything changed.
                window.ResetAutoPlay();
                window.ShowToast();

            }
        }
    }

    [RelayCommand]
    private void CloseWindow()
    {
        window.Close();
    }

    /// <summary>
    /// Runs every 5 seconds, so seconds grows in steps of 5. A PlayTime value of 300 closes the
    /// windows on the 60th tick. Values of zero or below, or non-int values, mean no time limit.
    /// </summary>
    private void DateTimer_Tick(object sender, object e)
    {
        seconds += 5;

        TimeText = DateTime.Now.ToString("HH:mm");
        DateText = $"{DateTime.Now.Month:d2}{"月".Language()}{DateTime.Now.Day:d2}{"日".Language()}   {GetWeekday(DateTime.Now.DayOfWeek)}";

        // The tools are hidden on every tick, so they disappear within 5 seconds of being shown.
        ShowTools = false;

        if (PlayTime.Value is int value && value > 0)
        {
            if (value != 0)
            {
                if (seconds >= value)
                {
                    // Any open dialogs are closed before the main window.
                    photoFrameWindow?.Close();
                    settingWindow?.Close();
                    window.Close();
                }
            }
        }
    }

    private void Weather_Tick(object sender, object e)
    {
        // The weather refresh is started without awaiting. Its own try/catch absorbs any failure.
        RefreshWeather();
    }

    /// <summary>
    /// Maps each weekday to a localized name through Language(). The fallback value is not expected
    /// for a valid DayOfWeek.
    /// </summary>
    private static string GetWeekday(DayOfWeek day)
    {
        return day switch
        {
            DayOfWeek.Sunday => "星期日".Language(),
            DayOfWeek.Monday => "星期一".Language(),
            DayOfWeek.Tuesday => "星期二".Language(),
            DayOfWeek.Wednesday => "星期三".Language(),
            DayOfWeek.Thursday => "星期四".Language(),
            DayOfWeek.Friday => "星期五".Language(),
            DayOfWeek.Saturday => "星期六".Language(),
            _ => "None",
        };
    }

    /// <summary>
    /// Re-issues PlayAudio every 60 seconds while sound is on.
    /// </summary>
    private void MusicTimer_Tick(object sender, object e)
    {
        if (haveVoice)
        {
            BackgroundMusicHelper.PlayAudio();
        }
    }

    /// <summary>
    /// The null checks are needed because weatherTimer is only created for Chinese UI.
    /// </summary>
    public void Dispose()
    {
        dateTimer?.Stop();
        musicTimer?.Stop();
        weatherTimer?.Stop();
    }
}
