/*
 * Observable resolution entry holding a name, a value and the media encoding properties it maps
 * to. ToString returns the name, which may be null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Windows.Media.MediaProperties;

namespace Braratec.Models
{
    public partial class ResolutionInfo : ObservableObject
    {
        public IMediaEncodingProperties VideoEncodingProperties { get; set; }

        [ObservableProperty]
        private string? resolutionName;

        [ObservableProperty]
        private string? resolutionValue;

        public override string ToString()
        {
            return resolutionName;
        }
    }
}
