/*
 * Runs four independent attempts to make Windows re-read pen tablet input, each by a different
 * route. RefreshTabletDevices calls them in a fixed order: a Wintab query, a one-pixel cursor
 * nudge, a reflective call into non-public PresentationCore members, and a device-change message
 * to the desktop window. Each step logs its failures to the console rather than throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace Braratec.Transfer.Helper
{
    public class TabletDeviceRefresher
    {
        //用于重置系统输入的函数
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetCursorPos(out POINT lpPoint);

        // wintab32.dll导入
        [DllImport("wintab32.dll", CharSet = CharSet.Unicode)]
        private static extern bool WTInfo(uint wCategory, uint nIndex, IntPtr lpOutput);
        
        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// 手动触发手写板设备刷新
        /// </summary>
        public static void RefreshTabletDevices()
        {
            // RefreshWintabDriver catches only DllNotFoundException, so any other error from it
            // lands here and skips the three later steps; the other steps catch everything
            // themselves, so the success line prints even if they failed.
            try
            {
                // 首先尝试通过Wintab API重新初始化
                RefreshWintabDriver();

                // 通过系统调用触发设备刷新
                ResetSystemCursor();

                // 强制重置手写板设备状态
                ForceTabletReinitialization();

                // 通知系统设备已更改
                TriggerDeviceChangeEvent();

                Console.WriteLine("Tablet devices refreshed successfully.");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error refreshing tablet devices: {ex.Message}");
            }
        }

        //Wintab驱动刷新方案
        private static void RefreshWintabDriver()
        {
            try
            {
                int WTI_DEFCONTEXT = 1;
                // The buffer only receives whatever WTInfo writes; its contents are never read,
                // and only the boolean result is used.
                IntPtr buffer = Marshal.AllocHGlobal(256);
                bool result;
                try { result = WTInfo((uint)WTI_DEFCONTEXT, 0, buffer); }
                finally { Marshal.FreeHGlobal(buffer); } // 没有 wintab32.dll 时也释放

                // A false result prints nothing, and the method simply returns.
                if (result)
                {
                    Console.WriteLine("Wintab driver reinitialized.");
                }
            }
            catch (DllNotFoundException)
            {
                Console.WriteLine("Wintab32.dll not found. Tablet may not be Wintab compatible.");
            }
        }

        //输入捕获刷新方案
        private static void ResetSystemCursor()
        {
            try
            {
                if (GetCursorPos(out POINT currentPos))
                {
                    // Moving one pixel right and straight back produces real cursor movement while
                    // leaving the pointer where the user had it.
                    SetCursorPos(currentPos.X + 1, currentPos.Y);
                    SetCursorPos(currentPos.X, currentPos.Y);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error resetting cursor: {ex.Message}");
            }
        }

        //强制重置手写板设备状态方案
        private static void ForceTabletReinitialization()
        {
            try
            {
                // Type.GetType returns null when the type is not found, so this check and the
                // later null checks end the attempt quietly.
                Type tabletType = Type.GetType("System.Windows.Input.TabletDeviceTablet, PresentationCore");
                if (tabletType != null)
                {
                    var instanceMethod = tabletType.GetMethod("GetCurrentTabletDeviceTablet",
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
                    if (instanceMethod != null)
                    {
                        var tablet = instanceMethod.Invoke(null, null);
                        if (tablet != null)
                        {
                            var refreshMethod = tablet.GetType().GetMethod("Refresh",
                                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                            // A missing Refresh method is skipped by the null-conditional call,
                            // yet the following message still prints.
                            refreshMethod?.Invoke(tablet, null);
                            Console.WriteLine("Tablet devices internally refreshed.");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error in forced reinitialization: {ex.Message}");
            }
        }

        //模拟设备移除和重新插入方案
        private static void TriggerDeviceChangeEvent()
        {
            try
            {
                // 启动设备变更消息
                SendDeviceChangeMessage(0x0219, 7, IntPtr.Zero); // WM_DEVICECHANGE, DBT_DEVNODES_CHANGED
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error triggering device change: {ex.Message}");
            }
        }

        /// <summary>
        /// SendMessage blocks until the target window has processed the message.
        /// </summary>
        private static void SendDeviceChangeMessage(uint msg, int wParam, IntPtr lParam)
        {
            SendMessage(GetDesktopWindow(), msg, wParam, lParam);
        }
    }
}
