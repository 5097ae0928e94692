/*
 * Drives the camera page: device watchers keep the Cameras and Audios collections in step with the
 * system, and assigning CurrentCamera or CurrentAudio hands the chosen device to the camera or
 * audio service resolved from Ioc. A camera switch stops preview and initializes capture. Then, on
 * the UI dispatcher, it builds the resolution list and a CameraSettings from the service's
 * defaults merged with values stored in CameraIni, and starts preview. Relay commands then adjust
 * those settings in place, and several keep stepped values within fixed ranges. Collection edits,
 * and camera changes raised by background events, are marshalled through
 * App.MainWindow.DispatcherQueue. A shared CancellationTokenSource lets a newer camera switch
 * abort the delayed focus step of an older one.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml.Controls;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Models;
using Braratec.Shared.Interfaces;
using Braratec.Shared.Models;
using Braratec.Views;
using Windows.Devices.Enumeration;
using Windows.Media.Devices;
namespace Braratec.ViewModels;
/// <summary>
/// Represents the view model for a camera, including its settings, capabilities, and state.
/// </summary>
/// <remarks>The <see cref="CameraViewModel"/> class provides properties and commands for managing a camera's
/// configuration, such as brightness, contrast, zoom, and resolution. It also includes functionality for capturing
/// photos, reverting settings, and handling device changes. UI-related elements like tips and focus behavior are
/// supported for an enhanced user experience. Thread-safe methods ensure updates to properties occur on the UI
/// thread.</remarks>
public partial class CameraViewModel : BaseViewModel
{
    /// <summary>
    /// Mirrors CameraSettings.OnShowReSetChanged; the handler is attached whenever
    /// CurrentCameraChanged builds a new CameraSettings for a camera.
    /// </summary>
    [ObservableProperty]
    private bool showReSet;

    /// <summary>
    /// FreezeCamera captures an image only when this is already true, and both a camera switch and
    /// a resolution change set it back to false.
    /// </summary>
    [ObservableProperty]
    private bool isFreeze;

    partial void OnIsFreezeChanged(bool value)
    {
        // Unfreezing drops the captured image and forces a collection, so the bitmap held by
        // FreezeSource can be reclaimed right away instead of at the next regular collection.
        if(!value)
        {
            FreezeSource = null;
            GC.Collect();
        }
    }

    /// <summary>
    /// Both device lists are edited in place on the UI thread by RefreshCameras and RefreshAudios,
    /// never replaced, so bindings to these instances stay valid.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<CameraInfo> cameras = new ObservableCollection<CameraInfo>();

    [ObservableProperty]
    private ObservableCollection<AudioInfo> audios = new ObservableCollection<AudioInfo>();

    /// <summary>
    /// Image loaded by FreezeCamera from the captured photo file; set back to null whenever
    /// IsFreeze turns false.
    /// </summary>
    [ObservableProperty]
    private Microsoft.UI.Xaml.Media.ImageSource freezeSource;


    [ObservableProperty]
    private bool showTip;

    /// <summary>
    /// ReSetCameraSetting puts a confirmation TipControl here and then raises ShowTip; the
    /// control's callback lowers ShowTip again.
    /// </summary>
    [ObservableProperty]
    private object tipContent;

    private CameraInfo currentCamera;

    private AudioInfo currentAudio;

    /// <summary>
    /// Raised early in every camera switch, after preview has stopped and before the new camera's
    /// capture is initialized, including when the camera is set to null.
    /// </summary>
    public event EventHandler CameraChanged;

    /// <summary>
    /// Every assignment, even of the instance already held, restarts the capture pipeline through
    /// CurrentCameraChanged, because SetProperty's result is not checked; RefreshCameras compares
    /// references before assigning for this reason.
    /// </summary>
    public CameraInfo CurrentCamera
    {
        get => currentCamera;
        set
        {
            SetProperty(ref currentCamera, value);
            CurrentCameraChanged(value);
        }
    }

    public AudioInfo CurrentAudio
    {
        get => currentAudio;
        set
        {
            // The audio service opens the new device before the property changes; assigning null
            // only clears the selection and opens nothing.
            if (value != null)
            {
                Ioc.Default.GetService<IAudioService>().InitMediaCapture(value.AudioId);
            }
            SetProperty(ref currentAudio, value);
        }
    }

    /// <summary>
    /// Plain backing field with a hand-written property; the constructor sets it from the
    /// configured BraratecType.
    /// </summary>
    private bool isrecord;

    public bool IsRecord { get { return isrecord; } set { SetProperty(ref isrecord, value); } }

    /// <summary>
    /// Set to false at the start of every camera switch.
    /// </summary>
    [ObservableProperty]
    private bool mediaElementEnable;

    public CameraViewModel()
    {
        InitDeviceWatcher();
        // Record mode is read from CameraIni after the watchers have started, so device
        // enumeration may already be under way.
        IsRecord = Ioc.Default.GetService<CameraIni>().BraratecType == BraratecType.Record;
    }

    /// <summary>
    /// Watchers for video and audio capture interfaces; each Changed event triggers a full
    /// re-enumeration rather than applying the individual change.
    /// </summary>
    DeviceWatcherHelper videoDeviceWatcher;
    DeviceWatcherHelper audioDeviceWatcher;
    private void InitDeviceWatcher()
    {
        // When the audio service reports an audio change, the current camera is re-run through
        // CurrentCameraChanged, which stops and restarts capture and rebuilds its settings.
        Ioc.Default.GetService<IAudioService>().AudioChanged += (s, e) =>
        {
            if (CurrentCamera != null)
            {
                CurrentCameraChanged(CurrentCamera);
            }
        };

        // Copies the new volume into the selected AudioInfo, takes the mute state from the
        // service's own current audio, and pushes it back through SetAudioMute so the view model
        // and the service hold the same mute flag.
        Ioc.Default.GetService<IAudioService>().AudioVolumeChanged += (s, e) =>
        {
            CurrentAudio.AudioVolume = e;
            CurrentAudio.IsMuted = Ioc.Default.GetService<IAudioService>().CurrentAudio.IsMuted;
            Ioc.Default.GetService<IAudioService>().SetAudioMute(CurrentAudio.IsMuted);

        };

        // Audio device watcher
        audioDeviceWatcher = new(
            MediaDevice.GetAudioCaptureSelector(),
            null,
            DeviceInformationKind.DeviceInterface);
        // The refresh task is discarded; RefreshAudios and RefreshCameras catch and log their own
        // exceptions, both before and inside the dispatched work.
        audioDeviceWatcher.Changed += (_, _) => _ = RefreshAudios();
        audioDeviceWatcher.Start();


        // Video device watcher
        videoDeviceWatcher = new(
            MediaDevice.GetVideoCaptureSelector(),
            null,
            DeviceInformationKind.DeviceInterface);
        videoDeviceWatcher.Changed += (_, _) => _ = RefreshCameras();
        videoDeviceWatcher.Start();

        // A capture failure reported by the camera service clears the selection on the UI thread,
        // which stops preview through the CurrentCamera setter.
        Ioc.Default.GetService<ICameraService>().Failed += CameraViewModel_Failed;
    }

    private void CameraViewModel_Failed(object sender, EventArgs e)
    {
        App.MainWindow.DispatcherQueue.TryEnqueue(() =>
        {
            CurrentCamera = null;
        });
    }


    /// <summary>
    /// Shared across camera switches: each switch cancels the previous source before replacing it,
    /// which aborts any pending focus delay started for the earlier camera.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private async void CurrentCameraChanged(CameraInfo value)
    {
        // Steps run in this order: disable the media element, stop preview, unfreeze, announce the
        // change, then persist and initialize the new camera; with a null camera everything up to
        // the announcement still happens.
        MediaElementEnable = false;
        _cancellationTokenSource?.Cancel();
        try
        {    
            _cancellationTokenSource = new CancellationTokenSource();       
            await Ioc.Default.GetService<ICameraService>().StopPreview();
            IsFreeze = false;
            CameraChanged?.Invoke(this, EventArgs.Empty);

            if (value != null)
            {
                var ini = Ioc.Default.GetService<CameraIni>();
                // The id is saved and ini.ReSet() is called only when it differs from the stored
                // one, and this happens before any stored setting is read below; reselecting the
                // stored camera leaves the ini untouched.
                if (!string.Equals(ini.CameraId, value.CameraId))
                {
                    ini.CameraId = value.CameraId;
                    ini.ReSet();
                }

                // Settings and preview are set up only if capture initialization succeeds; the
                // rest runs on the UI dispatcher because it fills bound collections and properties
                // on the CameraInfo.
                if (await Ioc.Default.GetService<ICameraService>().InitMediaCapture(value.CameraId, ""))
                {
                    App.MainWindow.DispatcherQueue.TryEnqueue(async () =>
                    {
                        try
                        {
                            var resolutions = Ioc.Default.GetService<ICameraService>().InitResolutions();
                            // A null or empty resolution list leaves Resolutions and
                            // CurrentResolution as they were; otherwise the list is rebuilt from
                            // scratch on every setup.
                            if (resolutions != null && resolutions.Count > 0)
                            {
                                value.Resolutions = new ObservableCollection<ResolutionInfo>();
                                foreach (var item in resolutions)
                                {
                                    value.Resolutions.Add(new ResolutionInfo
                                    {
                                        ResolutionName = item.GetResolutionsName(true),
                                        ResolutionValue = item.GetFriendlyName(true),
                                        VideoEncodingProperties = item.EncodingProperties
                                    });
                                }
                                // The stored ResolutionRatio is matched against each entry's
                                // friendly name; for example, a stored value naming a mode the new
                                // camera lacks finds no match, and the first listed resolution is
                                // used.
                                var resolution = value.Resolutions.FirstOrDefault(x => string.Equals(x.ResolutionValue, ini.ResolutionRatio));

                                if (resolution == null)
                                {
                                    resolution = value.Resolutions.First();
                                }                            
                                value.CurrentResolution = resolution;
                            }

                            // Each setup attaches fresh handlers to the CameraInfo: a resolution
                            // change unfreezes the view, and the new CameraSettings forwards its
                            // reset flag to ShowReSet.
                            EventHandler changedHandler = (a, b) =>
                            {
                                IsFreeze = false;
                            };
                            value.OnCameraCurrentResolutionChanged += changedHandler;

                            // A new CameraSettings is created on every setup, so values carried
                            // into the new session come only from CameraIni and the device
                            // defaults, not from the previous object.
                            var cameraSettings = Ioc.Default.GetService<ICameraService>().GetCameraDefaultSettings();
                            value.CameraSettings = new CameraSettings();
                            EventHandler<bool> reSetHandler = (a, r) =>
                            {
                                ShowReSet = r;
                            };
                            value.CameraSettings.OnShowReSetChanged += reSetHandler;

                            // Stored values are applied only when the service returned default
                            // settings; otherwise CameraSettings keeps the values it was
                            // constructed with.
                            if (cameraSettings != null && cameraSettings.Count > 0)
                            {
                                // Contrast, brightness and hue each resolve the same way: a stored
                                // NaN becomes 0, a missing (null) stored value falls back to the
                                // device default, and a result of -999 is replaced by 0. For
                                // example, a null stored value with a device default of -999 ends
                                // as 0.
                                double? contrast = ini.Contrast is Double.NaN ? 0 : ini.Contrast;
                                value.CameraSettings.ContrastSetting = cameraSettings["Contrast"];
                                value.CameraSettings.Contrast = contrast ?? value.CameraSettings.ContrastSetting.Default;
                                if (value.CameraSettings.Contrast == -999)
                                {
                                    value.CameraSettings.Contrast = 0;
                                }

                                double? brightness = ini.Brightness is Double.NaN ? 0 : ini.Brightness;
                                value.CameraSettings.BrightnessSetting = cameraSettings["Brightness"];
                                value.CameraSettings.Brightness = brightness ?? value.CameraSettings.BrightnessSetting.Default;
                                if (value.CameraSettings.Brightness == -999)
                                {
                                    value.CameraSettings.Brightness = 0;
                                }

                                double? hue = ini.Hue is Double.NaN ? 0 : ini.Hue;
                                value.CameraSettings.HueSetting = cameraSettings["Hue"];
                                value.CameraSettings.Hue = hue ?? value.CameraSettings.HueSetting.Default;
                                if (value.CameraSettings.Hue == -999)
                                {
                                    value.CameraSettings.Hue = 0;
                                }

                                // Focus and white balance only take their capability ranges here;
                                // their values are applied after preview starts.
                                value.CameraSettings.FocusSetting = cameraSettings["Focus"];

                                value.CameraSettings.WhiteBalanceSetting = cameraSettings["WhiteBalance"];

                                // Zoom uses a fixed range of 100 to 500 in steps of 10 instead of
                                // a device-reported one and starts at 100 on each setup; the Zoom
                                // command steps within this range.
                                value.CameraSettings.ZoomSetting = new Braratec.Core.Models.SettingInfo
                                {
                                    Supported = true,
                                    Min = 100,
                                    Max = 500,
                                    Step = 10,
                                    Default = 100
                                };
                                value.CameraSettings.Zoom = 100;

                                value.CameraSettings.ExposureSetting = cameraSettings["Exposure"];
                                // Unlike the three settings above, exposure has no NaN or -999
                                // handling: only a missing stored value falls back to the device
                                // default.
                                value.CameraSettings.Exposure = ini.Exposure ?? value.CameraSettings.ExposureSetting.Default;

                                // With no stored angle, a camera whose id contains the fragment
                                // below (compared after upper-casing both) starts rotated 270
                                // degrees, while other cameras keep CameraSettings' initial angle;
                                // a stored angle is used whenever present.
                                var angle = ini.Angle;
                                if (!angle.HasValue)
                                {
                                    if (ini.CameraId.ToUpper().Contains("vid_1bcf&pid_2289".ToUpper()))
                                    {
                                        value.CameraSettings.Angle = 270;
                                    }
                                }
                                else
                                {
                                    value.CameraSettings.Angle = ini.Angle.Value;
                                }

                                // Missing mirror factors default to 1, leaving the axis unflipped;
                                // the Mirror command flips their sign.
                                value.CameraSettings.ScaleX = ini.Horizontal ?? 1;
                                value.CameraSettings.ScaleY = ini.Vertical ?? 1;
                            }
           
                            // Preview starts before white balance and focus are applied, so those
                            // two values reach a running capture.
                            Ioc.Default.GetService<ICameraService>().StartPreview();

                            // The stored white balance is copied to the settings in every case,
                            // but here it is sent directly to the service only when it is Normal.
                            value.CameraSettings.WhiteBalance = ini.WhiteBalance;
                            if (ini.WhiteBalance == WhiteBalanceType.Normal)
                            {
                                Ioc.Default.GetService<ICameraService>().SetCameraSetting("WhiteBalance", ini.WhiteBalance);
                            }

                            // Focus is applied after a delay that the shared token can cancel:
                            // 7500 ms when manual focus is stored, otherwise 2000 ms before
                            // enabling autofocus. If a newer camera switch cancels the token, the
                            // delay throws OperationCanceledException and the catch below discards
                            // it silently.
                            if (value.CameraSettings.FocusSetting.Supported)
                            {
                                if (ini.AutoFocus.HasValue && !ini.AutoFocus.Value)
                                {
                                    await Task.Delay(7500, _cancellationTokenSource.Token);
                                    value.CameraSettings.Focus = ini.AutoFocus.Value;
                                }
                                else
                                {
                                    await Task.Delay(2000, _cancellationTokenSource.Token);
                                    value.CameraSettings.Focus = true;
                                }
                            }
                        }
                        catch (OperationCanceledException) { } 
                        catch (Exception ex)
                        {
                            ex.LogError();
                        }
                    });
                }
            }
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }


    /// <summary>
    /// Enumerates video capture devices off the UI thread, then reconciles Cameras in place and
    /// picks a selection on the dispatcher.
    /// </summary>
    private async Task RefreshCameras()
    {
        try
        {
            var devices = await DeviceInformation.FindAllAsync(MediaDevice.GetVideoCaptureSelector());

            // Device events can fire before the main window exists; the loop polls every 100 ms
            // until a window, and with it its DispatcherQueue, is available.
            while (App.MainWindow == null)
            {
                await Task.Delay(100);
            }
            App.MainWindow.DispatcherQueue.TryEnqueue(async () =>
            {
                try
                {
                    // An empty enumeration clears the list and the selection, which stops preview
                    // through the CurrentCamera setter.
                    if (devices == null || devices.Count == 0)
                    {
                        Cameras.Clear();
                        CurrentCamera = null;
                        return;
                    }
                    // Ids are compared ordinally. The removal loop runs backwards so RemoveAt does
                    // not shift entries still to be visited; entries with a null object or an
                    // empty id are removed as well.
                    var deviceIds = devices.Select(d => d.Id).ToHashSet(StringComparer.Ordinal);
                    // Remove cameras that are no longer present
                    for (int i = Cameras.Count - 1; i >= 0; i--)
                    {
                        var cam = Cameras[i];
                        if (cam is null || string.IsNullOrEmpty(cam.CameraId) || !deviceIds.Contains(cam.CameraId))
                        {
                            Cameras.RemoveAt(i);
                        }
                    }

                    // Add/update current cameras and keep existing objects (no clear-all)
                    foreach (var d in devices)
                    {
                        // Existing CameraInfo objects are kept and only renamed, so their
                        // resolutions and settings survive a refresh and CurrentCamera still
                        // refers to an item in the list.
                        var existing = Cameras.FirstOrDefault(x => string.Equals(x.CameraId, d.Id,StringComparison.Ordinal));
                        if (existing is null)
                        {
                            Cameras.Add(new CameraInfo
                            {
                                CameraId = d.Id,
                                CameraName = d.Name
                            });
                        }
                        else
                        {
                            // Update display name if it changed
                            if (!string.Equals(existing.CameraName, d.Name, StringComparison.Ordinal))
                                existing.CameraName = d.Name;
                        }
                    }

                    // Decide the selection based on ini
                    var ini = Ioc.Default.GetService<CameraIni>();
                    // Selection order is the camera whose id is stored in CameraIni, or, if no id
                    // is stored, the first Evdevex device, then the first camera. For example, a
                    // stored id that is no longer connected yields no match, and the first camera
                    // is chosen without the Evdevex check.
                    CameraInfo preferred = null;

                    if (!string.IsNullOrEmpty(ini.CameraId))
                    {
                        preferred = Cameras.FirstOrDefault(x => string.Equals(x.CameraId, ini.CameraId, StringComparison.Ordinal));

                    }
                    else
                    {
                        // Prefer an Evdevex device if ini is silent
                        foreach (var cam in Cameras)
                        {
                            if (EvdevexDevices.IsEvdevexDevice(cam.CameraId))
                            {
                                preferred = cam;
                                break;
                            }
                        }
                    }

                    preferred ??= Cameras.FirstOrDefault();

                    // Assigning only when the reference differs avoids restarting capture on every
                    // device event, since the setter reruns CurrentCameraChanged even for the same
                    // camera.
                    if (!ReferenceEquals(CurrentCamera, preferred))
                        CurrentCamera = preferred;
                }
                catch(Exception ex)
                {
                    ex.LogError();
                }

            });
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
    }
    /// <summary>
    /// Same reconciliation as RefreshCameras, applied to audio capture devices, but with no stored
    /// preference: a device is selected only when none is current, and it is the first in the list.
    /// </summary>
    private async Task RefreshAudios()
    {
        try
        {
            
            var devices = await DeviceInformation.FindAllAsync(MediaDevice.GetAudioCaptureSelector());

            while (App.MainWindow == null)
            {
                await Task.Delay(100);
            }
            App.MainWindow.DispatcherQueue.TryEnqueue(async () =>
            {
                try
                {
                    // No devices clears the list and sets CurrentAudio to null, which opens no
                    // audio capture.
                    if (devices == null || devices.Count == 0)
                    {
                        Audios.Clear();
                        CurrentAudio = null;
                        return;
                    }
                    var deviceIds = devices.Select(d => d.Id).ToHashSet(StringComparer.Ordinal);
                    // Remove audio devices that are no longer present
                    for (int i = Audios.Count - 1; i >= 0; i--)
                    {
                        var audio = Audios[i];
                        if (audio is null || string.IsNullOrEmpty(audio.AudioId) || !deviceIds.Contains(audio.AudioId))
                        {
                            Audios.RemoveAt(i);
                        }
                    }

                    // Add/update current audio devices and keep existing objects (no clear-all)
                    foreach (var d in devices)
                    {
                        var existing = Audios.FirstOrDefault(x => string.Equals(x.AudioId, d.Id, StringComparison.Ordinal));
                        if (existing is null)
                        {
                            Audios.Add(new AudioInfo
                            {
                                AudioId = d.Id,
                                AudioName = d.Name,
                            });
                        }
                        else
                        {
                            // Update display name if it changed
                            if (!string.Equals(existing.AudioName, d.Name, StringComparison.Ordinal))
                                existing.AudioName = d.Name;
                        }
                    }

                    // An existing selection is left alone here; assigning the first device runs
                    // the CurrentAudio setter, which opens it in the audio service.
                    if (CurrentAudio == null && Audios != null && Audios.Count > 0)
                    {
                        CurrentAudio = Audios.FirstOrDefault();
                    }                      
                }
                catch (Exception ex)
                {
                    ex.LogError();
                }
            });
        }
        catch (Exception ex)
        {
            ex.LogError();
        }
   
    }

    /// <summary>
    /// 设置白平衡
    /// </summary>
    /// <param name="obj">白平衡类型</param>
    [RelayCommand]
    private void SetWhiteBalance(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // The command parameter is parsed as an integer and cast to WhiteBalanceType; a null
            // or non-numeric parameter changes nothing.
            if (int.TryParse(obj?.ToString(), out var val))
            {
                CurrentCamera.CameraSettings.WhiteBalance = (WhiteBalanceType)val;
            }
        }
        catch (Exception ex) { ex.LogError(); }
    }
    /// <summary>
    /// 当前相机设置是否为空
    /// </summary>
    /// <returns></returns>
    private bool CurrentCameraSettingIsNotNull()
    {
        // Guard used by the commands below; the dispatcher step in CurrentCameraChanged assigns
        // CameraSettings only after capture has initialized.
        return CurrentCamera != null&& CurrentCamera.CameraSettings != null;
    }

    /// <summary>
    /// 冻结相机画面
    /// </summary>
    /// <returns></returns>
    [RelayCommand]
    private async Task FreezeCamera()
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Captures only while IsFreeze is already true, so the flag must be set before the
            // command runs; turning freeze off is handled by OnIsFreezeChanged, which clears the
            // image.
            if (IsFreeze)
            {
                string path = await Ioc.Default.GetService<ICameraService>().StartPhotoLowLagAsync(true);
                // The service returns a file path; the image is loaded only when the path is
                // non-empty and the file exists, otherwise FreezeSource keeps its previous value.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    FreezeSource = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri(path));
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }
    }

    /// <summary>
    /// 相机设置恢复默认
    /// </summary>
    [RelayCommand]
    private void ReSetCameraSetting()
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            var languageService = Ioc.Default.GetService<ILanguageService>();
            // Asks for confirmation through a TipControl; its callback hides the tip on either
            // answer and resets the settings only on a true result.
            TipControl tipControl = new TipControl(languageService.GetText("提示"), languageService.GetText("是否恢复到默认设置？"), (result) =>
            {
                ShowTip = false;
                if (result)
                {
                    ReSetCameraSettings();
                }
            });
            TipContent = tipControl;
            ShowTip = true;
        }
        catch (Exception ex) { ex.LogError(); }

    }

    /// <summary>
    /// 重置相机设置
    /// </summary>
    public void ReSetCameraSettings()
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Device-backed settings return to their defaults only when supported, so with the
            // fixed zoom range zoom returns to 100; white balance goes to Normal and focus to auto
            // rather than to stored values.
            if (CurrentCamera.CameraSettings.BrightnessSetting.Supported)
            {
                CurrentCamera.CameraSettings.Brightness = CurrentCamera.CameraSettings.BrightnessSetting.Default;
            }
            if (CurrentCamera.CameraSettings.ContrastSetting.Supported)
            {
                CurrentCamera.CameraSettings.Contrast = CurrentCamera.CameraSettings.ContrastSetting.Default;

            }
            if (CurrentCamera.CameraSettings.HueSetting.Supported)
            {
                CurrentCamera.CameraSettings.Hue = CurrentCamera.CameraSettings.HueSetting.Default;

            }
            if (CurrentCamera.CameraSettings.ZoomSetting.Supported)
            {
                CurrentCamera.CameraSettings.Zoom = CurrentCamera.CameraSettings.ZoomSetting.Default;

            }
            if (CurrentCamera.CameraSettings.WhiteBalanceSetting.Supported)
            {
                CurrentCamera.CameraSettings.WhiteBalance = WhiteBalanceType.Normal;

            }

            if (CurrentCamera.CameraSettings.FocusSetting.Supported)
            {
                CurrentCamera.CameraSettings.Focus = true;

            }
            // View geometry is reset unconditionally: no mirroring, no rotation, unit scale and no
            // offset.
            CurrentCamera.CameraSettings.ScaleX = 1;
            CurrentCamera.CameraSettings.ScaleY = 1;
            CurrentCamera.CameraSettings.Scale = 1;
            CurrentCamera.CameraSettings.Angle = 0;
            CurrentCamera.CameraSettings.TranslateX = 0;
            CurrentCamera.CameraSettings.TranslateY = 0;
        }
        catch (Exception ex) { ex.LogError(); }

    }

    /// <summary>
    /// Resets only the view geometry (mirror, rotation, scale, offset), leaving brightness,
    /// contrast, hue, zoom, white balance and focus as they are.
    /// </summary>
    public void InitCameraSettings()
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            CurrentCamera.CameraSettings.ScaleX = 1;
            CurrentCamera.CameraSettings.ScaleY = 1;
            CurrentCamera.CameraSettings.Scale = 1;
            CurrentCamera.CameraSettings.Angle = 0;
            CurrentCamera.CameraSettings.TranslateX = 0;
            CurrentCamera.CameraSettings.TranslateY = 0;
        }
        catch (Exception ex) { ex.LogError(); }

    }
    /// <summary>
    /// 画面设置恢复默认（ZoomIn \ Translate）
    /// </summary>
    [RelayCommand]
    private void ReSetFrame()
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Unlike InitCameraSettings, mirroring and rotation are kept; only scale and pan
            // offset return to neutral.
            CurrentCamera.CameraSettings.Scale = 1;
            CurrentCamera.CameraSettings.TranslateX = 0;
            CurrentCamera.CameraSettings.TranslateY = 0;
        }
        catch (Exception ex) { ex.LogError(); }

    }

    /// <summary>
    /// 增加相机设置（亮度，对比度）
    /// </summary>
    /// <param name="obj">类型</param>
    [RelayCommand]
    private void AddSetting(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // The parameter names the display value to raise by 1; a step is taken only while the
            // value is below 100, and unknown names or unsupported settings do nothing. For
            // example, ShowBrightness at 100 stays 100.
            if (obj is string txt)
            {
                if (!string.IsNullOrEmpty(txt))
                {
                    if (txt == "Brightness")
                    {
                        if (CurrentCamera.CameraSettings.BrightnessSetting.Supported
                            && CurrentCamera.CameraSettings.ShowBrightness < 100)
                        {
                            CurrentCamera.CameraSettings.ShowBrightness += 1;

                        }
                    }
                    else if (txt == "Contrast")
                    {
                        if (CurrentCamera.CameraSettings.ContrastSetting.Supported
                            && CurrentCamera.CameraSettings.ShowContrast < 100)
                        {
                            CurrentCamera.CameraSettings.ShowContrast += 1;

                        }
                    }
                    else if (txt == "Hue")
                    {
                        if (CurrentCamera.CameraSettings.HueSetting.Supported
                            && CurrentCamera.CameraSettings.ShowHue < 100)
                        {
                            CurrentCamera.CameraSettings.ShowHue += 1;

                        }
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }

    }

    /// <summary>
    /// 减少相机设置(亮度，对比度，...)
    /// </summary>
    /// <param name="obj">类型</param>
    [RelayCommand]
    private void ReduceSetting(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Counterpart of AddSetting: a step of 1 is taken only while the value is above 0.
            if (obj is string txt)
            {
                if (!string.IsNullOrEmpty(txt))
                {
                    if (txt == "Brightness")
                    {
                        if (CurrentCamera.CameraSettings.BrightnessSetting.Supported
                            && CurrentCamera.CameraSettings.ShowBrightness > 0)
                        {
                            CurrentCamera.CameraSettings.ShowBrightness -= 1;

                        }
                    }
                    else if (txt == "Contrast")
                    {
                        if (CurrentCamera.CameraSettings.ContrastSetting.Supported
                            && CurrentCamera.CameraSettings.ShowContrast > 0)
                        {
                            CurrentCamera.CameraSettings.ShowContrast -= 1;

                        }
                    }
                    else if (txt == "Hue")
                    {
                        if (CurrentCamera.CameraSettings.HueSetting.Supported
                            && CurrentCamera.CameraSettings.ShowHue > 0)
                        {
                            CurrentCamera.CameraSettings.ShowHue -= 1;

                        }
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }

    }


    /// <summary>
    /// 镜像
    /// </summary>
    /// <param name="obj">方向</param>
    [RelayCommand]
    private void Mirror(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Parameter 1 negates the horizontal scale and 2 the vertical one, so repeated use
            // alternates, for example from 1 to -1 and back; other numbers do nothing.
            if (int.TryParse(obj?.ToString(), out var val))
            {
                if (CurrentCamera != null && CurrentCamera.CameraSettings != null)
                {
                    if (val == 1)
                    {
                        CurrentCamera.CameraSettings.ScaleX = CurrentCamera.CameraSettings.ScaleX * -1;
                    }
                    else if (val == 2)
                    {
                        CurrentCamera.CameraSettings.ScaleY = CurrentCamera.CameraSettings.ScaleY * -1;
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }

    }


    /// <summary>
    /// 画面旋转
    /// </summary>
    /// <param name="obj">方向</param>
    [RelayCommand]
    private void Rotation(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Parameter 1 turns 90 degrees one way and 2 the other; the angle is not wrapped, so
            // four turns from 270 with parameter 2 give 630.
            if (int.TryParse(obj?.ToString(), out var val))
            {
                if (CurrentCamera != null && CurrentCamera.CameraSettings != null)
                {
                    if (val == 1)
                    {
                        CurrentCamera.CameraSettings.Angle -= 90;
                    }
                    else if (val == 2)
                    {
                        CurrentCamera.CameraSettings.Angle += 90;
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }
    }


    /// <summary>
    /// 相机缩放功能
    /// </summary>
    /// <param name="obj">类型</param>
    [RelayCommand]
    private void Zoom(object obj)
    {
        try
        {
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            // Parameter 1 zooms out and 2 zooms in by 10, clamped to ZoomSetting's range. For
            // example, at 105 with Min 100 zooming out gives 100 instead of 95, and at 495 with
            // Max 500 zooming in gives 500.
            if (int.TryParse(obj?.ToString(), out var val))
            {
                if (CurrentCamera != null && CurrentCamera.CameraSettings != null)
                {
                    if (val == 1)
                    {
                        if (CurrentCamera.CameraSettings.Zoom > CurrentCamera.CameraSettings.ZoomSetting.Min)
                        {
                            CurrentCamera.CameraSettings.Zoom = CurrentCamera.CameraSettings.ZoomSetting.Min > (CurrentCamera.CameraSettings.Zoom - 10) ? CurrentCamera.CameraSettings.ZoomSetting.Min : (CurrentCamera.CameraSettings.Zoom - 10);
                        }
                    }
                    else if (val == 2)
                    {
                        if (CurrentCamera.CameraSettings.Zoom < CurrentCamera.CameraSettings.ZoomSetting.Max)
                        {
                            CurrentCamera.CameraSettings.Zoom = CurrentCamera.CameraSettings.ZoomSetting.Max < (CurrentCamera.CameraSettings.Zoom + 10) ? CurrentCamera.CameraSettings.ZoomSetting.Max : (CurrentCamera.CameraSettings.Zoom + 10);
                        }
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }

    }

    [RelayCommand]
    private void SetAudioMute()
    {
        try
        {
            // Toggles the view model's mute flag and sends the new state to the audio service;
            // with no audio device selected nothing happens.
            if (CurrentAudio != null)
            {
                CurrentAudio.IsMuted = !CurrentAudio.IsMuted;
                Ioc.Default.GetService<IAudioService>().SetAudioMute(CurrentAudio.IsMuted);
            }
        }
        catch (Exception ex) { ex.LogError(); }
    }
    [RelayCommand]
    private void SetAudioVolume(object obj)
    {
        try
        {
            // Volume changes require a camera with settings as well as a selected audio device.
            if (!CurrentCameraSettingIsNotNull())
            {
                return;
            }
            if (CurrentAudio != null)
            {
                if (int.TryParse(obj?.ToString(), out var val))
                {
                    // The parameter is a signed step added to the current volume; a step that
                    // would leave 0 to 100 is dropped rather than clamped, so at volume 3 a step
                    // of -5 leaves it at 3.
                    if (CurrentAudio.AudioVolume + val <= 100 && CurrentAudio.AudioVolume + val >= 0)
                    {
                        CurrentAudio.AudioVolume = CurrentAudio.AudioVolume + val;
                    }
                }
            }
        }
        catch (Exception ex) { ex.LogError(); }

    }
}
