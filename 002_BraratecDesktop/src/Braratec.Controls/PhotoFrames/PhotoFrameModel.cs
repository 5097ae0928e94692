/*
 * Bindable item for a photo frame slot: a photo path, its index, and a flag marking an add slot.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Braratec.Controls.PhotoFrames
{
    public partial class PhotoFrameModel : ObservableObject
    {
        [ObservableProperty]
        private string photo;

        [ObservableProperty]
        private int photoIndex;

        [ObservableProperty]
        private bool isAdd;
    }


}
