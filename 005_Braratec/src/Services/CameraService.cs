/*
 * Wraps one Windows MediaCapture camera session for live preview, photo capture, video recording
 * and device control adjustments. InitMediaCapture first tears down any earlier session through
 * StopPreview, then opens the chosen camera (and an optional microphone) in exclusive mode.
 * StartPreview then picks a color frame source, binds it to a MediaPlayer and raises CameraLoaded;
 * callers fetch that player through GetMediaPlayer. The mediaCapture field is the shared state:
 * the photo, resolution and settings methods do nothing or return null or an empty string while it
 * is null. Recording state lives in IsRecording and _recordingFile, which StopVideoRecordAsync
 * clears; StopPreview also clears it when a recording is in progress.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.Core;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Security.Cryptography.Certificates;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Braratec.Services
{
    public class CameraService : ICameraService
    {
        /// <summary>
        /// Live capture session; null before InitMediaCapture and after StopPreview, and most
        /// members check it before use.
        /// </summary>
        private MediaCapture mediaCapture;
        private MediaPlayer mediaPlayer;
        /// <summary>
        /// Color frame source chosen by InitMediaFrameSource and consumed by InitMediaPlayer;
        /// StopPreview resets it to null.
        /// </summary>
        private MediaFrameSource mediaFrameSource;

        string cameraId = string.Empty;
        public event EventHandler? CameraLoaded;
        /// <summary>
        /// Raised from the MediaCapture.Failed handler for every failure code except one, which is
        /// only logged.
        /// </summary>
        public event EventHandler? Failed;

        public CameraService()
        {

        }

        /// <summary>
        /// Returns true only once InitializeAsync has completed; any exception is logged and yields
        /// false.
        /// </summary>
        public async Task<bool> InitMediaCapture(string cameraId, string audioId = "")
        {
            try
            {
                // Stopping first ends any recording and disposes the previous player and capture
                // before a new capture replaces the field; without it the old exclusive-control
                // session would be left undisposed.
                await StopPreview();
                mediaCapture = new MediaCapture();

                var settings = new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = cameraId,
                    SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                    StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo
                };

                if (!string.IsNullOrEmpty(audioId))
                {
                    settings.AudioDeviceId = audioId;
                }

                // Stored before InitializeAsync, so it holds the requested id even when
                // initialization then throws.
                this.cameraId = cameraId;

                await mediaCapture.InitializeAsync(settings);

                // The handler is attached after initialization; a failure with code 0xC00D4EA2 is
                // written to the debug log only, while any other code is also forwarded to Failed
                // subscribers.
                mediaCapture.Failed += (s, e) =>
                {
                    LogExtension.Log(e.Message, LogType.Debug);
                    if (e.Code != 0xC00D4EA2)
                    {
                        Failed?.Invoke(this, EventArgs.Empty);
                    }
                };

                return true;
            }
            catch (Exception e)
            {
                e.LogError();
            }

            return false;
        }

        /// <summary>
        /// Returns one entry per distinct resolution of the VideoRecord stream, or null when there
        /// is no capture or an exception occurs.
        /// </summary>
        public List<StreamProperties> InitResolutions()
        {
            try
            {
                if (mediaCapture == null)
                {
                    return null;
                }

                // Получаем все доступные свойства потока
                var properties = mediaCapture.VideoDeviceController
                    .GetAvailableMediaStreamProperties(MediaStreamType.VideoRecord)
                    .Select(x => new StreamProperties(x));

                // Получаем текущие свойства
                var defaultProperties = new StreamProperties(
                    mediaCapture.VideoDeviceController.GetMediaStreamProperties(MediaStreamType.VideoRecord)
                );


                // Entries without a positive width and height are dropped before grouping.
                // Example: 1920x1080 offered as MJPG at 30 fps and as NV12 at 30 fps keeps only
                // NV12 (priority 4 beats 2). The list then puts 1920x1080 (2,073,600 pixels) ahead
                // of 1280x720 (921,600), and ties are ordered by frame rate.
                var validProperties = properties.Where(p => p.Width > 0 && p.Height > 0);
                var maxFrameRate = validProperties.Max(x => x.FrameRate);

                // Выбираем лучшие доступные варианты: максимальные разрешения с лучшими параметрами
                return validProperties
                    .GroupBy(p => (p.Width, p.Height))
                    .Select(g => g.OrderByDescending(x => SubtypePriority(x.EncodingProperties.Subtype))
                                 .ThenByDescending(x => x.FrameRate)
                                 .First())
                    .OrderByDescending(x => x.Width * x.Height) // Сортируем по разрешению
                    .ThenByDescending(x => x.FrameRate) // Затем по частоте кадров
                    .ToList();
            }
            catch (Exception e)
            {
                e.LogError();
            }

            return null;
        }

        /// <summary>
        /// Needs a successful InitMediaCapture first. The player is created only when a frame
        /// source was found, so CameraLoaded is not raised otherwise.
        /// </summary>
        public void StartPreview()
        {
            try
            {
                InitMediaFrameSource();
                if (mediaFrameSource != null)
                {
                    InitMediaPlayer();
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// Targets the same VideoRecord stream that InitResolutions enumerates, so the
        /// EncodingProperties of one of its entries can be passed here; with no capture the call
        /// does nothing.
        /// </summary>
        public async Task SwitchResolution(IMediaEncodingProperties properties)
        {
            try
            {
                if (mediaCapture != null)
                {
                    await mediaCapture.VideoDeviceController
                        .SetMediaStreamPropertiesAsync(MediaStreamType.VideoRecord, properties);
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// Ranking is case-insensitive through ToUpperInvariant, and null is treated as empty:
        /// "nv12" gives 4, "YUY2" gives 3, while "H264" or null gives 0.
        /// </summary>
        internal static int SubtypePriority(string subtype) => (subtype ?? string.Empty).ToUpperInvariant() switch
        {
            "NV12" => 4,
            "YUY2" => 3,
            "MJPG" => 2,
            _ => 0
        };


        /// <summary>
        /// Prefers a VideoPreview color source and falls back to a VideoRecord color source; if
        /// neither exists, mediaFrameSource keeps its current value.
        /// </summary>
        private void InitMediaFrameSource()
        {
            try
            {
                // FrameSources is a dictionary, so when nothing matches FirstOrDefault yields a
                // default pair whose Value is null; the null check below relies on that.
                var previewSource = mediaCapture.FrameSources.FirstOrDefault(source => source.Value.Info.MediaStreamType == MediaStreamType.VideoPreview && source.Value.Info.SourceKind == MediaFrameSourceKind.Color).Value;
                if (previewSource != null)
                {
                    mediaFrameSource = previewSource;
                    return;
                }
                else
                {
                    var recordSource = mediaCapture.FrameSources.FirstOrDefault(source => source.Value.Info.MediaStreamType == MediaStreamType.VideoRecord && source.Value.Info.SourceKind == MediaFrameSourceKind.Color).Value;
                    if (recordSource != null)
                    {
                        mediaFrameSource = recordSource;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }


        /// <summary>
        /// Disposes any previous player, so each call replaces it instead of leaving two players
        /// alive. RealTimePlayback suits a live source, and AutoPlay starts frames without an
        /// explicit Play call.
        /// </summary>
        private void InitMediaPlayer()
        {
            try
            {
                mediaPlayer?.Dispose();
                mediaPlayer = new MediaPlayer()
                {
                    RealTimePlayback = true,
                    AutoPlay = true
                };

                mediaPlayer.Source = MediaSource.CreateFromMediaFrameSource(mediaFrameSource);

                // Raised only after Source is assigned, so handlers can call GetMediaPlayer and
                // attach a ready player.
                CameraLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// Order matters: an active recording is stopped while mediaCapture still exists, because
        /// StopVideoRecordAsync calls StopRecordAsync on it. Passing false sends the file to the
        /// video folder rather than the cache, and the player is disposed before the capture.
        /// </summary>
        public async Task StopPreview()
        {
            try
            {
                if (IsRecording)
                {
                    await StopVideoRecordAsync(false);
                }

                mediaPlayer?.Dispose();
                mediaCapture?.Dispose();

                // Clearing the fields makes later calls take their null-capture branches; if a
                // Dispose call throws, this clearing is skipped.
                this.mediaPlayer = null;
                this.mediaFrameSource = null;
                this.mediaCapture = null;
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        public MediaPlayer GetMediaPlayer()
        {
            return mediaPlayer;
        }

        /// <summary>
        /// Captures a JPEG into memory and copies the bytes to disk without re-encoding. Returns
        /// the file path, or an empty string when there is no capture or an error occurs; iscache
        /// selects a "Photos" subfolder of the cache instead of the photo album.
        /// </summary>
        public async Task<string> StartPhoto(bool iscache = false)
        {
            try
            {
                if (mediaCapture != null)
                {
                    string folder = iscache ? Path.Combine(FolderHelper.CacheFolder(), "Photos") : FolderHelper.PhotoAlbumFolder();
                    Directory.CreateDirectory(folder);
                    // Names follow yyyyMMdd_HHmmss_fff, down to the millisecond; FileMode.Create
                    // below overwrites an existing file of the same name.
                    var filename = $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg";
                    var photoFile = Path.Combine(folder, filename);

                    // Создаем in-memory поток для захвата фото
                    var stream = new InMemoryRandomAccessStream();

                    // The stream is rewound with Seek(0) after capture because writing leaves the
                    // position at the end; without the rewind the copy would write an empty file.
                    // The finally block disposes the memory stream on both success and failure.
                    try
                    {
                        // Захватываем фото в JPEG формате
                        await mediaCapture.CapturePhotoToStreamAsync(
                            ImageEncodingProperties.CreateJpeg(),
                            stream);

                        // Перематываем поток в начало
                        stream.Seek(0);

                        // Сохраняем в файл быстро и без доп. перекодирования
                        using var inputStream = stream.AsStreamForRead();
                        // FileShare.Read lets other readers open the file while it is being
                        // written.
                        using var output = new FileStream(photoFile, FileMode.Create, FileAccess.Write, FileShare.Read);
                        await inputStream.CopyToAsync(output);
                        return photoFile;
                    }
                    finally
                    {
                        // Освобождаем ресурсы
                        stream?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }

            return string.Empty;
        }

        /// <summary>
        /// Захватывает фотографию с оптимизацией для низкой задержки
        /// </summary>
        public async Task<string> StartPhotoLowLagAsync(bool iscache = false)
        {
            // Prepares a low-lag capture on every call, grabs an uncompressed BGRA8 frame and
            // encodes it to JPEG with BitmapEncoder; the return values match StartPhoto.
            try
            {
                if (mediaCapture != null)
                {
                    string folder = iscache ? Path.Combine(FolderHelper.CacheFolder(), "Photos") : FolderHelper.PhotoAlbumFolder();
                    Directory.CreateDirectory(folder);

                    var filename = $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.jpg";
                    var photoFile = Path.Combine(folder, filename);

                    // Используем LowLagPhotoCapture
                    var lowLag = await mediaCapture.PrepareLowLagPhotoCaptureAsync(ImageEncodingProperties.CreateUncompressed(MediaPixelFormat.Bgra8));
                    // FinishAsync in the finally block releases the prepared low-lag capture on
                    // early return, success or exception.
                    try
                    {
                        var photo = await lowLag.CaptureAsync();

                        // Checked before the FileStream is opened, so a frame without a bitmap
                        // returns an empty string and creates no file.
                        if (photo?.Frame?.SoftwareBitmap == null)
                        {
                            return string.Empty;
                        }

                        // Сохраняем как JPEG
                        using (var output = new FileStream(photoFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                        using (var outputStream = output.AsRandomAccessStream())
                        {
                            // The encoder writes through the random-access wrapper of the
                            // FileStream. FlushAsync must finish inside the using blocks, before
                            // the streams are disposed, or the JPEG data would not reach the file.
                            var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.JpegEncoderId, outputStream);
                            encoder.SetSoftwareBitmap(photo.Frame.SoftwareBitmap);
                            await encoder.FlushAsync();
                        }

                        return photoFile;
                    }
                    finally
                    {
                        await lowLag.FinishAsync();
                    }
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
            return string.Empty;
        }

        /// <summary>
        /// Замораживает (останавливает) изображение на камере
        /// </summary>
        /// <param name="isFreeze">True - заморозить, False - разморозить</param>
        public void FreezeCamera(bool isFreeze)
        {
            // Freezing only pauses the player. Unfreezing does not resume it; StartPreview
            // rebuilds the frame source and the player, and raises CameraLoaded again when a
            // source is found.
            if (isFreeze == true)
            {
                mediaPlayer?.Pause();
            }
            else
            {
                StartPreview();
            }
        }

        /// <summary>
        /// Цикл срабатывания камеры, зависит от ручной или авто фокусировки
        /// </summary>
        public async Task FocusAsync()
        {
            try
            {
                // Returns at once with no capture; otherwise it waits 3 s (configured autofocus,
                // or no focus support) or 7.5 s (manual mode).
                if (mediaCapture != null)
                {
                    // Стандартная фокусировка камеры
                    if (mediaCapture.VideoDeviceController.Focus.Capabilities.Supported)
                    {
                        // CameraIni comes from the Ioc container; if it is not registered,
                        // GetService returns null and the access below throws, which is logged.
                        var cameraIni = Ioc.Default.GetService<CameraIni>();
                        if (cameraIni.AutoFocus.HasValue && cameraIni.AutoFocus.Value)
                        {
                            // Auto focus is switched off and back on, then the method waits 3 s
                            // and leaves autofocus enabled.
                            mediaCapture.VideoDeviceController.Focus.TrySetAuto(false);
                            mediaCapture.VideoDeviceController.Focus.TrySetAuto(true);
                            await Task.Delay(3000);
                        }
                        else
                        {
                            // In manual mode autofocus runs for 7.5 s and is then switched off, so
                            // focus stays locked where autofocus left it.
                            mediaCapture.VideoDeviceController.Focus.TrySetAuto(true);

                            mediaCapture.VideoDeviceController.Focus.TryGetAuto(out bool isAutoFocus);
                            // Ожидание фокуса
                            await Task.Delay(7500);

                            // Отключаем автофокус для сохранения текущего значения
                            mediaCapture.VideoDeviceController.Focus.TrySetAuto(false);
                        }
                    }
                    else
                    {
                        await Task.Delay(3000);
                    }
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// 获取相机默认设置
        /// Получить настройки камеры по умолчанию
        /// </summary>
        public Dictionary<string, SettingInfo> GetCameraDefaultSettings()
        {
            // Returns six entries (Zoom is not among them) built by GetSettingInfo; a value is
            // null if its lookup threw. Returns null when there is no capture.
            try
            {
                if (mediaCapture != null)
                {
                    return new Dictionary<string, SettingInfo>
                    {
                        { "Brightness", GetSettingInfo("Brightness") },
                        { "Contrast", GetSettingInfo("Contrast") },
                        { "Hue", GetSettingInfo("Hue") },
                        { "WhiteBalance", GetSettingInfo("WhiteBalance") },
                        { "Focus", GetSettingInfo("Focus") },
                        { "Exposure", GetSettingInfo("Exposure") }
                    };
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }

            return null;
        }

        /// <summary>
        /// Установить свойства камеры
        /// </summary>
        public void SetCameraSetting(string settingName, object value)
        {
            // Unknown names leave control null, so nothing is applied.
            try
            {
                if (mediaCapture != null)
                {
                    MediaDeviceControl control = null;
                    switch (settingName)
                    {
                        case "Brightness":
                            control = mediaCapture.VideoDeviceController.Brightness;
                            break;
                        case "Contrast":
                            control = mediaCapture.VideoDeviceController.Contrast;
                            break;
                        case "Hue":
                            control = mediaCapture.VideoDeviceController.Hue;
                            break;
                        case "WhiteBalance":
                            control = mediaCapture.VideoDeviceController.WhiteBalance;
                            break;
                        case "Focus":
                            control = mediaCapture.VideoDeviceController.Focus;
                            break;
                        case "Zoom":
                            control = mediaCapture.VideoDeviceController.Zoom;
                            break;
                        case "Exposure":
                            control = mediaCapture.VideoDeviceController.Exposure;
                            break;
                    }

                    if (control != null)
                    {
                        if (settingName.Equals("Brightness") || settingName.Equals("Contrast") || settingName.Equals("Hue") || settingName.Equals("Zoom") || settingName.Equals("Exposure"))
                        {
                            control.TrySetValue(Convert.ToDouble(value));
                        }
                        else if (settingName.Equals("WhiteBalance") && value is WhiteBalanceType)
                        {
                            // White balance acts only when value is a WhiteBalanceType; other
                            // values are ignored. Auto is enabled first, Cold and Hot then turn it
                            // off and pin the value to Capabilities.Min or Max, and Normal sets
                            // Default and keeps auto on.
                            var wbValue = (WhiteBalanceType)value;
                            control.TrySetAuto(true);
                            switch (wbValue)
                            {
                                // Set temperature to minimum 
                                case WhiteBalanceType.Cold:
                                    control.TrySetAuto(false);
                                    control.TrySetValue(control.Capabilities.Min);
                                    break;
                                // Set temperature to default 
                                case WhiteBalanceType.Normal:
                                    control.TrySetValue(control.Capabilities.Default);
                                    // Set to auto temperature to default
                                    control.TrySetAuto(true);
                                    break;
                                // Set temperature to maximum 
                                case WhiteBalanceType.Hot:
                                    control.TrySetAuto(false);
                                    control.TrySetValue(control.Capabilities.Max);
                                    break;
                            }
                        }
                        else if (settingName.Equals("Focus"))
                        {
                            // For Focus the value is an auto on/off flag, not a focus position.
                            var isAuto = Convert.ToBoolean(value);
                            control.TrySetAuto(isAuto);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                e.LogError();
            }
        }

        /// <summary>
        /// Получить свойства настройки камеры
        /// </summary>
        private SettingInfo GetSettingInfo(string settingName)
        {
            // Needs a non-null mediaCapture; otherwise the access throws and null is returned. An
            // unknown name yields a SettingInfo with its fields left unset, and an unsupported
            // control yields Min, Max, Default and Step all 0.
            try
            {
                var settingInfo = new SettingInfo();
                MediaDeviceControlCapabilities capabilities = null;

                switch (settingName)
                {
                    case "Brightness":
                        capabilities = mediaCapture.VideoDeviceController.Brightness.Capabilities;
                        break;
                    case "Contrast":
                        capabilities = mediaCapture.VideoDeviceController.Contrast.Capabilities;
                        break;
                    case "Hue":
                        capabilities = mediaCapture.VideoDeviceController.Hue.Capabilities;
                        break;
                    case "WhiteBalance":
                        capabilities = mediaCapture.VideoDeviceController.WhiteBalance.Capabilities;
                        break;
                    case "Focus":
                        capabilities = mediaCapture.VideoDeviceController.Focus.Capabilities;
                        break;
                    case "Zoom":
                        capabilities = mediaCapture.VideoDeviceController.Zoom.Capabilities;
                        break;
                    case "Exposure":
                        capabilities = mediaCapture.VideoDeviceController.Exposure.Capabilities;
                        break;
                }

                if (capabilities != null)
                {
                    settingInfo.Supported = capabilities.Supported;
                    if (settingInfo.Supported)
                    {
                        settingInfo.Min = capabilities.Min;
                        settingInfo.Max = capabilities.Max;
                        // Default is the midpoint of the range, not the device's reported default:
                        // Min 0 and Max 100 give 50, and Min -64 and Max 64 give 0.
                        settingInfo.Default = (settingInfo.Min + settingInfo.Max) / 2;
                        settingInfo.Step = capabilities.Step;
                    }
                    else
                    {
                        settingInfo.Min = 0;
                        settingInfo.Max = 0;
                        settingInfo.Default = 0;
                        settingInfo.Step = 0;
                    }
                }

                return settingInfo;
            }
            catch (Exception e)
            {
                e.LogError();
            }
            return null;
        }

        /// <summary>
        /// Set to true only after StartRecordToStorageFileAsync succeeds; reset in the finally
        /// block of StopVideoRecordAsync.
        /// </summary>
        public bool IsRecording { get; set; }

        /// <summary>
        /// File in the Videos library that the current recording is written to.
        /// </summary>
        private StorageFile? _recordingFile;

        /// <summary>
        /// Start recording
        /// </summary>
        /// <returns>_recordingFile.Path</returns>
        public async Task<string> StartVideoRecordAsync()
        {
            // While a recording is in progress, this returns the current path instead of starting
            // another recording. Otherwise it creates a file in the Videos library save folder,
            // where GenerateUniqueName avoids clashes, and records 1920x1080 MP4.
            try
            {
                if (mediaCapture != null)
                {
                    if (IsRecording)
                        return _recordingFile?.Path ?? string.Empty;

                    var filename = $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.mp4";
                    StorageLibrary videoLibrary = await StorageLibrary.GetLibraryAsync(KnownLibraryId.Videos);
                    _recordingFile = await videoLibrary.SaveFolder.CreateFileAsync(filename, CreationCollisionOption.GenerateUniqueName);

                    var profile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.HD1080p);
                    profile.Video.Width = 1920;
                    profile.Video.Height = 1080;

                    await mediaCapture.StartRecordToStorageFileAsync(profile, _recordingFile);
                    IsRecording = true;

                    return _recordingFile.Path;
                }
            }
            catch (Exception e)
            {
                // On failure a modal message box shows the error before it is logged, which blocks
                // this call until the box is dismissed.
                System.Windows.MessageBox.Show(e.Message);
                e.LogError();
            }
            return string.Empty;
        }

        /// <summary>
        /// Stop recording
        /// </summary>
        /// <returns>_recordingFile.Path</returns>
        public async Task<string> StopVideoRecordAsync(bool iscache = false)
        {
            // Stops the recording and moves the file from the Videos library to the cache "Videos"
            // subfolder or to VideoFolder, returning the new path. Any exception, including one
            // from a null capture or an absent recording, returns an empty string.
            try
            {
                await mediaCapture.StopRecordAsync();
                var folder = iscache ? Path.Combine(FolderHelper.CacheFolder(), "Videos") : Path.Combine(FolderHelper.VideoFolder());
                Directory.CreateDirectory(folder);
                var filename = Path.GetFileName(_recordingFile.Path);
                var filePath = Path.Combine(folder, filename);
                // File.Move without an overwrite flag throws if the destination already exists,
                // which ends in the empty-string result.
                File.Move(_recordingFile.Path, filePath);
                return filePath;
            }
            catch (Exception e)
            {
                e.LogError();
                return string.Empty;
            }
            finally
            {
                // Runs on success and on failure, so the recording state is always cleared even
                // when the move did not happen.
                IsRecording = false;
                _recordingFile = null;
            }
        }
    }
}
