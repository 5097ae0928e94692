using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Braratec.ViewModels;
using System;

namespace Braratec.Views
{
    public sealed partial class SettingControl : UserControl
    {
        bool cameraSelectionInitialized;
        bool resolutionSelectionInitialized;
        bool languageSelectionInitialized;
        public event EventHandler AboutClicked;
        public SettingControl()
        {
           
            this.InitializeComponent();
        }
        public void CloseAllTip()
        {
            tip.Visibility = Visibility.Collapsed;
            tip1.Visibility = Visibility.Collapsed;
            tip2.Visibility = Visibility.Collapsed;
        }
        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutClicked?.Invoke(this, EventArgs.Empty);
        }

        private void Grid_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            CloseAllTip();
        }

        private void Tip_PointerPressed(object sender, PointerRoutedEventArgs e)
        {
            e.Handled = true;
        }
        private void OpenCameraList_Click(object sender, RoutedEventArgs e)
        {
            tip.Visibility = Visibility.Visible;
        }

        private void OpenResolutionList_Click(object sender, RoutedEventArgs e)
        {
            tip1.Visibility = Visibility.Visible;
        }

        private void OpenLanguageList_Click(object sender, RoutedEventArgs e)
        {
            tip2.Visibility = Visibility.Visible;
        }

        private void tiplistbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cameraSelectionInitialized) CloseAllTip();

            cameraSelectionInitialized = true;
        }

        private void tiplistbox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (resolutionSelectionInitialized) CloseAllTip();

            resolutionSelectionInitialized = true;
        }

        private void tiplistbox2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (languageSelectionInitialized) CloseAllTip();

            languageSelectionInitialized = true;
        }
    }
}
