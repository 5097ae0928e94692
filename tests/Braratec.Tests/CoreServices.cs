using System.Runtime.CompilerServices;
using Braratec.Core.Models;
using Braratec.Shared;
using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Braratec.Tests;

/// <summary>
/// Configures Ioc.Default once for the test process, as the app's IocProvider does:
/// the ILanguageService that LanguageExtension reads and the CameraIni that UpdateHelper reads.
/// </summary>
internal static class CoreServices
{
    public static readonly CameraIni CameraIni = new();

    /// <summary>The current language's texts (English); a key it lacks has no text.</summary>
    public static readonly Dictionary<string, string> English = new()
    {
        ["拍照"] = "Photo",
        ["随机播放"] = "Shuffle",
        ["分钟"] = " min",
        ["永不关闭"] = "Never",
        ["添加对比内容"] = "Add content to compare",
    };

    [ModuleInitializer]
    internal static void Initialize() => Ioc.Default.ConfigureServices(new Provider());

    private sealed class Provider : IServiceProvider
    {
        private readonly ILanguageService _language = new EnglishLanguageService();

        public object GetService(Type serviceType) =>
            serviceType == typeof(ILanguageService) ? _language : serviceType == typeof(CameraIni) ? CameraIni : null;
    }

    /// <summary>Minimal ILanguageService as test input (the app's LanguageService needs the app's renamed LanguageType).</summary>
    private sealed class EnglishLanguageService : ILanguageService
    {
        public event EventHandler LanguageChanged { add { } remove { } }
        public LanguageType GetLanguage() => LanguageType.en;
        public string GetText(string key) => English.GetValueOrDefault(key);
        public void SetLanguage(LanguageType languageType) => throw new NotSupportedException();
        public Dictionary<LanguageType, string> GetAllLanguage() => throw new NotSupportedException();
    }
}
