/*
 * Routes process-wide exceptions to the log by having Init attach three static handlers, for
 * AppDomain unhandled exceptions, first-chance exceptions and unobserved task exceptions, each of
 * which passes the exception to LogExtension. Each call to Init adds the handlers again, so
 * logging repeats per call.
 */
using Braratec.Core.Extensions;
using Braratec.Core.Models;
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

namespace Braratec;

using Microsoft.UI.Xaml;
using System;
using System.Threading.Tasks;

public static class GlobalExceptionHandler
{
    public static void Init(Application app)
    {
        // A null app returns before any handler is attached.
        if (app == null) return;

        // 未处理异常（非 UI 线程也能捕获）
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // 首次触发的异常（很多隐藏异常能在这里“先看到”）
        AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;

        // Task 未观察异常
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
    }

    private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        LogExtension.Log(e.ExceptionObject.ToString(),LogType.Error);
    }

    /// <summary>
    /// This runs for every thrown exception, even ones caught later, so handled exceptions are
    /// logged too.
    /// </summary>
    private static void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
    {
        // 常见 WinUI 根问题在这里能看到：
        // - XamlParseException（XAML 解析失败，如 'A' 不匹配 'TextBlock'）
        // - InvalidOperationException（跨线程访问 UI、暂留对象期间修改依赖属性等）
        // - COMException（WinRT/原生失败码如 0x80004004 等）
        LogExtension.LogError(e.Exception);
    }

    private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
    {
        LogExtension.LogError(e.Exception);
        // Marking the exception observed tells the task scheduler it has been handled.
        e.SetObserved();
    }
}
