using System;
using System.Windows;
using Braratec.Shared;
using Braratec.Shared.Interfaces;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Braratec.Transfer.Helper
{
    /// <summary>
    /// Braratec.Transfer 的多语言字符串：Resources/Languages/{语言}.xaml，键为中文原文
    /// </summary>
    public static class LanguageHelper
    {
        private static ResourceDictionary resourceDictionary;

        /// <summary>
        /// 当前语言的字典（未设置时按 ILanguageService 的当前语言加载）
        /// </summary>
        public static ResourceDictionary ResourceDictionary
        {
            get
            {
                if (resourceDictionary == null)
                {
                    SetLanguage(Ioc.Default.GetService<ILanguageService>()?.GetLanguage() ?? LanguageType.zh);
                }
                return resourceDictionary;
            }
        }

        public static void SetLanguage(LanguageType language)
        {
            resourceDictionary = new ResourceDictionary
            {
                Source = new Uri($"pack://application:,,,/Braratec.Transfer;component/Resources/Languages/{language}.xaml", UriKind.Absolute)
            };
        }

        public static string LanguageValue(string key)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return key;
            }
            var dictionary = ResourceDictionary;
            if (dictionary.Contains(key) && dictionary[key] is string text)
            {
                return text;
            }
            return key;
        }
    }
}
