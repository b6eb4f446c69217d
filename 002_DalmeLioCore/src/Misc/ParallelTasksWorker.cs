using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;

namespace DalmeLio.Core.Misc
{
    /// <summary>
    /// Runs queued async work with at most maxTasks items in flight. WaitAsync reports when
    /// everything queued has finished.
    /// </summary>
    public class ParallelTasksWorker : IDisposable
    {
        private readonly object _lockObject = new object();                     //used for synchronization
        private readonly int _maxParallelizm;                                   //max allowed parallel tasks

        private readonly Queue<Func<Task>> _tasksQueue;                         //tasks queue
        private int _runningTasksCount = 0;                                     //currently running tasks
        private int _queuedTasksCount = 0;                                      //total queued tasks
        private int _completedTasksCount = 0;                                   //total completed tasks
        private TaskCompletionSource<bool> _tcs;                                //TaskCompletion used to provide a task which get completed after all queued a tasks done.
        private readonly CancellationTokenSource _cancelWorkSource;             //Used to cancel the worker.

        private bool _disposed = false;
      
        /// <summary>
        /// With maxTasks at or below zero, the scheduling loop never starts any work.
        /// </summary>
        public ParallelTasksWorker(int maxTasks)
        {
            _maxParallelizm = maxTasks;
            _tasksQueue = new Queue<Func<Task>>();
            _cancelWorkSource = new CancellationTokenSource();
        }
        public CancellationToken CancelToken => _cancelWorkSource.Token;
        /// <summary>
        /// Becomes true once and is never reset. A faulted item still counts as completed.
        /// </summary>
        public bool IsAnyTaskFaulted {get; private set;} = false;               //Used to indicate if any of the running tasks faulted or not.
        public Exception Exception {get; private set;} = null;                  //Represents an exception for the first faulted task.

        #region Public Methods

        /// <summary>
        /// Adds an asynchronous task to the execution queue.
        /// </summary>
        /// <param name="asyncWork">Asynchronous work that needs to be queued.</param>
        public void AddNewWorkItem(Func<Task> asyncWork)
        {
            EnqueueTask(() =>
            {
                return asyncWork();
            });
        }

        /// <summary>
        /// Adds a task that needs to be executed as an asynchronous task.
        /// </summary>
        /// <param name="asyncWork">Represents a asynchronous work which needs to be scheduled.</param>
        private void EnqueueTask(Func<Task> asyncWork)
        {
            // Work added after Cancel is silently dropped and never counted.
            lock (_lockObject)
            {
                //if already a task gets cancelled then return.
                if (CancelToken.IsCancellationRequested)
                    return;
                
                _tasksQueue.Enqueue(asyncWork);
                _queuedTasksCount++;
                // The work starts here, inside the lock, once a slot is free.
                ScheduleSubsequentTasks();
            }
        }

        /// <summary>
        /// Executed when a task completes.
        /// </summary>
        /// <param name="previousTask">Represents the completed task.</param>
        private void OnTaskCompleted(Task previousTask)
        {
            lock (_lockObject)
            {
                _runningTasksCount--;
                _completedTasksCount++;

                // Only the first fault is kept. Later exceptions are dropped, and the other items
                // keep running.
                if (previousTask.IsFaulted)
                {
                    IsAnyTaskFaulted = true;
                    if (Exception == null)
                    {
                        Exception = previousTask.Exception;
                    }
                }
                
                // Refill freed slots before checking for completion, so a non-empty queue keeps
                // the waiter pending.
                ScheduleSubsequentTasks();

                //we are done
                if(_runningTasksCount == 0 && _tasksQueue.Count == 0 && _queuedTasksCount == _completedTasksCount)
                {
                    _tcs?.TrySetResult(true);
                }
            }
        }
        
        /// <summary>
        /// Schedules tasks.
        /// </summary>
        private void ScheduleSubsequentTasks()
        {
            while (_runningTasksCount < _maxParallelizm && _tasksQueue.Count > 0)
            {
                _runningTasksCount++;
                var work = _tasksQueue.Dequeue();
                Task workTask;
                try { workTask = work(); } catch (Exception ex) { workTask = Task.FromException(ex); }
                // The continuation runs on the default scheduler, so the completion handler does
                // not run on the caller's context.
                workTask
                        .ContinueWith(
                            OnTaskCompleted, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default
                        );
            }
        }

        /// <summary>
        /// Returns a task object which can be used to wait for the execution of queued tasks.
        /// </summary>
        /// <returns>A task object which can be awaited</returns>
        public Task WaitAsync()
        {
            lock (_lockObject)
            {
                // An idle worker returns at once: nothing was ever queued, or everything queued
                // has completed.
                if (_runningTasksCount == 0 && _tasksQueue.Count == 0)
                {
                    //_queuedTasksCount == 0, means no task was queued
                    if (_queuedTasksCount == 0 || _queuedTasksCount == _completedTasksCount)
                        return Task.CompletedTask;
                }

                // A finished source is replaced so a later round of work gets a fresh task.
                // Repeated waits in the same round share one task.
                if (_tcs == null || _tcs.Task.IsCompleted)
                {
                    //create a new tcs for next round of waits.
                    _tcs = new TaskCompletionSource<bool>();
                }

                //return the task so user can wait for all running/queued tasks to complete.
                //or for the task to fail/cancel.
                //or Task.WhenAny, so user does not have to wait for all the queued tasks.
                return _tcs.Task;
            }
        }

        /// <summary>
        /// cancels all queued next tasks, however currently running tasks will continue to run.
        /// </summary>
        public void Cancel()
        {
            lock (_lockObject)
            {
                // Only pending items are dropped. Running items finish, and their completions
                // still update the counters.
                _queuedTasksCount -= _tasksQueue.Count;
                _tasksQueue.Clear();
                _cancelWorkSource.Cancel();
                // A pending waiter ends as cancelled, not as completed.
                _tcs?.TrySetCanceled(_cancelWorkSource.Token);
            }
        }

        #endregion Public Methods

        /// <summary>
        /// A default dispose method.
        /// </summary>
        public void Dispose()
        {
            // Dispose runs only once. It does not cancel or wait for running work.
            if (_disposed)
                return;

            _disposed = true;
            _cancelWorkSource?.Dispose();
        }
    }
}
