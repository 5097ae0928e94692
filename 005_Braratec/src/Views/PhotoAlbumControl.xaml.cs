/*
 * Runs a photo album panel that reports results through two events: CloseClicked when it is
 * closed, and Selected with the path of a chosen image. Load sets a fresh PhotoAlbumViewModel as
 * DataContext, and the preview and confirm actions read that view model's CurrentPhoto, acting
 * only when it names an existing file. A file picker offers png, jpg, jpeg and bmp files from the
 * pictures library and raises Selected for the picked file. Pointer handlers show and hide the tip
 * panel.
 */
using System;
using System.IO;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.Core.Interfaces;
using Braratec.ViewModels;
using WinRT.Interop;

namespace Braratec.Views
{
    public sealed partial class PhotoAlbumControl : UserControl
    {
        /// <summary>
        /// Raised with null event arguments.
        /// </summary>
        public event EventHandler? CloseClicked;

        /// <summary>
        /// Carries the full path of an image whose file existed when it was checked.
        /// </summary>
        public event EventHandler<string>? Selected;

        public PhotoAlbumControl()
        {
            this.InitializeComponent();

        }

        /// <summary>
        /// Select mode collapses photoTool and shows selectTool; with false the visibility is left
        /// as it was. Each call replaces the view model, so earlier state is discarded.
        /// </summary>
        public void Load(bool isselect=false)
        {
            if (isselect)
            {
                photoTool.Visibility=Visibility.Collapsed;
                selectTool.Visibility= Visibility.Visible;
            }

             this.DataContext= new PhotoAlbumViewModel();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, null);
        }

        private void OpenAlbumFolders_Click(object sender, RoutedEventArgs e)
        {
            tip.Visibility= Visibility.Visible;
        }

        private void Grid_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            tip.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Marking the press handled stops it bubbling to the grid, whose handler would otherwise
        /// collapse the tip when it is clicked inside.
        /// </summary>
        private void Tip_PointerPressed(object sender, Microsoft.UI.Xaml.Input.PointerRoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void AlbumFolder_Click(object sender, RoutedEventArgs e)
        {
            tip.Visibility = Visibility.Collapsed;
        }

        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PhotoAlbumViewModel;
            if (vm != null && !string.IsNullOrEmpty(vm.CurrentPhoto) && File.Exists(vm.CurrentPhoto))
            {
                Ioc.Default.GetService<IPictureService>().OpenPreviewPicture(vm.CurrentPhoto);
            }
        }

        /// <summary>
        /// The button stays disabled while the picker is open so a second click cannot start
        /// another picker; finally re-enables it after a cancel or an error.
        /// </summary>
        private async void PickFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as Button).IsEnabled = false;

                var picker = new Windows.Storage.Pickers.FileOpenPicker();

                // A desktop picker needs the owner window handle, set before it is shown.
                nint windowHandle = WindowNative.GetWindowHandle(App.MainWindow);

                InitializeWithWindow.Initialize(picker, windowHandle);

                picker.ViewMode = Windows.Storage.Pickers.PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.PicturesLibrary;

                picker.FileTypeFilter.Clear();
                picker.FileTypeFilter.Add(".png");
                picker.FileTypeFilter.Add(".jpg");
                picker.FileTypeFilter.Add(".jpeg");
                picker.FileTypeFilter.Add(".bmp");

                // Null when the picker is cancelled, in which case nothing is raised.
                var result = await picker.PickSingleFileAsync();
                if (result != null)
                {
                    var imagePath = result.Path;

                    if (!string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath))
                    {
                        Selected?.Invoke(this, imagePath);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                (sender as Button).IsEnabled = true;
            }
        }

        /// <summary>
        /// Confirms the album's current photo; without one, or if its file is missing, no event is
        /// raised.
        /// </summary>
        private void Sure_Click(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as PhotoAlbumViewModel;
            if (vm != null && !string.IsNullOrEmpty(vm.CurrentPhoto) && File.Exists(vm.CurrentPhoto))
            {
                Selected?.Invoke(this, vm.CurrentPhoto);
            }
        }
    }
}
