/*
 * Renders a XAML element to pixels and re-encodes them. One method returns the result as an
 * in-memory PNG wrapped in a BitmapImage. The other writes a JPEG to a file path and returns that
 * file's path. Both follow the same order: RenderAsync, then GetPixelsAsync, then a BitmapEncoder
 * fed BGRA8 premultiplied pixels at 96 DPI.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace Braratec.Core.Helpers;
public static class ControlScreenshotHelper {
    /// <summary>
    /// The returned image is decoded from the encoded PNG bytes, so it no longer depends on the
    /// live element it was captured from.
    /// </summary>
    public static async Task<BitmapImage> CaptureToBitmapImageAsync(FrameworkElement element) {
        RenderTargetBitmap rtb = new();
        // Rendering must finish before GetPixelsAsync is called, because PixelWidth and
        // PixelHeight are only meaningful after RenderAsync completes.
        await rtb.RenderAsync(element);
        IBuffer pixelBuffer = await rtb.GetPixelsAsync();
        // encode to in-memory PNG
        using InMemoryRandomAccessStream stream = new();
        BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
            BitmapEncoder.PngEncoderId,
            stream);
        // The format and alpha mode match what GetPixelsAsync produces. The dimensions come from
        // the rendered bitmap, not from the element's layout size.
        encoder.SetPixelData(
            BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Premultiplied,
            (uint)rtb.PixelWidth,
            (uint)rtb.PixelHeight,
            96d, 96d,
            pixelBuffer.ToArray());
        await encoder.FlushAsync();
        // The encoder leaves the stream positioned at its end, so without rewinding SetSourceAsync
        // would read no image data.
        stream.Seek(0);
        BitmapImage img = new();
        await img.SetSourceAsync(stream);
        return img;
    }

    /// <summary>
    /// Throws on a null element or a blank path. Otherwise it returns the saved file's path.
    /// </summary>
    public static async Task<string> CaptureToFileAsync(FrameworkElement element, string filePath) {
        if (element == null) throw new ArgumentNullException(nameof(element));
        if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("filePath is required", nameof(filePath));

        // Render the element to a RenderTargetBitmap
        RenderTargetBitmap rtb = new();
        await rtb.RenderAsync(element);

        // Get pixel buffer (BGRA8, premultiplied)
        IBuffer pixelBuffer = await rtb.GetPixelsAsync();

        // Ensure folder exists
        string folder = Path.GetDirectoryName(filePath)!;
        // GetDirectoryName yields an empty string for a bare file name, so folder creation is
        // skipped in that case.
        if (!string.IsNullOrEmpty(folder)) {
            Directory.CreateDirectory(folder);
        }

        // Prepare StorageFile
        StorageFile storageFile = await StorageFile
            .GetFileFromPathAsync(filePath)
            .AsTask()
            .ContinueWith(async t =>
            {
                // If file doesn't exist, create it
                if (t.Status != TaskStatus.RanToCompletion) {
                    // Any failed lookup, such as a missing file, falls into this branch. It
                    // creates the file with ReplaceExisting, and Unwrap flattens the nested task
                    // into one StorageFile.
                    var folderRef = await StorageFolder.GetFolderFromPathAsync(folder);
                    return await folderRef.CreateFileAsync(
                        Path.GetFileName(filePath),
                        CreationCollisionOption.ReplaceExisting);
                }
                return t.Result;
            })
            .Unwrap();

        // Write stream
        using (IRandomAccessStream stream = await storageFile.OpenAsync(FileAccessMode.ReadWrite)) {
            // Truncating first keeps trailing bytes of a larger earlier file from surviving after
            // the new, shorter JPEG.
            stream.Size = 0;

            // JPEG carries no alpha channel, so any transparency in the captured pixels is not
            // preserved in the file.
            BitmapEncoder encoder = await BitmapEncoder.CreateAsync(
                BitmapEncoder.JpegEncoderId,
                stream);

            encoder.SetPixelData(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Premultiplied,
                (uint)rtb.PixelWidth,
                (uint)rtb.PixelHeight,
                96d, 96d,
                pixelBuffer.ToArray());

            await encoder.FlushAsync();

            // Also flush the output stream so data is written
            await stream.FlushAsync();
        }

        return storageFile.Path;
    }
}
