/*
 * Plays the record sound file from the application's Resources folder through one shared
 * MediaPlayer. Init must run first to set the source and volume; PlayAudio rewinds to the start
 * before playing, while StopAudio only pauses.
 */
using System;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Braratec.Core.Helpers
{
    public class RecordStartAudioHelper
    {
        private static MediaPlayer mediaPlayer = new MediaPlayer();
        public static void Init()
        {
            string audioFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "record.mp3");


            // Set the source URI for the MediaPlayer
            mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(audioFilePath));
            mediaPlayer.Volume = 0.7;
        }
        public static void PlayAudio()
        {
            mediaPlayer.Position = TimeSpan.Zero;
            mediaPlayer.Play();
        }
        public static void StopAudio()
        {
            mediaPlayer.Pause();
        }
    }
}
