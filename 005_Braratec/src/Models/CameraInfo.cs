/*
 * Holds one camera's identity, settings and list of resolutions as bindable properties, and pushes
 * each change of the chosen resolution outward: setting CurrentResolution stores the value, writes
 * it into the shared CameraIni model and saves it, asks the camera service to switch encoding,
 * then raises OnCameraCurrentResolutionChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;

using Braratec.Core.Interfaces;
using Braratec.Core.Models;

using System;
using System.Collections.ObjectModel;

using Windows.Devices.Enumeration;
using Windows.Services.Cortana;

namespace Braratec.Models;

public partial class CameraInfo : ObservableObject
{


    [ObservableProperty] private string cameraId;
    [ObservableProperty] private string cameraName;
    [ObservableProperty] private CameraSettings cameraSettings;
    private ResolutionInfo currentResolution;

    [ObservableProperty] private ObservableCollection<ResolutionInfo> resolutions = new();

    public ResolutionInfo CurrentResolution
    {
        get => currentResolution;
        set
        {
            SetProperty(ref currentResolution, value);
            // SetProperty's result is ignored, so assigning the same resolution again still saves
            // the ini and switches the camera again.
            CurrentResolutionChanged(value);
            OnCameraCurrentResolutionChanged?.Invoke(this, EventArgs.Empty);

        }
    }

    private void CurrentResolutionChanged(ResolutionInfo value)
    {
        CameraIni model = Ioc.Default.GetService<CameraIni>();
        if (value == null)
        {
            // With no resolution the stored ratio is cleared and the camera is not asked to
            // switch, but the empty value is still saved.
            model.ResolutionRatio = string.Empty;
        }
        else
        {
            model.ResolutionRatio = value.ResolutionValue;
            Ioc.Default.GetService<ICameraService>().SwitchResolution(value.VideoEncodingProperties);
        }
        model.Save();
    }

    public event EventHandler OnCameraCurrentResolutionChanged;

    public override string ToString()
    {
        return cameraName;
    }
}
