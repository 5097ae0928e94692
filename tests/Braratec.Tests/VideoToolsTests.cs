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
}
