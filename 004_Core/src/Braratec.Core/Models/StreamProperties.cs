using Windows.Media.MediaProperties;

namespace Braratec.Core.Models;

/// <summary>
/// 相机流的分辨率和帧率
/// </summary>
public class StreamProperties
{
    public StreamProperties(IMediaEncodingProperties properties)
    {
        EncodingProperties = properties;
        switch (properties)
        {
            case VideoEncodingProperties video:
                Width = video.Width;
                Height = video.Height;
                if (video.FrameRate.Denominator != 0)
                    FrameRate = (double)video.FrameRate.Numerator / video.FrameRate.Denominator;
                break;
            case ImageEncodingProperties image:
                Width = image.Width;
                Height = image.Height;
                break;
        }
    }

    public IMediaEncodingProperties EncodingProperties { get; }
    public uint Width { get; }
    public uint Height { get; }
    public double FrameRate { get; }

    /// <summary>
    /// 唯一名称（保存到配置）：1920x1080 30FPS MJPG
    /// </summary>
    public string GetFriendlyName(bool showFrameRate)
    {
        return $"{GetResolutionsName(showFrameRate)} {EncodingProperties.Subtype}";
    }

    /// <summary>
    /// 显示名称：1920x1080 30FPS
    /// </summary>
    public string GetResolutionsName(bool showFrameRate)
    {
        return showFrameRate ? $"{Width}x{Height} {Math.Round(FrameRate)}FPS" : $"{Width}x{Height}";
    }
}
