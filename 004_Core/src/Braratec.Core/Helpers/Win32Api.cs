using System.Runtime.InteropServices;

namespace Braratec.Core.Helpers;

public static class Win32Api
{
    [DllImport("user32.dll")]
    public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
}
