using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace Braratec.Views
{
    public sealed partial class TimeLapsePhotoControl : UserControl
    {
        private Action<(bool isContinue,int count)> resultAction;
        public TimeLapsePhotoControl(Action<(bool isContinue, int count)> resultAction)
        {
            this.InitializeComponent();
            this.resultAction = resultAction;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((false,0));
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true, 3));
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true, 5));
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            resultAction?.Invoke((true,10));
        }
    }
}
