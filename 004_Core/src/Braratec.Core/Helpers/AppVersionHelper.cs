using System.Reflection;

namespace Braratec.Core.Helpers;

public static class AppVersionHelper
{
    /// <summary>
    /// 程序（入口程序集）的版本
    /// </summary>
    public static Version GetEntryAssemblyVersion()
    {
        return Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0, 0);
    }
}
