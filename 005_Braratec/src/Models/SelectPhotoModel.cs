/*
 * Observable photo path with a checked flag, with change notifications generated by the toolkit.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Braratec.Models
{
    public partial class SelectPhotoModel : ObservableObject
    {
        [ObservableProperty]
        private string? photo;

        [ObservableProperty]
        private bool isChecked;
    }
}
