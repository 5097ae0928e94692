namespace Braratec.Core.Helpers;

/// <summary>
/// 本公司的相机（按设备 Id 中的 VID/PID 识别）
/// </summary>
public static class EvdevexDevices
{
    private static readonly string[] Ids = ["vid_1bcf&pid_2289"];

    public static bool IsEvdevexDevice(string cameraId)
    {
        return !string.IsNullOrEmpty(cameraId) && Ids.Any(id => cameraId.Contains(id, StringComparison.OrdinalIgnoreCase));
    }
}
