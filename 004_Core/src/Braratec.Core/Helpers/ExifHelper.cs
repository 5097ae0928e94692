/*
 * Writes an EXIF orientation tag into existing JPEG files in place, and converts a rotation plus
 * mirror flags into that tag's value. TryWriteOrientationAsync ignores other extensions and files
 * that do not exist. It transcodes through Windows.Graphics.Imaging on one read-write stream, and
 * it logs failures rather than throwing them.
 */
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Braratec.Core.Extensions;

namespace Braratec.Core.Helpers;

/// <summary>
/// 本地图片 EXIF Orientation 写入/读取（仅写入 JPEG）
/// </summary>
public static class ExifHelper
{
    public static async Task TryWriteOrientationAsync(string imagePath, ushort orientation)
    {
        try
        {
            if (string.IsNullOrWhiteSpace(imagePath) || !File.Exists(imagePath)) return;
            var ext = Path.GetExtension(imagePath);
            if (!string.Equals(ext, ".jpg", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
                return;

            var file = await StorageFile.GetFileFromPathAsync(imagePath);
            using IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.ReadWrite);
            var decoder = await BitmapDecoder.CreateAsync(stream);
            // Transcoding over the same stream that was decoded writes the updated metadata back
            // into the original file instead of a copy.
            var encoder = await BitmapEncoder.CreateForTranscodingAsync(stream, decoder);

            // 写入 EXIF 方向
            var bp = new Dictionary<string, BitmapTypedValue>
            {
                { "System.Photo.Orientation", new BitmapTypedValue(orientation, Windows.Foundation.PropertyType.UInt16) }
            };
            await encoder.BitmapProperties.SetPropertiesAsync(bp);
            await encoder.FlushAsync();
        }
        catch (Exception ex)
        {
            LogExtension.LogError(ex);
        }
    }

    public static ushort MapToExifOrientation(int rotationDegrees, bool mirrorX, bool mirrorY)
    {
        // Brings any angle into 0–359; for example, -90 gives (-90 + 360) % 360 = 270.
        rotationDegrees = (rotationDegrees % 360 + 360) % 360; // normalize
        // Mirroring on both axes equals a 180° turn, so 90° with both mirrors becomes 270°
        // unmirrored, which maps to 8.
        if (mirrorX && mirrorY) { mirrorX = false; mirrorY = false; rotationDegrees = (rotationDegrees + 180) % 360; }

        if (!mirrorX && !mirrorY)
        {
            // Angles that are not multiples of 90, such as 45, fall back to 1, the unrotated
            // value.
            return rotationDegrees switch
            {
                0 => 1,
                90 => 6,
                180 => 3,
                270 => 8,
                _ => 1
            };
        }
        // Only mirrorX can be true here. Once both flags are folded away, the final switch handles
        // mirrorY alone.
        if (mirrorX)
        {
            return rotationDegrees switch
            {
                0 => 2,
                90 => 7,
                180 => 4,
                270 => 5,
                _ => 2
            };
        }
        // mirrorY
        return rotationDegrees switch
        {
            0 => 4,
            90 => 5,
            180 => 2,
            270 => 7,
            _ => 4
        };
    }
}
