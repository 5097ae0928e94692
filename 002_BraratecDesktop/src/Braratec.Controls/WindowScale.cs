/*
 * Exposes one shared instance whose observable ScaleX and ScaleY are computed once, at
 * construction, as the primary screen size in WPF device-independent units divided by a 1920×1080
 * design size. For example, a 2560×1440 reported size gives about 1.333 on both axes.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Braratec.Controls
{
    public partial class WindowScale : ObservableObject
    {

        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();

        /// <summary>
        /// Built once for the type; nothing recomputes the scale if the screen changes later.
        /// </summary>
        public static WindowScale Current { get; } = new WindowScale();
        /// <summary>
        /// The generated ScaleX and ScaleY properties raise change notifications, so Initialize
        /// assigns through them and bindings are updated.
        /// </summary>
        [ObservableProperty]
        double scaleX = 1;
        [ObservableProperty]
        double scaleY = 1;

        private WindowScale()
        {
            Initialize();
        }
        void Initialize()
        {
            double currentWidth = SystemParameters.PrimaryScreenWidth;
            double currentHeight = SystemParameters.PrimaryScreenHeight;

            double designWidth = 1920;
            double designHeight = 1080;

            ScaleX = currentWidth / designWidth;
            ScaleY = currentHeight / designHeight;
        }

        private static uint GetDpiForSystemSafe()
        {
            try
            {
                if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 0, 0))
                    return GetDpiForSystem();
            }
            catch { }
            return 96; // default
        }
    }

}
