using Braratec.Core.Extensions;
using Braratec.Core.Models;

namespace Braratec.Tests;

public class LogExtensionTests
{
    [Fact]
    public void LogErrorSwallowsAFailingLogFolderAndLogWritesTheLineOnceItCan()
    {
        var evdevex = Path.Combine(TestEnvironment.Home, ".config", "evdevex");
        if (!Directory.Exists(evdevex))
        {
            // The log is opened at its first line (another test may have written one already):
            // until then a file where its folder must go makes LogHelper throw, and LogError must swallow it.
            File.WriteAllText(evdevex, "a file where the log folder must go");
            new InvalidOperationException("first").LogError();
            File.Delete(evdevex);
        }
        LogExtension.Log("camera failed to start", LogType.Warning);

        var logFile = Assert.Single(Directory.GetFiles(Path.Combine(evdevex, "Braratec", "Logs"), "*.log"));
        using var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.Matches(@"\[WRN\] camera failed to start", reader.ReadToEnd());
    }
}
