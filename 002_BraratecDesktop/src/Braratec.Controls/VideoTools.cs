/*
 * Makes a PNG thumbnail of a video's first frame by running the ffmpeg executable under the app's
 * base directory, and stores it in the app's cache folder. The thumbnail name comes from the
 * video's file name, so an existing thumbnail is returned at once without starting ffmpeg. Success
 * needs exit code 0 within ten seconds and a file larger than 1024 bytes; every other outcome
 * returns false.
 */
using BraratecCore.Helpers;
using System;
using System.Diagnostics;
using System.IO;

namespace Braratec.Controls
{
    public class VideoTools
    {

        public static bool ExtractFirstFrameWithFFmpeg(string videoFilePath, out string outputImagePath)
        {
            // For D:\clips\demo.mp4 this is {cache}\demo_thumb.png, so two videos with the same
            // name in different folders share one thumbnail. The out path is set even when the
            // method returns false.
            outputImagePath = Path.Combine(
                FolderHelper.CacheFolder(),
                Path.GetFileNameWithoutExtension(videoFilePath) + "_thumb.png"
            );
            if (File.Exists(outputImagePath))
            {
                return true;
            }
            // FFmpeg命令：`ffmpeg -ss 00:00:00 -i input.mp4 -vframes 1 -q:v 2 -y output.png`
            // -ss 00:00:00: 跳转到第0秒
            // -vframes 1: 仅输出1帧
            // -q:v 2: 输出图片质量（2-31，越小质量越高）
            // -y: 覆盖输出文件
            string arguments = $"-ss 00:00:00 -i \"{videoFilePath}\" -vframes 1 -q:v 2 -y \"{outputImagePath}\"";
            string ffmpegPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg", "ffmpeg.exe");
            var processStartInfo = new ProcessStartInfo
            {
                FileName = ffmpegPath,
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardError = true, // 捕获错误输出用于调试
                RedirectStandardOutput = false
            };

            try
            {
                using (var process = new Process { StartInfo = processStartInfo })
                {
                    process.Start();
                    // Reading stderr before waiting keeps ffmpeg from stalling on a full stderr
                    // pipe while WaitForExit waits.
                    var errors = process.StandardError.ReadToEndAsync();
                    if (process.WaitForExit(10000)) // 10秒超时
                    {
                        if (process.ExitCode == 0)
                        {
                            // A file of 1024 bytes or less counts as failure and returns false
                            // without a message.
                            if (File.Exists(outputImagePath) && new FileInfo(outputImagePath).Length > 1024)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            // errors.Result waits for stderr to be read to the end, which is
                            // finished once the process has exited.
                            Console.WriteLine($"FFmpeg 处理失败，退出码: {process.ExitCode}, 错误: {errors.Result}");
                        }
                    }
                    else
                    {
                        // After Kill the method falls through and returns false.
                        process.Kill(); // 超时则强制终止
                        Console.WriteLine("FFmpeg 进程超时，已终止。");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"调用FFmpeg时发生异常: {ex.Message}");
            }
            return false;
        }
    }
}
