using System;
using Windows.Media.Core;
using Windows.Media.Playback;

namespace Braratec.Core.Helpers
{
    /// <summary>
    /// 拍照快门声
    /// </summary>
    public class AudioHelper
    {
        private static MediaPlayer mediaPlayer = new MediaPlayer();
        public static void Init()
        {
            string audioFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "photo.mp3");
            mediaPlayer.Source = MediaSource.CreateFromUri(new Uri(audioFilePath));
        }
        public static void PlayAudio()
        {
            mediaPlayer.Position = TimeSpan.Zero;
            mediaPlayer.Play();
        }
    }
}
