/*
 * Contract that hands out a cancellation source and cancels the running task.
 */
namespace Braratec.Shared.Interfaces
{
    public interface ITaskCancelService
    {
        System.Threading.CancellationTokenSource GetCancellationTokenSource();

        void CancelTask();
    }
}
