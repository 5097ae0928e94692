/*
 * An about panel that binds to its own new AboutViewModel, hands closing back to the host through
 * a callback, and opens a web page from its hyperlink button, logging any launch failure.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Braratec.Core.Extensions;
using Braratec.ViewModels;
using System.Diagnostics;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml;

namespace Braratec.Views
{
    public sealed partial class AboutControl : UserControl
    {
        Action<bool>? resultAction;

        public AboutControl(Action<bool> resultAction)
        {
            InitializeComponent();
            DataContext = new AboutViewModel();
            this.resultAction = resultAction;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The host decides how to dismiss the panel; this only ever reports true.
            resultAction?.Invoke(true);
        }

        private void HyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the operating system open the address in the default
                // browser.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://www.dalretec.com.cn",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                ex.LogError();
            }
        }
    }
}
