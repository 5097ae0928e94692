/*
 * Hosts a photo-frame editor whose view model is created in the constructor and lives in
 * DataContext. The select button opens a popup with a photo picker: its Selected event adds each
 * chosen path to the view model as a frame, and its close event hides the popup. The close button
 * raises CloseClicked with null event args.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Braratec.ViewModels;

namespace Braratec.Views.PhotoFrames;

public sealed partial class PhotoFrameView : UserControl
{
    public event EventHandler? CloseClicked;

    public PhotoFrameView()
    {
        this.InitializeComponent();
        DataContext = new PhotoFrameViewModel();
    }

    public void Load(bool isreset = false)
    {

    }



    private void Close_Click(object sender, RoutedEventArgs e)
    {
        this.CloseClicked?.Invoke(this, null);
    }

    private void SelectPhotosControl_CloseClicked(object sender, EventArgs e)
    {
        selectPopup.IsOpen = false;
    }

    private void Selected_Photos(object sender, RoutedEventArgs e)
    {
        this.selectPopup.IsOpen = true;
    }

    private async void SelectPhotosControl_Selected(object sender, List<string> e)
    {
        // If DataContext has been replaced with another type, the selection is ignored.
        if (this.DataContext is PhotoFrameViewModel viewModel)
        {
            foreach (var item in e)
            {
                viewModel.AddPhoto(new Models.PhotoFrameModel()
                {
                    Photo = item,
                });

                // Waits 10 ms between additions so the UI thread can handle other work, such as
                // layout, before the next photo is added.
                await Task.Delay(10);
            }
        }
    }
}
