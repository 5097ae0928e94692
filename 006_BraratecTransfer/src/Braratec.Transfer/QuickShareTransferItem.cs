using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Braratec.Transfer
{
    /// <summary>
    /// 传输列表中的一项，同时是该文件的读写流：
    /// 接收时 Initialize 创建文件并用 Write 写入，发送时 Initialize 打开文件并用 ReadAsync 读取。
    /// Dispose 只关闭文件，可重复调用，之后界面仍可使用这一项。
    /// </summary>
    public sealed partial class QuickShareTransferItem : ObservableObject, IDisposable
    {
        private readonly object _sync = new();
        private FileStream _stream;

        public string Id { get; init; } = string.Empty;

        public string FilePath { get; set; }

        public TransferType TransferType { get; set; }

        /// <summary>
        /// 要传输的总字节数
        /// </summary>
        public long Total { get; set; }

        /// <summary>
        /// 已写入（接收）或已读取（发送）的字节数
        /// </summary>
        public long Position { get; set; }

        /// <summary>
        /// 发送方计算的 MD5（小写十六进制）
        /// </summary>
        public string Md5 { get; set; }

        public bool IsCanceled { get; set; }

        [ObservableProperty]
        private long fileSize;

        [ObservableProperty]
        private DateTime time;

        [ObservableProperty]
        private TransferState state;

        [ObservableProperty]
        private int progress;

        [ObservableProperty]
        private long transferredBytes;

        [ObservableProperty]
        private string error;

        public Task Initialize()
        {
            lock (_sync)
            {
                _stream?.Dispose();
                Position = 0;
                if (TransferType == TransferType.Receive)
                {
                    var dir = Path.GetDirectoryName(FilePath);
                    if (!string.IsNullOrEmpty(dir))
                        Directory.CreateDirectory(dir);
                    _stream = new FileStream(FilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                else
                {
                    _stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
            }
            return Task.CompletedTask;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            lock (_sync)
            {
                if (_stream == null)
                    return;
                _stream.Write(buffer, offset, count);
                Position += count;
            }
        }

        public async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default)
        {
            var stream = _stream;
            if (stream == null)
                return 0;
            try
            {
                var read = await stream.ReadAsync(buffer, ct).ConfigureAwait(false);
                Position += read;
                return read;
            }
            catch (ObjectDisposedException)
            {
                return 0;
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _stream?.Dispose();
                _stream = null;
            }
        }
    }
}
