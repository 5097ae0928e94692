/*
 * Offers a choice of timer delay and reports it through the callback given to the constructor.
 * Cancel sends (false, 0), and the three buttons send (true, 3), (true, 5) or (true, 10).
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Braratec.Views
{
    public sealed partial class TimeLapsePhotoControl : UserControl
    {
        /// <summary>
        /// The callback may be null, in which case clicks do nothing. The control never hides
        /// itself, so the callback's owner has to dismiss it.
        /// </summary>
        private Action<(bool isContinue,int count)> resultAction;
        public TimeLapsePhotoControl(Action<(bool isContinue, int count)> resultAction)
        {
            this.InitializeComponent();
            this.resultAction = resultAction;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((false,0));
        }

        private void ThreeSeconds_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true, 3));
        }

        private void FiveSeconds_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true, 5));
        }

        private void TenSeconds_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true,10));
        }
    }
}
