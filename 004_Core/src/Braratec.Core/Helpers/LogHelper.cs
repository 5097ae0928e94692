/*
 * Configures the global Serilog logger lazily on first use and offers static wrappers for each log
 * level. Every wrapper checks _initialized and, if it is unset, calls Initialize. Initialize
 * builds a size- and day-rolling file sink in a Logs folder under the user's ApplicationData
 * directory and assigns Log.Logger. Shutdown writes a final entry, then flushes and closes the
 * logger.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Events;

namespace Braratec.Core.Helpers;

public class LogHelper
{
    private static bool _initialized;

    /// <summary>
    /// The type-level lock together with the _initialized recheck means that concurrent first calls
    /// build the logger only once.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static void Initialize(
        LogEventLevel minimumLevel = LogEventLevel.Verbose,
        int rollingSizeMB = 10,
        int retainedFileCountLimit = 10,
        bool writeJson = false)
    {
        if (_initialized) return;

        var baseDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "evdevex", "Braratec", "Logs");
        Directory.CreateDirectory(baseDir);

        // Daily rolling inserts the date before the extension, and rollOnFileSizeLimit adds a
        // numbered suffix once a file reaches the limit. With the default rollingSizeMB of 10,
        // that limit is 10 × 1024 × 1024 = 10,485,760 bytes, and values of zero or below are
        // clamped to 1 MB.
        var filePath = Path.Combine(baseDir, ".log"); // 滚动会自动加日期

        // 限制单文件大小 10MB（可调）
        var fileSizeLimitBytes = Math.Max(1, rollingSizeMB) * 1024 * 1024;

        // Initialize is only ever called with its defaults, so the Verbose minimum passes every
        // event, text output is used, and 10 files are kept.
        var lc = new LoggerConfiguration()
            .MinimumLevel.Is(minimumLevel)
            .Enrich.FromLogContext();

        // 可选输出为 JSON（结构化，方便后续导入分析）；否则用文本
        if (writeJson)
        {
            lc = lc.WriteTo.File(
                formatter: new Serilog.Formatting.Compact.CompactJsonFormatter(),
                path: filePath,
                restrictedToMinimumLevel: minimumLevel,
                fileSizeLimitBytes: fileSizeLimitBytes,
                rollingInterval: RollingInterval.Day,      // 每天一个文件
                rollOnFileSizeLimit: true,                 // 超出大小也滚动
                buffered: false,                           // 实时落盘；高吞吐可设 true
                shared: true,                              // 多进程共享写入
                retainedFileCountLimit: retainedFileCountLimit);
        }
        else
        {
            lc = lc.WriteTo.File(
                path: filePath,
                restrictedToMinimumLevel: minimumLevel,
                outputTemplate: "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                fileSizeLimitBytes: fileSizeLimitBytes,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                buffered: false,
                shared: true,
                retainedFileCountLimit: retainedFileCountLimit);
        }

        // Replaces the process-wide static logger, which every Log call in this class then uses.
        Log.Logger = lc.CreateLogger();
        // _initialized is set only after the logger has been assigned, so a failure earlier in
        // this method leaves initialization to be retried on the next call.
        _initialized = true;
    }
    /// <summary>
    /// Exceptions during closing are swallowed. _initialized stays true, so later wrapper calls do
    /// not build a new logger.
    /// </summary>
    public static void Shutdown()
    {
        try
        {
            Log.Information("日志关闭");
            Log.CloseAndFlush(); // 必须调用，确保文件写入落盘
        }
        catch
        {
        }
    }

    // 简单封装（和原有调用兼容）
    public static void Debug(string message)
    {
        EnsureInitAndLog(LogEventLevel.Debug, message);
    }

    public static void Info(string message)
    {
        EnsureInitAndLog(LogEventLevel.Information, message);
    }

    public static void Warn(string message)
    {
        EnsureInitAndLog(LogEventLevel.Warning, message);
    }

    public static void Error(string message)
    {
        EnsureInitAndLog(LogEventLevel.Error, message);
    }

    public static void Fatal(string message)
    {
        EnsureInitAndLog(LogEventLevel.Fatal, message);
    }

    /// <summary>
    /// A null or whitespace message is replaced by a fixed text, and the exception is still
    /// attached.
    /// </summary>
    public static void Error(Exception ex, string message = null)
    {
        if (!_initialized) Initialize();
        if (string.IsNullOrWhiteSpace(message))
            Log.Logger.Error(ex, "Error exception");
        else
            Log.Logger.Error(ex, "{Message}", message);
    }

    /// <summary>
    /// The message is passed as a property value rather than as the template, so braces inside it
    /// are not parsed as placeholders.
    /// </summary>
    private static void EnsureInitAndLog(LogEventLevel level, string message)
    {
        if (!_initialized) Initialize();
        switch (level)
        {
            case LogEventLevel.Verbose: Log.Logger.Verbose("{Message}", message); break;
            case LogEventLevel.Debug: Log.Logger.Debug("{Message}", message); break;
            case LogEventLevel.Information: Log.Logger.Information("{Message}", message); break;
            case LogEventLevel.Warning: Log.Logger.Warning("{Message}", message); break;
            case LogEventLevel.Error: Log.Logger.Error("{Message}", message); break;
            case LogEventLevel.Fatal: Log.Logger.Fatal("{Message}", message); break;
            // Reached only by level values outside the listed cases.
            default: Log.Information("{Message}", message); break;
        }
    }
}
