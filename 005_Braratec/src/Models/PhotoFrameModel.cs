/*
 * Observable frame state holding a photo, its index and an IsAdd flag, with change-notifying
 * properties generated by the toolkit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Braratec.Models
{
    public partial class PhotoFrameModel : ObservableObject
    {
        [ObservableProperty]
        private string? photo;
        [ObservableProperty]
        private int photoIndex;
        [ObservableProperty]
        private bool isAdd;
    }
}
