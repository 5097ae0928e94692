/*
 * A self-hiding notice that starts collapsed. ShowToast shows the success or error icon, makes the
 * control visible and sets its text. When the text is null or empty, it falls back to the view
 * model's 保存成功 string. A DispatcherTimer collapses the control two seconds after the latest call.
 */
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.ViewModels;

namespace Braratec.Views
{
    public sealed partial class Toast : UserControl
    {
        DispatcherTimer DispatcherTimer;
        public Toast()
        {
            this.InitializeComponent();
            Visibility = Visibility.Collapsed;
            this.DataContext = Ioc.Default.GetService<LanguageViewModel>();
        }
        void InitTimer()
        {

            // Stopping the old timer keeps a previous toast's pending Tick from hiding this one
            // early. Each call builds a fresh timer, so the two-second count restarts.
            if (DispatcherTimer != null)
                DispatcherTimer?.Stop();
            DispatcherTimer = new DispatcherTimer();
            DispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            DispatcherTimer.Tick += (s, e) =>
            {
                Visibility = Visibility.Collapsed;
                // Stopping the timer makes it fire once per show instead of collapsing the control
                // every two seconds.
                DispatcherTimer.Stop();
            };
            Visibility = Visibility.Visible;
            DispatcherTimer.Start();
        }
        public void ShowToast(string text = "", bool iserror = false)
        {
            if (iserror)
            {
                successImage.Visibility = Visibility.Collapsed;
                errorImage.Visibility = Visibility.Visible;
            }
            else
            {
                successImage.Visibility = Visibility.Visible;
                errorImage.Visibility = Visibility.Collapsed;
            }
            InitTimer();
            if (!string.IsNullOrEmpty(text))
                this.text.Text = text;
            else
                this.text.Text = Ioc.Default.GetService<LanguageViewModel>().保存成功;

        }
    }
}
