/*
 * Loads UI strings from a XAML resource dictionary picked by the language service's current value,
 * either merging it into a window or looking up one key. Both methods resolve ILanguageService
 * from the default Ioc container on every call and build the pack URI Languages/{lang}.xaml in the
 * Braratec.Controls assembly, so a language change applies on the next call.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Shared.Interfaces;
using System;
using System.Windows;

namespace Braratec.Controls
{
    public class LangHelper
    {
        public static void InitLang(Window window)
        {
            var lang = Ioc.Default.GetService<ILanguageService>().GetLanguage().ToString();
            string path = $"pack://application:,,,/Braratec.Controls;component/Languages/{lang}.xaml";
            var language = new Uri(path, UriKind.Absolute);
            // Clearing first keeps repeated calls from stacking dictionaries, but it also drops
            // any other merged dictionaries the window held.
            window.Resources.MergedDictionaries.Clear();
            ResourceDictionary dictionary = new ResourceDictionary { Source = language };
            window.Resources.MergedDictionaries.Add(dictionary);
        }

        public static string GetText(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return key;
            }
            var lang = Ioc.Default.GetService<ILanguageService>().GetLanguage().ToString();
            // A fresh dictionary is loaded on every lookup; nothing is cached.
            ResourceDictionary dictionary = new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/Braratec.Controls;component/Languages/{lang}.xaml", UriKind.Absolute)
            };

            // 检查字典中是否存在指定的键
            if (dictionary.Contains(key))
            {
                // 获取并返回对应的字符串
                var resource = dictionary[key] as string;
                if (resource !=null)
                {
                    return resource;
                }
            }
            // A missing key or a non-string value falls back to the key itself, so the key doubles
            // as default text.
            return key;
        }
    }
}
