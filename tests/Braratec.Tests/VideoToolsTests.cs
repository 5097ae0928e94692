using Braratec.Controls;
using BraratecCore.Helpers;

namespace Braratec.Tests;

public class VideoToolsTests
{
    [Fact]
    public void AlbumVideoCoverIsTheCachedThumbNamedAfterTheVideo()
    {
        var thumb = Path.Combine(FolderHelper.CacheFolder(), "lesson1_thumb.png");
        File.WriteAllBytes(thumb, new byte[2048]);

        Assert.True(VideoTools.ExtractFirstFrameWithFFmpeg(Path.Combine(FolderHelper.VideoFolder(), "lesson1.mp4"), out var cover));
        Assert.Equal(thumb, cover);
    }

    [Fact]
    public void WithoutFfmpegNoCoverIsMadeAndNoErrorEscapes()
    {
        var video = Path.Combine(FolderHelper.VideoFolder(), "lesson2.mp4");
        File.WriteAllBytes(video, new byte[16]);

        Assert.False(VideoTools.ExtractFirstFrameWithFFmpeg(video, out var cover));
        Assert.Equal(Path.Combine(FolderHelper.CacheFolder(), "lesson2_thumb.png"), cover);
        Assert.False(File.Exists(cover));
    }

    [Fact]
    public void AnFfmpegThatStallsIsStoppedAfterItsTimeout()
    {
        var ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg", "ffmpeg.exe");
        Directory.CreateDirectory(Path.GetDirectoryName(ffmpeg));
        File.WriteAllText(ffmpeg, "#!/bin/sh\nexec sleep 60\n");
        File.SetUnixFileMode(ffmpeg, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        try
        {
            var video = Path.Combine(FolderHelper.VideoFolder(), "lesson3.mp4");
            File.WriteAllBytes(video, new byte[16]);
            var clock = System.Diagnostics.Stopwatch.StartNew();

            Assert.False(VideoTools.ExtractFirstFrameWithFFmpeg(video, out _));
            Assert.InRange(clock.Elapsed.TotalSeconds, 9, 30);
        }
        finally
        {
            File.Delete(ffmpeg);
        }
    }
}
