using Braratec.Core.Models;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;

namespace Braratec.Core.Interfaces;

/// <summary>
/// 相机：预览、分辨率、属性、拍照、录像
/// </summary>
public interface ICameraService
{
    event EventHandler CameraLoaded;
    event EventHandler Failed;

    Task<bool> InitMediaCapture(string cameraId, string audioId = "");
    List<StreamProperties> InitResolutions();
    Task SwitchResolution(IMediaEncodingProperties properties);
    void StartPreview();
    Task StopPreview();
    MediaPlayer GetMediaPlayer();
    Task<string> StartPhotoLowLagAsync(bool iscache = false);
    Task FocusAsync();
    Dictionary<string, SettingInfo> GetCameraDefaultSettings();
    void SetCameraSetting(string settingName, object value);
    Task<string> StartVideoRecordAsync();
    Task<string> StopVideoRecordAsync(bool iscache = false);
}
