/*
 * Defines the contract for one transfer connection: its WebSocket state, lifecycle and log events,
 * sending and cancelling files, and a callback the caller sets to choose where incoming files are
 * saved.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Braratec.Transfer
{
    // 세션 상태를 추상화
    public interface ITransferSession
    {
        event Action<string> LogMessage;

        string Name { get; }
        WebSocketState State { get; }
        bool IsConnected { get; } 
        event EventHandler SessionStarted;
        event EventHandler SessionEnded;
        /// <summary>
        /// Carries the QuickShareTransferItem that CancelTransferring later accepts.
        /// </summary>
        event EventHandler<QuickShareTransferItem> TransferStarted;

        Task DisconnectAsync(CancellationToken ct = default);
        Task SendFileAsync(string filePath, CancellationToken ct = default);
        Task CancelTransferring(QuickShareTransferItem item);
        // 수신 경로결정:  (FileName, FileSize) -> savePath
        Func<string, long, string> ResolveIncomingSavePath { get; set; }
    }
}
