/*
 * Hands out one cancellation source at a time: each request cancels the previous source's token
 * before creating a new one, so starting a new task signals the last one to stop.
 */
using Braratec.Shared.Interfaces;
using System.Threading;

namespace Braratec.Services
{
    public class TaskCancelService : ITaskCancelService
    {
        private CancellationTokenSource CancellationTokenSource;

        /// <summary>
        /// Gets the cancellation token source.
        /// </summary>
        public CancellationTokenSource GetCancellationTokenSource()
        {
            CancelTask();
            CancellationTokenSource = new CancellationTokenSource();
            return CancellationTokenSource;
        }

        /// <summary>
        /// Cancels the task.
        /// </summary>
        public void CancelTask()
        {
            // Sources already cancelled are skipped, so calling CancelTask twice does nothing the
            // second time.
            if (CancellationTokenSource != null && !CancellationTokenSource.IsCancellationRequested)
            {
                CancellationTokenSource.Cancel();
            }
        }
    }
}
