/*
 * Contract for the audio service: it exposes the current audio source and its id, initialization
 * steps, and volume and mute setters. Events report changes to the audio source, to the volume,
 * and to the camera service's mute state with its volume.
 */
using Braratec.Shared.Models;

namespace Braratec.Core.Interfaces
{
    public interface IAudioService
    {
        event EventHandler<AudioInfo> AudioChanged;

        event EventHandler<int> AudioVolumeChanged;

        event EventHandler<(bool isMuted, int vol)> CameraServiceAudioVolumeChanged;

        string CurrentAudioId { get; }

        AudioInfo CurrentAudio { get; }

        Task InitMediaCapture(string audioId = "");

        void Init();

        void SetAudioVolume(int volume);
        void SetAudioMute(bool isMuted);



    }
}
