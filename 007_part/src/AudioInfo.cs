/*
 * Observable model of an audio source: AudioName and IsMuted become change-notifying properties
 * through the toolkit generator. AudioVolume also pushes each new value to the IAudioService
 * registered in the Ioc container. ToString returns the name for display.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Braratec.Core.Interfaces;


namespace Braratec.Shared.Models
{
    public partial class AudioInfo : ObservableObject
    {
        public string AudioId { get; set; }
        [ObservableProperty]
        private string audioName;
        [ObservableProperty]
        private bool isMuted;

        private int audioVolume;
        public int AudioVolume
        {

#pragma warning disable IDE0251
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same
                // volume again raises no notification and makes no service call.
                if (SetProperty(ref audioVolume, value))
                {
                    var audioService = Ioc.Default.GetService<IAudioService>();
                    audioService.SetAudioVolume(value);
                }

            }
#pragma warning restore IDE0251
            get { return audioVolume; }
        }
        public override string ToString()
        {
            return this.AudioName;
        }


    }
}
