/*
 * Tracks one audio capture device through a Windows MediaCapture instance and reports its volume
 * and mute state. InitMediaCapture picks the device, opens it for audio-only capture and publishes
 * it through AudioChanged and AudioVolumeChanged. Init starts a loop that polls the device
 * controller every second. The loop raises AudioVolumeChanged when the controller differs from
 * CurrentAudio. The setters write to the controller and raise CameraServiceAudioVolumeChanged.
 * Polling and setters do nothing until InitMediaCapture has found a device, since they depend on
 * mediaCapture and CurrentAudio.
 */
using Windows.Devices.Enumeration;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Braratec.Shared.Models;
using Braratec.Core.Interfaces;

namespace Braratec.Services
{
    public class AudioService : IAudioService
    {
        public event EventHandler<AudioInfo?>? AudioChanged;
        public event EventHandler<int>? AudioVolumeChanged;
        /// <summary>
        /// Carries the mute flag and volume read back from the controller right after
        /// SetAudioVolume or SetAudioMute, never from polling.
        /// </summary>
        public event EventHandler<(bool isMuted, int vol)>? CameraServiceAudioVolumeChanged;

        public AudioInfo? CurrentAudio { get; private set; }

        public string? CurrentAudioId { get; private set; }

        private MediaCapture? mediaCapture;

        private System.Windows.Threading.DispatcherTimer timer;

        public void Init()
        {
            // The loop runs on the thread pool with no exit or cancellation, and each call to Init
            // starts another one.
            Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(1000);

                    Timer_Tick(null, null);
                }
            });
        }

        /// <summary>
        /// An empty audioId selects the first capture device found; otherwise only an exact Id
        /// match is used, so an unknown Id leaves no device.
        /// </summary>
        public async Task InitMediaCapture(string audioId = "")
        {
            // The old capture is released first, so if no device is found, the poller and setters
            // see null instead of a stale controller.
            mediaCapture?.Dispose();
            mediaCapture = null;

            DeviceInformation? audioCaptureDevice = null;
            if (string.IsNullOrEmpty(audioId))
            {
                var devices = await DeviceInformation.FindAllAsync(MediaDevice.GetAudioCaptureSelector());
                audioCaptureDevice = devices?.FirstOrDefault();
            }
            else
            {
                var devices = await DeviceInformation.FindAllAsync(MediaDevice.GetAudioCaptureSelector());
                audioCaptureDevice = devices?.FirstOrDefault(d => d.Id == audioId);
            }

            // When no device matched, CurrentAudioId becomes an empty string rather than null.
            CurrentAudioId = audioCaptureDevice?.Id ?? "";
            if (audioCaptureDevice != null)
            {
                mediaCapture = new MediaCapture();
                MediaCaptureInitializationSettings settings = new()
                {
                    SharingMode = MediaCaptureSharingMode.ExclusiveControl,
                    StreamingCaptureMode = StreamingCaptureMode.Audio,
                    AudioDeviceId = audioCaptureDevice.Id
                };
                await mediaCapture.InitializeAsync(settings);

                // using MediaCapture
                CurrentAudio = new AudioInfo()
                {
                    AudioId = audioCaptureDevice.Id,
                    AudioName = audioCaptureDevice.Name,
                    AudioVolume = (int)Math.Round(mediaCapture.AudioDeviceController.VolumePercent),
                    IsMuted = mediaCapture.AudioDeviceController.Muted
                };

                AudioChanged?.Invoke(this, CurrentAudio);

                // VolumePercent is a float, so it is rounded; for example, 42.6 is reported as 43.
                int volume = (int)Math.Round(mediaCapture.AudioDeviceController.VolumePercent);
                AudioVolumeChanged?.Invoke(this, volume);
            }
            else
            {
                // A null CurrentAudio makes each poll skip its checks.
                CurrentAudio = null;
                AudioChanged?.Invoke(this, null);
            }
        }

        private void Timer_Tick(object? sender, EventArgs? e)
        {
            try
            {
                if (CurrentAudio != null && mediaCapture != null && mediaCapture.AudioDeviceController != null)
                {
                    int newVolume = (int)Math.Round(mediaCapture.AudioDeviceController.VolumePercent);
                    bool newMuted = mediaCapture.AudioDeviceController.Muted;

                    // A change in mute alone also raises AudioVolumeChanged, with the unchanged
                    // volume.
                    if (newVolume != CurrentAudio.AudioVolume ||
                        newMuted != CurrentAudio.IsMuted)
                    {
                        // The stored state and the event are both updated on the main window's
                        // dispatcher, so handlers run on the UI thread.
                        App.MainWindow.DispatcherQueue.TryEnqueue(() =>
                        {
                            CurrentAudio.AudioVolume = newVolume;
                            CurrentAudio.IsMuted = newMuted;
                            AudioVolumeChanged?.Invoke(this, newVolume);
                        });
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public void SetAudioVolume(int volume)
        {
            if (mediaCapture != null && mediaCapture.AudioDeviceController != null)
            {
                // CurrentAudio is not updated here, so the next poll sees the difference and also
                // raises AudioVolumeChanged. The read-back value is truncated, not rounded, so
                // 49.9 is reported as 49.
                mediaCapture.AudioDeviceController.VolumePercent = volume;
                CameraServiceAudioVolumeChanged?.Invoke(this, (mediaCapture.AudioDeviceController.Muted, (int)mediaCapture.AudioDeviceController.VolumePercent));
            }
        }

        public void SetAudioMute(bool isMuted)
        {
            if (mediaCapture != null && mediaCapture.AudioDeviceController != null)
            {
                mediaCapture.AudioDeviceController.Muted = isMuted;
                CameraServiceAudioVolumeChanged?.Invoke(this, (mediaCapture.AudioDeviceController.Muted, (int)mediaCapture.AudioDeviceController.VolumePercent));
            }
        }
    }
}
