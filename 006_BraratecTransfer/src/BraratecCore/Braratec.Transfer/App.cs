using System;
using System.Windows;

namespace Braratec.Transfer
{
    class App:Application
    {
        public void Init() { }

        protected override void OnStartup(StartupEventArgs e)
        {
            ResourceDictionary resourceDict = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Braratec.Transfer;component/Resources/CommonDictionary.xaml", UriKind.Absolute)
            };
            Resources.MergedDictionaries.Add(resourceDict);
            base.OnStartup(e);
        }
    }
}
