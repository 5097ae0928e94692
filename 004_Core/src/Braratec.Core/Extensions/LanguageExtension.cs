using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Braratec.Core.Extensions;

/// <summary>
/// 多语言扩展：当前语言下 key 对应的文本
/// </summary>
public static class LanguageExtension
{
    /// <summary>
    /// 当前语言的翻译，没有时返回 key 本身
    /// </summary>
    public static string Language(this string key)
    {
        return Ioc.Default.GetService<ILanguageService>()?.GetText(key) ?? key;
    }
}
