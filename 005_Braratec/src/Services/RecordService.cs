/*
 * Drives a MediaCapture session for one camera: InitMediaCapture opens the device for audio and
 * video, StartVideoRecordAsync writes a low-lag MP4 into the Videos library, and
 * StopVideoRecordAsync finishes it and moves the file into the app's video or cache folder. Calls
 * follow that order, since recording needs an initialized capture and stopping needs a recording
 * in progress. InitMediaCapture calls Dispose first, so each init replaces the previous session.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core;
using Braratec.Core.Extensions;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

using Windows.Media.Capture;
using Windows.Media.Capture.Frames;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Security.Authorization.AppCapabilityAccess;
using Windows.Storage;

namespace Braratec.Services
{
    public class RecordService : IRecordService
    {
        private MediaCapture mediaCapture;
        private MediaPlayer mediaPlayer;
        private MediaFrameSource mediaFrameSource;
        private string cameraId = string.Empty;

        /// <summary>
        /// 初始化媒体捕获引擎
        /// </summary>
        /// <param name="cameraId">摄像头设备Id</param>
        /// <param name="audioId">音频设备Id</param>
        public async Task<bool> InitMediaCapture(string cameraId, string audioId = "")
        {
            try
            {
                Dispose();
                mediaCapture = new MediaCapture();

                // Exclusive control lets the app change device settings such as resolution, which
                // shared read-only mode would not allow.
                var settings = new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = cameraId,
                    SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                    StreamingCaptureMode = StreamingCaptureMode.AudioAndVideo,
                };

                if (!string.IsNullOrEmpty(audioId))
                {
                    // 新增音频设备选项
                    settings.AudioDeviceId = audioId;
                }

                // The id is stored before InitializeAsync, so it stays set even when
                // initialization throws and the method returns false.
                this.cameraId = cameraId;
                await mediaCapture.InitializeAsync(settings);

                // Handlers are attached only after InitializeAsync succeeds; a failure there skips
                // them and lands in the catch.
                mediaCapture.Failed += (s, e) =>
                {
                    e.Message.Log(LogType.Error);
                    // One specific error code is only logged and not raised as Failed; every other
                    // capture failure notifies listeners.
                    if (e.Code != 0xC00D3EA2u)
                    {
                        Failed?.Invoke(this, EventArgs.Empty);
                    }
                };
                // 订阅语音服务的音量变化事件
                Ioc.Default.GetService<IAudioService>().CameraServiceAudioVolumeChanged += (s, e) =>
                {
                    // The handler reads the field when it fires, so it applies mute (Item1) and
                    // volume (Item2) to whichever capture is current, and does nothing after
                    // Dispose or when no audio device is selected.
                    if (mediaCapture != null && Ioc.Default.GetService<IAudioService>().CurrentAudio != null)
                    {
                        mediaCapture.AudioDeviceController.Muted = e.Item1;
                        mediaCapture.AudioDeviceController.VolumePercent = e.Item2;
                    }
                };

                return true;
            }
            catch (Exception ex)
            {
                ex.LogError();
                return false;
            }

        }

        public event EventHandler CameraLoaded;
        public event EventHandler Failed;

        /// <summary>
        /// Recording state rests solely on _recording being non-null; StopVideoRecordAsync clears
        /// it in its finally block.
        /// </summary>
        public bool IsRecording => _recording != null;

        private LowLagMediaRecording _recording;
        private StorageFile _recordingFile;

        public async Task<string> StartVideoRecordAsync()
        {
            try
            {
                if (mediaCapture == null)
                {
                    return string.Empty;
                }

                // A second start while recording returns the path of the file already being
                // written instead of starting another.
                if (IsRecording)
                {
                    return _recordingFile?.Path ?? string.Empty;
                }

                // Name is the current local time down to milliseconds; GenerateUniqueName adds a
                // suffix if it still collides.
                string fileName = $"{DateTime.Now:yyyyMMdd_HHmmss_fff}.mp4";
                StorageLibrary storageLibrary = await StorageLibrary.GetLibraryAsync(KnownLibraryId.Videos);
                _recordingFile = await storageLibrary.SaveFolder.CreateFileAsync(fileName, CreationCollisionOption.GenerateUniqueName);
                var encodingProfile = MediaEncodingProfile.CreateMp4(VideoEncodingQuality.Auto);

                var recording = await mediaCapture.PrepareLowLagRecordToStorageFileAsync(encodingProfile, _recordingFile);
                await recording.StartAsync();
                // Assigned only after StartAsync succeeds, so a failed start leaves IsRecording
                // false and the message is shown to the user.
                _recording = recording;

                return _recordingFile.Path;

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                e.LogError();
                return string.Empty;
            }
        }

        public async Task<string> StopVideoRecordAsync(bool iscache = false)
        {
            try
            {
                // With no active recording _recording is null and this throws; the catch logs it
                // and the caller gets an empty string.
                await _recording.FinishAsync();

                string moveFolder = iscache
                    ? Path.Combine(FolderHelper.CacheFolder(), "Videos")
                    : Path.Combine(FolderHelper.VideoFolder());
                Directory.CreateDirectory(moveFolder);

                string destinationPath = Path.Combine(moveFolder, Path.GetFileName(_recordingFile.Path));
                // A failed move is also logged and returns empty; either way the finally block
                // clears both fields, so a later stop just hits the null case above.
                File.Move(_recordingFile.Path, destinationPath);

                return destinationPath;
            }
            catch (Exception e)
            {
                e.LogError();
                return string.Empty;
            }
            finally
            {
                _recording = null;
                _recordingFile = null;
            }
        }

        public void Dispose()
        {
            mediaCapture?.Dispose();
            mediaCapture = null;
        }
    }
}
