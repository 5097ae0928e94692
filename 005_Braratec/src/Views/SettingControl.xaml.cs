/*
 * Code-behind for a settings panel with three pop-up lists (camera, resolution and language), each
 * opened by its own button, which makes the matching tip visible. CloseAllTip collapses all three
 * tips at once. It runs when the grid is pressed and when a list's selection changes after its
 * first change. Tip_PointerPressed marks presses handled so they don't bubble up to outer
 * handlers. The about button only raises AboutClicked, leaving the response to whoever subscribes.
 */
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
        /// <summary>
        /// A list's first SelectionChanged only sets its flag. Each later change closes every tip,
        /// so the initial selection doesn't collapse anything.
        /// </summary>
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
            cameraTip.Visibility = Visibility.Collapsed;
            resolutionTip.Visibility = Visibility.Collapsed;
            languageTip.Visibility = Visibility.Collapsed;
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
            // Marking the press handled stops it from bubbling to an enclosing PointerPressed
            // handler such as Grid_PointerPressed, which would otherwise collapse the tip that was
            // just pressed.
            e.Handled = true;
        }
        private void OpenCameraList_Click(object sender, RoutedEventArgs e)
        {
            cameraTip.Visibility = Visibility.Visible;
        }

        private void OpenResolutionList_Click(object sender, RoutedEventArgs e)
        {
            resolutionTip.Visibility = Visibility.Visible;
        }

        private void OpenLanguageList_Click(object sender, RoutedEventArgs e)
        {
            languageTip.Visibility = Visibility.Visible;
        }

        private void cameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cameraSelectionInitialized) CloseAllTip();

            cameraSelectionInitialized = true;
        }

        private void resolutionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (resolutionSelectionInitialized) CloseAllTip();

            resolutionSelectionInitialized = true;
        }

        private void languageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (languageSelectionInitialized) CloseAllTip();

            languageSelectionInitialized = true;
        }
    }
}
