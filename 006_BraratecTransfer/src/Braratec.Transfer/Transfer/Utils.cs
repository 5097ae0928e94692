/*
 * Small helpers: maps an image extension to a MIME type, builds a name from the machine name and
 * tick count, and hashes a file to lowercase hex MD5.
 */
using System.Security.Cryptography;

namespace Braratec.Transfer
{
	internal static class Utils
	{
		public static string GuessContentType(string path)
		{
			// Lowercasing makes "PHOTO.JPG" map to image/jpeg; unknown or missing extensions fall
			// back to application/octet-stream.
			var ext = Path.GetExtension(path).ToLowerInvariant();
			return ext switch
			{
				".png" => "image/png",
				".jpg" or ".jpeg" => "image/jpeg",
				".bmp" => "image/bmp",
				".webp" => "image/webp",
				_ => "application/octet-stream",
			};
		}


		public static string GetDefaultServiceName()
		{
			return Environment.MachineName + "_" + Environment.TickCount.ToString();
		}

		public static async Task<string> ComputeMd5HexAsync(string filePath, CancellationToken ct)
		{
			using var md5 = MD5.Create();
			await using var fs = File.OpenRead(filePath);
			var hash = await md5.ComputeHashAsync(fs, ct);
			// The 16-byte digest becomes 32 lowercase hex characters.
			return Convert.ToHexString(hash).ToLowerInvariant();
		}
	}
}
