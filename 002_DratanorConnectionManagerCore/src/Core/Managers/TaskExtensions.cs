/*
 * Lets a caller stop waiting on a task once a cancellation token fires. The wait races the task
 * against one that completes on cancellation. An abandoned task keeps running.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public static class TaskExtensions
    {
        public static async Task<T> WaitOrCancel<T>(this Task<T> task, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            await Task.WhenAny(task, token.WhenCanceled());
            // WhenAny returns normally whichever side wins, so the token is checked again here. If
            // it fired first, this throws OperationCanceledException.
            token.ThrowIfCancellationRequested();

            // Awaiting again surfaces the task's result or its exception.
            return await task;
        }

        public static async Task WaitOrCancel(this Task task, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            await Task.WhenAny(task, token.WhenCanceled());
            token.ThrowIfCancellationRequested();

            await task;
        }

        public static Task WhenCanceled(this CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<bool>();

            // For a token that can never be canceled, this task never completes, so the race ends
            // only when the task does.
            cancellationToken.Register(s => ((TaskCompletionSource<bool>)s).SetResult(true), completion);

            return completion.Task;
        }
    }
}
