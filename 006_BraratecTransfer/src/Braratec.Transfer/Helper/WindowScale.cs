/*
 * Works out one shared scale factor by comparing the primary screen size with a 1920x1080
 * reference. The result is exposed as observable ScaleX and ScaleY properties that views can bind
 * to. Both values are set once, when Current is first created.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Braratec.Transfer.Helper
{
    public partial class WindowScale : ObservableObject
    {
        [DllImport("user32.dll")]
        private static extern uint GetDpiForSystem();
        
        [ObservableProperty]
        private double scaleX = 1.0;
        [ObservableProperty]
        private double scaleY = 1.0;

        /// <summary>
        /// This is a singleton, and the private constructor means every consumer reads the same two
        /// values.
        /// </summary>
        public static WindowScale Current { get; } = new WindowScale();

        private WindowScale()
        {
            Initialize();
        }

        private void Initialize()
        {
            double currentScreenWidth = SystemParameters.PrimaryScreenWidth;
            double currentScreenHeight = SystemParameters.PrimaryScreenHeight;

            double originalWidth = 1920;
            double originalHeight = 1080;


            // On a 2560x1440 primary screen, ScaleX and ScaleY both come out to about 1.333.
            ScaleX = currentScreenWidth / originalWidth;
            ScaleY = currentScreenHeight / originalHeight;
        }

        private static uint GetDpiForSystemSafe()
        {
            try
            {
                if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 0, 0))
                {
                    return GetDpiForSystem();
                }
            }
            catch
            {
            }

            // 96 is the Windows baseline DPI, returned when the native call is unavailable or
            // throws.
            return 96;
        }
    }
}
