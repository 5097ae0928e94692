/*
 * Holds observable camera adjustments for UI binding and keeps each one in step with the stored
 * CameraIni and the camera service. Brightness, contrast and hue each have a raw value and a Show*
 * percentage, and setting either one recomputes the other through ToValue and ToPercent using the
 * matching SettingInfo range. Each change to a raw value, white balance, focus or exposure saves
 * CameraIni and forwards the value to ICameraService under a fixed name. Image transform values
 * mostly stay local: the flips and the angle are saved, while scale and translation only raise
 * OnShowReSetChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using System;
using System.Linq;

namespace Braratec.Models
{
    public partial class CameraSettings : ObservableObject
    {
        /// <summary>
        /// Raised with true whenever Scale, TranslateX or TranslateY differs from its identity
        /// value of 1, 0 or 0, and with false once all three are back at those values.
        /// </summary>
        public event EventHandler<bool> OnShowReSetChanged;
        #region 亮度

        [ObservableProperty]
        private double showBrightness;

        /// <summary>
        /// Starts at -999 so that the first real value assigned differs and runs
        /// OnBrightnessChanged, because the generated setter skips its handler when the value is
        /// equal; contrast and hue start the same way.
        /// </summary>
        [ObservableProperty]
        private double brightness = -999;

        [ObservableProperty]
        private SettingInfo brightnessSetting;

        partial void OnShowBrightnessChanged(double value)
        {
            // Converts the slider percentage into the device range, e.g. 50 with Min 0 and Max 255
            // gives 127.5.
            Brightness = ToValue(value, BrightnessSetting.Min, BrightnessSetting.Max);
        }

        partial void OnBrightnessChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Brightness = value;
            ini.Save();
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("Brightness", value);
            // Writes back the rounded percentage, which can trigger OnShowBrightnessChanged once
            // more. Because ToValue and ToPercent invert each other, the exchange settles as soon
            // as the rounded percentage repeats.
            ShowBrightness = ToPercent(value, BrightnessSetting.Min, BrightnessSetting.Max);
        }

        #endregion

        #region 对比度

        [ObservableProperty]
        private double showContrast;

        [ObservableProperty]
        private double contrast = -999;

        [ObservableProperty]
        private SettingInfo contrastSetting;

        partial void OnShowContrastChanged(double value)
        {
            Contrast = ToValue(value, ContrastSetting.Min, ContrastSetting.Max);
        }

        partial void OnContrastChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Contrast = value;
            ini.Save();
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("Contrast", value);
            ShowContrast = ToPercent(value, ContrastSetting.Min, ContrastSetting.Max);
        }

        #endregion

        #region 色调

        [ObservableProperty]
        private double showHue;

        [ObservableProperty]
        private double hue = -999;

        [ObservableProperty]
        private SettingInfo hueSetting;

        partial void OnShowHueChanged(double value)
        {
            Hue = ToValue(value, HueSetting.Min, HueSetting.Max); }

        partial void OnHueChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Hue = value;
            ini.Save();
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("Hue", value);
            ShowHue = ToPercent(value, HueSetting.Min, HueSetting.Max);
        }

        #endregion

        #region 白平衡

        [ObservableProperty]
        private WhiteBalanceType whiteBalance = WhiteBalanceType.Normal;

        [ObservableProperty]
        private SettingInfo whiteBalanceSetting;

        partial void OnWhiteBalanceChanged(WhiteBalanceType value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.WhiteBalance = value;
            ini.Save();//保存
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("WhiteBalance", value);
            // Only the flag matching the new value is set to true; the other two flags are left as
            // they are.
            switch (value)
            {
                case WhiteBalanceType.Cold:
                    Cold = true;
                    break;
                case WhiteBalanceType.Normal:
                    Normal = true;
                    break;
                case WhiteBalanceType.Hot:
                    Hot = true;
                    break;
            }
        }

        #endregion

        #region 聚焦

        private bool focus;

        public bool Focus
        {
            get => focus;
            set
            {
                SetProperty(ref focus, value);
                // Runs on every assignment, even when SetProperty finds the value unchanged, so
                // the ini is saved and the camera is called each time.
                FocusChanged(value);
            }
        }

        private double ToPercent(double value, double min, double max)
        {
            // For example, value 128 in the range 0 to 255 gives 50.196, which rounds to 50. When
            // max equals min and value equals min, the division is 0/0, and the resulting NaN is
            // reported as 0.
            double percent = Math.Round((value - min) / (max - min) * 100);
            return double.IsNaN(percent) ? 0 : percent;
        }

        /// <summary>
        /// Inverse of ToPercent, without rounding: percent 50 in the range 0 to 255 gives 127.5.
        /// </summary>
        private double ToValue(double percent, double min, double max) { return (max - min) / 100 * percent + min; }

        [ObservableProperty]
        private SettingInfo focusSetting;

        private void FocusChanged(bool value)
        {
            //保存本地
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.AutoFocus = value;
            ini.Save();//保存
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("Focus", value);
        }

        #endregion

        #region 放大

        [ObservableProperty]
        private double zoom;

        [ObservableProperty]
        private SettingInfo zoomSetting;

        partial void OnZoomChanged(double value)
        {
            // Zoom is a percentage and Scale a factor, and each sets the other. Zoom 150 gives
            // Scale 1.5, whose handler writes back Zoom 150, an equal value that ends the
            // exchange.
            Scale = value / 100;
        }

        #endregion

        #region 曝光

        [ObservableProperty]
        private double exposure;

        [ObservableProperty]
        private SettingInfo exposureSetting;

        partial void OnExposureChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Exposure = value;
            ini.Save();
            // Exposure is saved and sent as given, with no percentage mapping.
            Ioc.Default.GetService<ICameraService>().SetCameraSetting("Exposure", value);
        }

        #endregion

        #region 图像转换设置

        [ObservableProperty]
        private double scaleX = 1;

        [ObservableProperty]
        private double scaleY = 1;

        [ObservableProperty]
        private double scale = 1;

        [ObservableProperty]
        private double translateX = 0;

        [ObservableProperty]
        private double translateY = 0;

        [ObservableProperty]
        private double angle;
        #endregion

        #region 调试设置

        [ObservableProperty]
        private bool cold = false;

        [ObservableProperty]
        private bool normal = true;

        [ObservableProperty]
        private bool hot = false;
        #endregion

        partial void OnScaleXChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            // Only the sign is stored: a positive ScaleX saves 1, while zero or a negative value
            // saves -1.
            ini.Horizontal =value>0 ? 1 : -1;
            ini.Save();
        }

        partial void OnScaleYChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Vertical =value>0  ? 1 : -1;
            ini.Save();
        }

        partial void OnScaleChanged(double value)
        {
            Zoom=value * 100;
            // Reads the properties rather than value, so the check covers all three transform
            // parts no matter which one changed.
            if (Scale != 1 || TranslateX != 0 || TranslateY != 0)
            {
                OnShowReSetChanged?.Invoke(this, true);
            }
            else
                OnShowReSetChanged?.Invoke(this, false);
        }        
        partial void OnTranslateXChanged(double value)
        {
            if (Scale != 1 || TranslateX != 0 || TranslateY != 0)
            {
                OnShowReSetChanged?.Invoke(this, true);
            }
            else
                OnShowReSetChanged?.Invoke(this, false);
        }partial void OnTranslateYChanged(double value)
        {
            if (Scale != 1 || TranslateX != 0 || TranslateY != 0)
            {
                OnShowReSetChanged?.Invoke(this, true);
            }
            else
                OnShowReSetChanged?.Invoke(this, false);
        }
        partial void OnAngleChanged(double value)
        {
            var ini = Ioc.Default.GetService<CameraIni>();
            ini.Angle = value;
            // Angle is saved locally but not sent to the camera service.
            ini.Save();
        }

    }
}
