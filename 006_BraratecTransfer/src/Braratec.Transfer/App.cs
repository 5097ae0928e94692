/*
 * Merges the shared CommonDictionary.xaml resources into the application's merged dictionaries,
 * without starting a message loop.
 */
using System;
using System.Windows;

namespace Braratec.Transfer
{
    class App:Application
    {
        /// <summary>
        /// 不运行 Run()（界面线程的消息循环属于主程序），所以公共资源在这里合并
        /// </summary>
        public void Init()
        {
            ResourceDictionary resourceDict = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Braratec.Transfer;component/Resources/CommonDictionary.xaml", UriKind.Absolute)
            };
            // Added rather than assigned, so dictionaries already merged stay in effect.
            Resources.MergedDictionaries.Add(resourceDict);
        }
    }
}
