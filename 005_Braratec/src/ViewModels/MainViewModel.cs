/*
 * Drives the main capture screen. It holds the current mode, screen direction, panel flags,
 * language list and the thumbnail of the newest saved media. Mode, direction, grid-line and
 * warning-tone changes are saved to the camera settings file as they happen. Photos come from the
 * camera service or a frozen frame, booth photos from a screen capture, and videos from the camera
 * service with a one-second display timer. A countdown can trigger either capture on the UI
 * thread. WriteType and the IsSelect/IsWrite/IsErase flags update each other through their change
 * handlers.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Newtonsoft.Json;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Models;
using Braratec.Shared.Interfaces;
using Braratec.Shared.Models;
using Braratec.Controls;
using Braratec.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Braratec.ViewModels
{
    public partial class MainViewModel : BaseViewModel
    {
        /// <summary>
        /// Current mode. Its change handler sets the camera view model's record flag, resets the
        /// write tool in Camera mode and saves the value to both settings objects.
        /// </summary>
        [ObservableProperty]
        BraratecType braratecType;

        /// <summary>
        /// Toggled by SwitchDirection and saved on change. In StartBoothPhoto, Left moves the
        /// capture origin right.
        /// </summary>
        [ObservableProperty]
        DirectionType directionType;

        [ObservableProperty]
        bool showGridLine;

        /// <summary>
        /// Shared popup flag. Each Open command sets it together with one of the three panel flags
        /// and clears the other two.
        /// </summary>
        [ObservableProperty]
        bool isOpenPopup;

        [ObservableProperty]
        bool isOpenSetting;

        [ObservableProperty]
        bool isOpenAdjust;

        [ObservableProperty]
        bool isOpenMicroPhone;

        [ObservableProperty]
        ObservableCollection<LanguageInfo> languages = [];

        [ObservableProperty]
        LanguageInfo currentLanguage;

        /// <summary>
        /// True while a countdown runs. LaterPhotoText holds the seconds left, or empty when no
        /// countdown is active.
        /// </summary>
        [ObservableProperty]
        bool isLaterPhoto;

        [ObservableProperty]
        bool isRecording;

        /// <summary>
        /// Uses the default TimeSpan format, so after 65 timer ticks it reads 00:01:05.
        /// </summary>
        [ObservableProperty]
        string recordingTime = TimeSpan.Zero.ToString();

        [ObservableProperty]
        string laterPhotoText;

        /// <summary>
        /// Thumbnail of the latest photo, video frame or annotated capture, decoded 100 pixels
        /// wide.
        /// </summary>
        [ObservableProperty]
        ImageSource photoAlbumSource;

        [ObservableProperty]
        bool openWarningTone;

        /// <summary>
        /// Kept in step with IsSelect, IsWrite and IsErase through the change handlers at the end
        /// of the class.
        /// </summary>
        [ObservableProperty]
        WriteType writeType;

        [ObservableProperty]
        bool isSelect;

        [ObservableProperty]
        bool isWrite;

        [ObservableProperty]
        bool isErase;

        [ObservableProperty]
        bool isRecord;
        private readonly ILanguageService languageServices;

        /// <summary>
        /// StopRecord shows the end-of-recording message through this toast.
        /// </summary>
        public Toast _toast;
        /// <summary>
        /// Created anew by each StartRecord and stopped by StopRecord or by a failed start.
        /// </summary>
        DispatcherTimer timer;
        TimeSpan recordTime;
        /// <summary>
        /// Replaced by each countdown start. StopLaterPhoto cancels whichever source is stored here
        /// at that moment.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public CameraViewModel CameraViewModel { get; set; }

        /// <summary>
        /// Setting BraratecType here runs its change handler while CameraViewModel is still null,
        /// so only the settings are saved at that point. The camera view model's record flag is not
        /// set until a later mode change.
        /// </summary>
        public MainViewModel()
        {
            var cameraIni = Ioc.Default.GetService<CameraIni>();
            // Setting this to true runs OnIsSelectChanged, which sets WriteType to Select. That
            // handler sets IsSelect true again, which is no change, so the loop stops.
            IsSelect = true;
            BraratecType = cameraIni?.BraratecType??0;
            Ioc.Default.GetService<AppIni>().BraratecType = (int)BraratecType;
            DirectionType = cameraIni?.DirectionType ?? 0;
            OpenWarningTone = cameraIni?.OpenWarningTone ?? true;
            ShowGridLine = cameraIni.ShowGridLine ;
            CameraViewModel = new CameraViewModel();
            // When the camera changes while the adjust panel is open, both the panel and the popup
            // close. The settings and microphone panels are left as they are.
            CameraViewModel.CameraChanged += (_, _) =>
            {
                if (IsOpenAdjust)
                {
                    IsOpenPopup = false;
                    IsOpenAdjust = false;
                }
            };
            // Must be resolved before InitLanguage, which reads it.
            languageServices = Ioc.Default.GetService<ILanguageService>();
            InitLanguage();
            InitPhotoAlbumSource();
        }

        /// <summary>
        /// Picks the newest jpg, jpeg, png or mp4 across the album, video and annotation folders by
        /// creation time. For a video it tries to use the extracted first frame. If no file is
        /// found, latestFile stays empty, its extension is empty, and the final check leaves
        /// PhotoAlbumSource unset.
        /// </summary>
        private void InitPhotoAlbumSource()
        {
            var dirs = new List<string>();
            dirs.Add(FolderHelper.PhotoAlbumFolder());
            dirs.Add(FolderHelper.VideoFolder());
            dirs.Add(FolderHelper.PostilFolder());
            string latestFile = string.Empty;

            var allFiles = new List<string>();
            foreach (var dir in dirs)
            {
                var files = Directory.EnumerateFiles(dir)
                    .Where(f =>
                    {
                        // With the ignore-case comparisons below, names such as IMG.PNG or
                        // clip.MP4 also match.
                        var ext = Path.GetExtension(f).ToLower();
                        return ext != null && (ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
                            ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase) ||
                            ext.Equals(".png", StringComparison.OrdinalIgnoreCase)||
                            ext.Equals(".mp4", StringComparison.OrdinalIgnoreCase));
                    }).ToList();
                if (files != null && files.Count > 0)
                {
                    allFiles.AddRange(files);
                }
            }
            if (allFiles.Count > 0)
            {
                // OrderByDescending is a stable sort, so when creation times tie, the file from
                // the earlier folder in dirs is chosen.
                latestFile = allFiles
                    .OrderByDescending(File.GetCreationTime)
                    .FirstOrDefault();
            }
            var showfile = latestFile;
            if (Path.GetExtension(latestFile).Equals(".mp4", StringComparison.OrdinalIgnoreCase))
            {
                if(VideoTools.ExtractFirstFrameWithFFmpeg(latestFile,out var firstFrameFile))
                {
                    showfile = firstFrameFile;
                }
            }
            if (!string.IsNullOrEmpty(showfile) && File.Exists(showfile))
            {
                var bitmapImage = new BitmapImage();
                // Decoding only 100 pixels wide keeps the thumbnail small. The height scales to
                // keep the aspect ratio.
                bitmapImage.DecodePixelWidth = 100;
                bitmapImage.UriSource = new Uri(showfile);
                PhotoAlbumSource = bitmapImage;
            }
        }

        /// <summary>
        /// Each pair from the language service becomes an entry, with the key as the type and the
        /// value as the display name. Setting CurrentLanguage runs OnCurrentLanguageChanged, which
        /// passes the already active language back to the service. If nothing matches,
        /// CurrentLanguage stays null, and since it was already null no handler runs.
        /// </summary>
        private void InitLanguage()
        {
            var allLanguages = languageServices.GetAllLanguage();
            if (allLanguages != null)
            {
                foreach (var item in allLanguages)
                {
                    Languages.Add(new LanguageInfo
                    {
                        LanguageName = item.Value,
                        LanguageType = item.Key
                    });
                }

                CurrentLanguage = Languages.FirstOrDefault(x => x.LanguageType == languageServices.GetLanguage());
            }
        }

        [RelayCommand]
        void SwitchDirection()
        {
            // Any value other than Right becomes Right.
            DirectionType = DirectionType == DirectionType.Right ? DirectionType.Left : DirectionType.Right;
        }

        /// <summary>
        /// The source file is either the frozen frame's local file or a fresh low-lag capture from
        /// the camera service. It is copied into the album under a timestamp name, tagged with an
        /// EXIF orientation and shown as the thumbnail. If the frozen frame has no existing local
        /// file, cache stays empty, the copy throws, and the outer catch only logs it.
        /// </summary>
        [RelayCommand]
        private async Task StartPhoto()
        {
            try
            {
                if (Ioc.Default.GetService<CameraIni>().OpenWarningTone)
                {
                    AudioHelper.PlayAudio();
                }
                string cache = string.Empty;

                if (CameraViewModel.IsFreeze)
                {
                    if(CameraViewModel.FreezeSource is BitmapImage bitmapImage)
                    {
                        if(!string.IsNullOrEmpty(bitmapImage.UriSource.LocalPath) && File.Exists(bitmapImage.UriSource.LocalPath))
                        {
                            cache = bitmapImage.UriSource.LocalPath;
                        }
                    }
                }
                else
                {
                    cache = await Ioc.Default.GetService<ICameraService>().StartPhotoLowLagAsync(true);
                }

                // The name includes milliseconds, so two shots in the same second still get
                // different names. File.Copy without overwrite throws if the name already exists.
                var photo = Path.Combine(FolderHelper.PhotoAlbumFolder(), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
                File.Copy(cache, photo);
                if (!string.IsNullOrEmpty(photo) && File.Exists(photo))
                {
                    // 对USB工作相机照片进行 图片定向处理
                    try
                    {
                        var settings = this.CameraViewModel?.CurrentCamera?.CameraSettings;
                        if (settings != null)
                        {
                            var angle = (int)settings.Angle;
                            // At 0 or 180 degrees the axes keep their meaning. At 90 or 270 they
                            // swap, so a negative ScaleY becomes a horizontal flip. For example,
                            // angle 90 with ScaleX -1 gives flipH false and flipV true. For -90,
                            // the remainder -90 has an absolute value of 90 and also swaps.
                            bool flipH = Math.Abs((int)settings.Angle % 180) == 0 ? settings.ScaleX < 0 : settings.ScaleY < 0;
                            bool flipV = Math.Abs((int)settings.Angle % 180) == 0 ? settings.ScaleY < 0 : settings.ScaleX < 0;
                            var orientation = ExifHelper.MapToExifOrientation(angle, flipH, flipV);
                            await ExifHelper.TryWriteOrientationAsync(photo, orientation);
                        }
                    }
                    catch(Exception exception)
                    {
                        exception.LogError();
                    }
                    var bitmapImage = new BitmapImage();
                    bitmapImage.DecodePixelWidth = 100;
                    bitmapImage.UriSource = new Uri(photo);
                    PhotoAlbumSource = bitmapImage;
                }
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        /// <summary>
        /// Captures the screen instead of the camera so drawn strokes are included. Grid lines and
        /// the reset control are hidden for the capture and restored in the finally block, even
        /// when the capture throws.
        /// </summary>
        [RelayCommand]
        private async Task StartBoothPhoto(object obj)
        {
            try
            {
                if (Ioc.Default.GetService<CameraIni>().OpenWarningTone)
                {
                    AudioHelper.PlayAudio();
                }
                var ssPath = Path.Combine(FolderHelper.CacheFolder(), "Photos");
                if (!Directory.Exists(ssPath))
                {
                    Directory.CreateDirectory(ssPath);
                }
                var cache = Path.Combine(ssPath, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
                var oldIsShowReSet = CameraViewModel.ShowReSet;
                var oldIsShowGridLine = ShowGridLine;
                ShowGridLine = false;
                CameraViewModel.ShowReSet = false;
                // Gives the UI time to redraw without the grid and reset control before the screen
                // is read.
                await Task.Delay(50);
                var captureWidth = DpiUtils.Width;
                var captureHeight = DpiUtils.Height;
                var x = 0;
                // With ratios of 1, the capture is Width-180 by Height-101. In Left direction it
                // starts 180 pixels from the left edge, otherwise at 0.
                double ratioX = DpiUtils.DefaultWidth / DpiUtils.Width;
                double ratioY = DpiUtils.DefaultHeight / DpiUtils.Height;
                captureWidth = (int)(captureWidth - 180 / ratioX);
                captureHeight = (int)(captureHeight - 101 / ratioY);
                if (DirectionType == DirectionType.Left)
                {
                    x = (int)(180 / ratioX);
                }
                try
                {
                    ScreenCaptureHelper.CaptureScreen(cache, x, 0, captureWidth, captureHeight);
                }
                finally
                {
                    CameraViewModel.ShowReSet = oldIsShowReSet;
                    ShowGridLine = oldIsShowGridLine;
                }

                if (File.Exists(cache))
                {
                    var filePath = Path.Combine(FolderHelper.PostilFolder(), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
                    // The capture goes to the annotation folder by default. It goes to the album
                    // only when obj is a DrawingSurface without strokes, so a null or other
                    // argument still lands in the annotation folder.
                    if (obj is DrawingSurface drawingSurface && !drawingSurface.HasStrokes())
                    {
                        filePath= Path.Combine(FolderHelper.PhotoAlbumFolder(), DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
                    }
                    File.Copy(cache, filePath);
                    var bitmapImage = new BitmapImage();
                    bitmapImage.DecodePixelWidth = 100;
                    bitmapImage.UriSource = new Uri(filePath);
                    PhotoAlbumSource = bitmapImage;
                }
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        /// <summary>
        /// The timer starts before the camera call so the display counts from zero at once. An
        /// empty path from the camera service counts as a failed start and undoes the timer and
        /// flag.
        /// </summary>
        [RelayCommand]
        private async Task StartRecord()
        {
            try
            {
                recordTime = TimeSpan.Zero;
                RecordingTime = recordTime.ToString();
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += (s, e) =>
                {
                    // Each tick adds exactly one second, so the display counts ticks rather than
                    // reading the wall clock.
                    recordTime = recordTime.Add(TimeSpan.FromSeconds(1));
                    RecordingTime = recordTime.ToString();
                };
                timer.Start();
                IsRecording = true;
                if (Ioc.Default.GetService<CameraIni>().OpenWarningTone)
                {
                    RecordStartAudioHelper.PlayAudio();
                }
                if (string.IsNullOrEmpty(await Ioc.Default.GetService<ICameraService>().StartVideoRecordAsync()))
                {
                    timer.Stop();
                    IsRecording = false;
                }
            }
            catch (Exception ex)
            {
                ex.LogError();
                timer?.Stop();
                IsRecording = false;
            }
        }

        /// <summary>
        /// If a recording is running, stops it and waits 500 ms before returning. All exceptions
        /// are swallowed so the caller can continue.
        /// </summary>
        public async Task ExitCheckedAsync()
        {
            try
            {
                if (IsRecording)
                {
                    await StopRecord();
                    await Task.Delay(500);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Clears the recording flag before the service call, so the UI leaves recording state at
        /// once. The finally block clears it again on every path. The thumbnail changes only when
        /// first-frame extraction succeeds.
        /// </summary>
        [RelayCommand]
        private async Task StopRecord()
        {
            try
            {
                IsRecording = false;
                timer.Stop();
                var filePath = await Ioc.Default.GetService<ICameraService>().StopVideoRecordAsync(false);
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    _toast.ShowToast(Ioc.Default.GetService<LanguageViewModel>().录制结束, false);
                    if(VideoTools.ExtractFirstFrameWithFFmpeg(filePath,out var firstFrameFile))
                    {
                        var bitmapImage = new BitmapImage();
                        bitmapImage.DecodePixelWidth = 100;
                        bitmapImage.UriSource = new Uri(firstFrameFile);
                        PhotoAlbumSource = bitmapImage;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
            finally
            {
                IsRecording = false;
            }
        }

        /// <summary>
        /// Marks focus as unsupported while FocusAsync runs, then puts the earlier value back once
        /// it completes.
        /// </summary>
        [RelayCommand]
        private async Task StartFocus()
        {
            try
            {
                var supported = CameraViewModel.CurrentCamera.CameraSettings.FocusSetting.Supported;
                CameraViewModel.CurrentCamera.CameraSettings.FocusSetting.Supported = false;
                await Ioc.Default.GetService<ICameraService>().FocusAsync();
                CameraViewModel.CurrentCamera.CameraSettings.FocusSetting.Supported = supported;
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }

        /// <summary>
        /// Each Open command clears the other two panel flags first, so only one panel flag is true
        /// at a time.
        /// </summary>
        [RelayCommand]
        void OpenSetting()
        {
            IsOpenAdjust = false;
            IsOpenMicroPhone = false;
            IsOpenPopup = true;
            IsOpenSetting = true;
        }

        [RelayCommand]
        void OpenAdjust()
        {
            IsOpenSetting = false;
            IsOpenMicroPhone = false;
            IsOpenPopup = true;
            IsOpenAdjust = true;
        }

        [RelayCommand]
        void OpenMicroPhone()
        {
            IsOpenAdjust = false;
            IsOpenSetting = false;
            IsOpenPopup = true;
            IsOpenMicroPhone = true;
        }

        /// <summary>
        /// Cancelling makes the pending Task.Delay in the countdown throw. That ends the loop
        /// before the final enqueue, so no photo or recording is triggered.
        /// </summary>
        [RelayCommand]
        void StopLaterPhoto()
        {
            IsLaterPhoto = false;
            LaterPhotoText = string.Empty;
            cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// With seconds = 3 it shows 3, beeps, waits one second, shows 2, and so on down to 0.
        /// Then, on the UI thread, it clears the countdown and starts a recording or a photo
        /// according to BraratecType at that moment. With zero or fewer seconds the loop is skipped
        /// and the capture fires immediately. Text updates are enqueued because the loop runs on a
        /// thread-pool thread.
        /// </summary>
        [RelayCommand]
        void StartLaterPhotoCountdown(int seconds)
        {
            try
            {
                IsLaterPhoto = true;
                LaterPhotoText = seconds.ToString();
                cancellationTokenSource = new CancellationTokenSource();
                _ = Task.Run(async () =>
                {
                    for (int i = seconds; i > 0; i--)
                    {
                        if (Ioc.Default.GetService<CameraIni>().OpenWarningTone)
                        {
                            CountdownAudioHelper.PlayAudio();
                        }
                        await Task.Delay(1000, cancellationTokenSource.Token);
                        var left = i - 1;
                        App.MainWindow.DispatcherQueue.TryEnqueue(() => LaterPhotoText = left.ToString());
                    }
                    App.MainWindow.DispatcherQueue.TryEnqueue(() =>
                    {
                        IsLaterPhoto = false;
                        LaterPhotoText = string.Empty;
                        if (BraratecType == BraratecType.Record)
                        {
                            StartRecordCommand?.Execute(null);
                        }
                        else
                        {
                            StartPhotoCommand?.Execute(null);
                        }
                    });
                }, cancellationTokenSource.Token);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Also mirrors the mode as an int into AppIni, matching what the constructor writes.
        /// </summary>
        partial void OnBraratecTypeChanged(BraratecType value)
        {
            if (CameraViewModel != null)
            {
                CameraViewModel.IsRecord = value == BraratecType.Record;
            }
            if (value == BraratecType.Camera)
            {
                WriteType = WriteType.Select;
            }
            if (value == BraratecType.Record)
            {
                CameraViewModel?.InitCameraSettings();
            }
            var ini = Ioc.Default.GetService<CameraIni>();
            if (ini != null)
            {
                ini.BraratecType = value;
                ini.Save();
            }
            Ioc.Default.GetService<AppIni>().BraratecType = (int)BraratecType;
        }

        /// <summary>
        /// Each change writes the settings file at once through Save.
        /// </summary>
        partial void OnDirectionTypeChanged(DirectionType value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            if (ini != null)
            {
                ini.DirectionType = value;
                ini.Save();
            }
        }

        /// <summary>
        /// Saved at once. StartBoothPhoto turns this off and back on, so a booth photo causes two
        /// saves.
        /// </summary>
        partial void OnShowGridLineChanged(bool value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            if (ini != null)
            {
                ini.ShowGridLine = value;
                ini.Save();
            }
        }

        /// <summary>
        /// Passes the chosen language type to the language service.
        /// </summary>
        partial void OnCurrentLanguageChanged(LanguageInfo value)
        {
            languageServices.SetLanguage(value.LanguageType);
        }

        partial void OnOpenWarningToneChanged(bool value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            if (ini != null)
            {
                ini.OpenWarningTone = value;
                ini.Save();
            }
        }

        /// <summary>
        /// Only sets the matching flag to true and clears none of the others. The handler that flag
        /// triggers assigns the same WriteType again, which is no change, so the loop ends.
        /// </summary>
        partial void OnWriteTypeChanged(WriteType value)
        {
            switch (value)
            {
                case WriteType.Select:
                    IsSelect = true;
                    break;
                case WriteType.Write: 
                    IsWrite = true;
                    break;
                case WriteType.Erase:
                    IsErase = true;
                    break;
            }
        }

        /// <summary>
        /// A false value leaves WriteType as it is. Only setting a flag to true selects its tool.
        /// </summary>
        partial void OnIsSelectChanged(bool value)
        {
            if (value)
            {
                WriteType = WriteType.Select;
            }
        }
        partial void OnIsWriteChanged(bool value)
        {
            if (value)
            {
                WriteType = WriteType.Write;
            }
        }
        partial void OnIsEraseChanged(bool value)
        {
            if (value)
            {
                WriteType = WriteType.Erase;
            }
        }
    }
}
