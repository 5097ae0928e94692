/*
 * Makes one window owned by another by writing the GWLP_HWNDPARENT slot through Win32, choosing
 * SetWindowLongPtr or SetWindowLong by process bitness.
 */
using System;
using System.Runtime.InteropServices;

namespace Braratec.Shared.Helpers
{
    public class OwnerHelper
    {
        /// <summary>
        /// Win32 index whose slot holds the owner handle of a top-level window.
        /// </summary>
        const int GWLP_HWNDPARENT = -8;

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLong32(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr")]
        static extern IntPtr SetWindowLongPtr64(IntPtr hWnd, int nIndex, IntPtr dwNewLong);
        public static void SetOwner(IntPtr child, IntPtr hwnd)
        {
            try
            {
                // Failures from the native call are swallowed, so the window simply stays unowned.
                SetWindowLongPtr(child, GWLP_HWNDPARENT, hwnd);
            }
            catch
            {

            }
        }
        private static IntPtr SetWindowLongPtr(IntPtr hWnd, int nIndex, IntPtr dwNewLong)
        {
            // A pointer size of 8 means a 64-bit process. In a 32-bit process the handle fits in
            // an int, so ToInt32 loses nothing.
            if (IntPtr.Size == 8)
                return SetWindowLongPtr64(hWnd, nIndex, dwNewLong);
            else
                return new IntPtr(SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()));
        }
    }
}
