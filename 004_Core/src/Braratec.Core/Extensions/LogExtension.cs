using Braratec.Core.Helpers;
using Braratec.Core.Models;

namespace Braratec.Core.Extensions;

/// <summary>
/// 日志扩展：写入 LogHelper 的日志文件
/// </summary>
public static class LogExtension
{
    // 正在写日志（同一线程）：首次异常处理里写日志时再出异常不再重入
    [ThreadStatic]
    private static bool _writing;

    public static void Log(this string message, LogType type)
    {
        Write(() =>
        {
            switch (type)
            {
                case LogType.Debug: LogHelper.Debug(message); break;
                case LogType.Warning: LogHelper.Warn(message); break;
                case LogType.Error: LogHelper.Error(message); break;
                default: LogHelper.Info(message); break;
            }
        });
    }

    public static void LogError(this Exception ex)
    {
        Write(() => LogHelper.Error(ex));
    }

    /// <summary>
    /// 写日志从不抛出：它也在 AppDomain.FirstChanceException 里运行
    /// </summary>
    private static void Write(Action write)
    {
        if (_writing) return;
        _writing = true;
        try
        {
            write();
        }
        catch
        {
            // ignored
        }
        finally
        {
            _writing = false;
        }
    }
}
