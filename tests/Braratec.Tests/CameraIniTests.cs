using Braratec.Core.Models;

namespace Braratec.Tests;

public class CameraIniTests
{
    [Fact]
    public void SavedSettingsAreLoadedBack()
    {
        new CameraIni
        {
            CameraId = "usb#vid_1bcf&pid_2289", ResolutionRatio = "1920x1080 30FPS MJPG", Brightness = -12.5, Horizontal = -1,
            WhiteBalance = WhiteBalanceType.Hot, AutoFocus = false, BraratecType = BraratecType.Record, OpenWarningTone = false,
            WriteColorText = "#FF00FF00", UpdateUrl = "http://127.0.0.1:1/update.json"
        }.Save();

        var loaded = new CameraIni();
        loaded.Load();

        Assert.Equal(("usb#vid_1bcf&pid_2289", "1920x1080 30FPS MJPG", -12.5, -1), (loaded.CameraId, loaded.ResolutionRatio, loaded.Brightness, loaded.Horizontal));
        Assert.Equal((WhiteBalanceType.Hot, false, BraratecType.Record, false), (loaded.WhiteBalance, loaded.AutoFocus, loaded.BraratecType, loaded.OpenWarningTone));
        Assert.Equal(("#FF00FF00", "http://127.0.0.1:1/update.json"), (loaded.WriteColorText, loaded.UpdateUrl));
        Assert.Null(loaded.Contrast);
    }

    [Fact]
    public void ReSetRestoresTheCameraDefaultsAndKeepsTheRest()
    {
        var ini = new CameraIni { CameraId = "new camera", ResolutionRatio = "640x480", Angle = 270, Exposure = 3, Vertical = -1, WhiteBalance = WhiteBalanceType.Cold, AutoFocus = true, ShowGridLine = true };
        ini.Save();

        ini.ReSet();

        var loaded = new CameraIni();
        loaded.Load();
        foreach (var reset in new[] { ini, loaded })
        {
            Assert.Equal((string.Empty, null, null, null, WhiteBalanceType.Normal, null), (reset.ResolutionRatio, reset.Angle, reset.Exposure, reset.Vertical, reset.WhiteBalance, reset.AutoFocus));
            Assert.Equal(("new camera", true), (reset.CameraId, reset.ShowGridLine));
        }
    }
}
