/*
 * Turns a non-blank string into a QR code image. QRCoder builds the code at error-correction level
 * Q and renders it as PNG bytes, and WPF decodes those bytes into a frozen BitmapImage. Each call
 * builds a new image.
 */
using QRCoder;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace Braratec.Transfer
{
    /// <summary>
    /// 操作对象：手机
    /// 与手机分享二维码工具
    /// </summary>
    public class QrcodeHelper
    {
        /// <summary>
        /// 生成二维码【无缓存】
        /// </summary>
        /// <param name="url">链接</param>
        /// <returns></returns>
        public static BitmapImage GenerateQrcodeContent(string url)
        {
            // Null, empty or whitespace-only input throws before any encoding.
            if (string.IsNullOrWhiteSpace(url))
            {
                throw new ArgumentException("二维码内容不能为空", nameof(url));
            }

            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q))
            {
                PngByteQRCode pngCode = new PngByteQRCode(qrCodeData);

                // Each module becomes a 20×20 pixel block, so a matrix 30 modules wide yields a
                // 600-pixel image.
                byte[] pngBytes = pngCode.GetGraphic(20);

                using (MemoryStream ms = new MemoryStream(pngBytes))
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    // OnLoad decodes the whole stream during EndInit, so disposing the
                    // MemoryStream afterwards leaves the image intact; Freeze makes it usable from
                    // other threads.
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = ms;
                    bitmap.EndInit();
                    bitmap.Freeze();
                    return bitmap;
                }
            }
        }

    }
}
