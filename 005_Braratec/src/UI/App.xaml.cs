using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core.Helpers;
using Braratec.Core.Interfaces;
using Braratec.Core.Models;
using Braratec.Services;
using Braratec.Shared.Models;
using Braratec.Views;
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Windows.ApplicationModel.DynamicDependency;
using Microsoft.Windows.ApplicationModel.WindowsAppRuntime;
using Microsoft.UI.Xaml;
using Microsoft.Windows.AppNotifications;
using Braratec.Core.Extensions;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace Braratec;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
    private Window _window;
    private SplashWindow _splashWindow;
    private static Mutex _singleInstanceMutex;
    private const string MutexName = "2625e23b-0fd4-4d2e-bc46-836c025d20f7";

    public static Window MainWindow { get; private set; }

    bool isFirstInstance = true;
    /// <summary>
    /// Initializes the singleton application object. This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        this.InitializeComponent();

        // Only the first process to create this named mutex owns it and gets isFirstInstance true;
        // later instances exit before any service setup.
        _singleInstanceMutex = new Mutex(true, MutexName, out isFirstInstance);
        if (!isFirstInstance)
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
            return;
        }

        AppDomain.CurrentDomain.ProcessExit += (_, __) =>
        {
            // ReleaseMutex throws when the calling thread does not own the mutex; the empty catch
            // lets Dispose still run.
            try { _singleInstanceMutex?.ReleaseMutex(); } catch { }
            _singleInstanceMutex?.Dispose();
        };

        // Registered before the services below so exceptions thrown during their setup are logged.
        GlobalExceptionHandler.Init(this);

        IocProvider.Instance.Initialize();
        Braratec.Transfer.Program.InitResource();

        Ioc.Default.GetService<IAudioService>().Init();
        Ioc.Default.GetService<CameraIni>().Load();

        AudioHelper.Init();
        CountdownAudioHelper.Init();
        BackgroundMusicHelper.Init();
        RecordStartAudioHelper.Init();

        Ioc.Default.GetService<AppIni>().Load();

        this.UnhandledException += App_UnhandledException;
    }

    /// <summary>
    /// Invoked when the application is launched.
    /// </summary>
    /// <param name="args">Details about the launch request and process.</param>
    protected override async void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
    {
        // Repeats the constructor's check so a second instance never creates windows.
        if (!isFirstInstance)
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
            return;
        }

        // The splash is closed in finally even if creating or activating the main window throws.
        try
        {
            if (_window == null)
                _window = new MainWindow(); // 先建主窗口（冷启动）

            // Set before the delays so code running while the splash shows can reach
            // App.MainWindow.
            MainWindow = _window;           // 给 App.MainWindow 赋值，避免 App.xaml.cs 里取不到

            if (_splashWindow == null)
                _splashWindow = new SplashWindow();

            // 可选：略微停顿一帧再显示 Splash，避免撞图初始化
            await Task.Delay(300);

            // 1) 先显示 Splash（非 FullScreen）
            _splashWindow.Activate();

            // 2) 让 Splash 停留 3000ms（可调）
            await Task.Delay(3000);

            // 3) 激活主窗口（它将自行进入 FullScreen）
            _window.Activate();

            // 4) 再稍等一下确保主窗口绘制出来，然后关 Splash
            await Task.Delay(200);
        }
        finally
        {
            // On the normal path this runs about 3.5 s after launch (300 + 3000 + 200 ms).
            try { _splashWindow?.Close(); } catch { }
            _splashWindow = null;
        }

        // 这里不要再次 Activate 主窗口
    }

    private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
    {
        // Marking it handled keeps the app running after an unhandled UI-thread exception.
        e.Handled = true;
    }
}
