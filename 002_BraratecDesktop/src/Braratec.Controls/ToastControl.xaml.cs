/*
 * Shows a short message that hides itself two seconds after the most recent ShowToast call. Each
 * call throws away the running timer and starts a new one, so quick repeated calls restart the
 * countdown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braratec.Controls
{
    public partial class ToastControl
    {
        private DispatcherTimer DispatcherTimer;
        public ToastControl() 
        {
            InitializeComponent();
            this.Visibility = Visibility.Hidden;
        }

        private void InitTimer()
        {
            // Stopping the old timer keeps its Tick from hiding the newly shown toast early.
            if (DispatcherTimer != null)
            {
                DispatcherTimer?.Stop();
            }
            DispatcherTimer = new DispatcherTimer();
            DispatcherTimer.Interval = TimeSpan.FromSeconds(2);
            DispatcherTimer.Tick += (object s, EventArgs e) => {
                this.Visibility = Visibility.Hidden;
                DispatcherTimer.Stop();
            };
            this.Visibility = Visibility.Visible;
            DispatcherTimer.Start();
        }
        public void ShowToast(string text = "",string type="0")
        {
            InitTimer();
            // The type string is stored in the image's Uid; it is "0" when no type is passed.
            this.img.Uid = type;
            if (!string.IsNullOrEmpty(text))
            {
                this.tip.Text = text;
                return;
            }
            // Empty text falls back to the localized save-success message.
            this.tip.Text = LangHelper.GetText("保存成功");
        }
    }
}
