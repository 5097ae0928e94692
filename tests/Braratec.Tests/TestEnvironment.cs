using System.Runtime.CompilerServices;

namespace Braratec.Tests;

/// <summary>
/// Points the user's folders (HOME, the application-data and desktop folders) at a temp folder
/// before any test touches them, so settings, logs and photos never land in the real ones.
/// </summary>
internal static class TestEnvironment
{
    public static string Home { get; private set; }

    [ModuleInitializer]
    internal static void Initialize()
    {
        Home = Path.Combine(Path.GetTempPath(), "braratec-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(Path.Combine(Home, ".config"));
        Directory.CreateDirectory(Path.Combine(Home, "Desktop"));
        Environment.SetEnvironmentVariable("HOME", Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, ".local", "share"));
        Environment.SetEnvironmentVariable("APPDATA", Path.Combine(Home, ".config"));
    }
}
