/*
 * A gate that workers await while it is closed. Close swaps in an unfinished task source, Open
 * completes it, and WaitAsync returns the current task, so every waiter resumes together when Open
 * is called.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DalmeLio.Transfers.Transfers
{
    /// <summary>
    /// An async gate: WaitAsync completes at once while it is open and waits while it is closed.
    /// </summary>
    internal sealed class PauseGate
    {
        private readonly object _sync = new object();
        private TaskCompletionSource<bool> _open = CreateOpen();

        public bool IsOpen
        {
            get
            {
                lock (_sync)
                    return _open.Task.IsCompleted;
            }
        }

        public void Close()
        {
            lock (_sync)
            {
                // Only a completed source is replaced, so a second Close keeps the same pending
                // task and its waiters are still released by one Open.
                if (_open.Task.IsCompleted)
                    _open = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }

        public void Open()
        {
            lock (_sync)
                _open.TrySetResult(true);
        }

        public Task WaitAsync(CancellationToken cancellationToken)
        {
            Task task;
            lock (_sync)
                task = _open.Task;
            // The task is taken under the lock but awaited outside it; cancelling ends only this
            // caller's wait, not the gate.
            return task.IsCompleted ? Task.CompletedTask : task.WaitAsync(cancellationToken);
        }

        private static TaskCompletionSource<bool> CreateOpen()
        {
            var source = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            source.SetResult(true);
            return source;
        }
    }
}
