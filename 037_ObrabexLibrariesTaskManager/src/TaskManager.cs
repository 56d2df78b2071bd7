/*
 * Runs queued tasks with at most a set number in flight. A background dispatcher thread snapshots
 * the inactive tasks. While slots remain, it marks each one whose ShouldRun is true as active and
 * Running, then hands it to the thread pool. The pool's call to processTask runs the task, removes
 * it if it is cancelled or complete and removable, and wakes the dispatcher. Queue access goes
 * through _listLock, and the TaskQueue underneath mirrors changes into the configured storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.TaskManager
{
    public class TaskManager : ITaskManager
    {
        private readonly object        _listLock       = new object();
        /// <summary>
        /// This is a manual-reset event. Once Stop sets it, the dispatcher's WaitAny returns index
        /// 0 and the loop exits, and the event stays set so a later OnStart knows to reload.
        /// </summary>
        private readonly ManualResetEvent  _stopEvent      = new ManualResetEvent(false);
        /// <summary>
        /// Each finished task sets this, so the dispatcher wakes at once to fill the freed slot
        /// instead of waiting out its 5 second timeout.
        /// </summary>
        private readonly AutoResetEvent    _taskComplete   = new AutoResetEvent(false);
        private readonly AutoResetEvent    _processEvent   = new AutoResetEvent(false);
        /// <summary>
        /// Counts tasks handed to the pool that have not finished yet. It only changes through
        /// Interlocked.
        /// </summary>
        private          int               _runningCount;
        private readonly ITaskThreadPool     _threadPool;
        private          TaskQueue           _taskQueue;
        private readonly int                 _maxConcurrentTasks;
        private          Thread              _processThread;
        public event         EventHandler<TaskChangedEventArgs> TaskChanged;

        private sealed class DefaultTaskThreadPool : ITaskThreadPool
        {
            public void Process(Action<BaseTask> action, BaseTask task)
            {
                ThreadPool.QueueUserWorkItem(x => action(x as BaseTask), task);
            }
        }

        public TaskManager(int maxConcurrentTasks) : this(new DefaultTaskStorage(), maxConcurrentTasks)
        {
        }

        public TaskManager(ITaskStorage storage, int maxConcurrentTasks) : this(
            storage, new DefaultTaskThreadPool(), maxConcurrentTasks)
        {
        }

        public TaskManager(ITaskStorage storage, ITaskThreadPool threadPool, int maxConcurrentTasks)
        {
            if (storage == null)
            {
                throw new ArgumentNullException("storage");
            }

            // The limit is not checked; with a value of zero or less the dispatcher never starts a
            // task.
            _maxConcurrentTasks = maxConcurrentTasks;

            _threadPool = threadPool ?? throw new ArgumentNullException("threadPool");

            ConfigureStorage(storage);
        }

        public void Start()
        {
            if (IsRunning())
                throw new InvalidOperationException("Task manager already running");

            OnStart();
        }

        public void Stop()
        {
            if (!IsRunning())
                throw new InvalidOperationException("Task manager is not running");

            OnStop();
        }

        public bool IsRunning()
        {
            // The dispatcher thread field is the running flag. OnStart sets it, and OnStop clears
            // it after the thread has exited.
            return _processThread != null;
        }

        public void Add(BaseTask task)
        {
            lock (_listLock)
            {
                _taskQueue.Add(task);
            }

            // Signalled after the lock is released, so the dispatcher picks up the new task
            // without waiting for its timeout.
            _processEvent.Set();
        }

        public void StopTask(Guid id)
        {
            lock (_listLock)
            {
                var task = _taskQueue.Find(x => x.Id == id);
                if (task == null)
                {
                    return;
                }

                // This only calls the task's stop hook, which sets Stopped by default. It does not
                // interrupt a Run in progress, and the task stays queued until StartTask resets
                // it.
                task.Stop();
            }
        }

        public void StartTask(Guid id)
        {
            lock (_listLock)
            {
                var task = _taskQueue.Find(x => x.Id == id);
                if (task == null)
                {
                    return;
                }

                task.Reset();
                _processEvent.Set();
            }
        }

        public void CancelTask(Guid id)
        {
            lock (_listLock)
            {
                // Every entry with this id is handled, because the queue tells tasks apart by id
                // and type, so one id can appear more than once.
                var tasks = _taskQueue.FindAll(x => x.Id == id);

                if (tasks == null)
                    return;

                while (tasks.Any())
                {
                    // Each pass re-reads the queue. An active task is cancelled in place, and
                    // processTask removes it when Run returns. An idle task is cleaned up and
                    // removed now. The loop ends once no match is left that is not Cancelled.
                    var task = tasks.FirstOrDefault(e => e.State != TaskState.Cancelled);
                    if (task == null)
                        break;

                    if (_taskQueue.IsActive(task))
                    {
                        task.Cancel();
                    }
                    else
                    {
                        task.Cleanup();
                        _taskQueue.Remove(task);
                    }
                }
            }
        }

        private void removeTask(Guid id)
        {
            lock (_listLock)
            {
                var task = _taskQueue.Find(x => x.Id == id);
                if (task != null)
                {
                    _taskQueue.Remove(task);
                    OnTaskChanged(new TaskChangedEventArgs(TaskChangeType.Removed));
                }
            }
        }

        public void ResetAllTasks()
        {
            lock (_listLock)
            {
                // Only inactive tasks are reset; tasks currently in the pool are left alone.
                foreach (var task in _taskQueue.GetTasks(TaskQueue.TaskQueueState.Pending))
                {
                    task.Reset();
                }
            }
        }

        public BaseTask Find(Predicate<BaseTask> match)
        {
            lock (_listLock)
            {
                return _taskQueue.GetTasks(TaskQueue.TaskQueueState.All).FirstOrDefault(x => match(x));
            }
        }

        public TaskInformation[] GetTasksInformation()
        {
            lock (_listLock)
            {
                return _taskQueue.GetTasks(TaskQueue.TaskQueueState.All).Select(x => x.ToTaskInformation()).ToArray();
            }
        }

        protected virtual void OnTaskChanged(TaskChangedEventArgs args)
        {
            TaskChanged?.Invoke(this, args);
        }

        protected virtual void OnStop()
        {
            // Signals the dispatcher loop to exit at its next wait, and waits for it, so a Start
            // that follows at once cannot reset the signal before the old loop has seen it. A Stop
            // racing another one may find the field already cleared.
            _stopEvent.Set();
            _processThread?.Join();
            _processThread = null;

            lock (_listLock)
            {
                foreach (var task in _taskQueue.GetTasks(TaskQueue.TaskQueueState.Active).ToArray())
                {
                    task.Stop();
                }

                // Clears the list in memory and stops the writer thread. Stored tasks are not
                // deleted; the next Start reloads them.
                _taskQueue.Clear();
            }
        }

        protected virtual void OnStart()
        {
            // After a Stop, the stop signal is still set and the queue was cleared with its writer
            // cancelled, so they are rebuilt from storage. A Start after ConfigureStorage, such as
            // the first, keeps the queue as is.
            if (_stopEvent.WaitOne(0))
                ConfigureStorage(Storage);

            _processThread = new Thread(processThread)
            {
                Name = "TaskManager",
                IsBackground = true
            };

            _processThread.Start();
        }

        protected virtual void OnTaskStarting(BaseTask task)
        {
            OnTaskChanged(new TaskChangedEventArgs(TaskChangeType.Starting));
        }

        protected virtual void OnTaskStopped(BaseTask task)
        {
            OnTaskChanged(new TaskChangedEventArgs(TaskChangeType.Stopped));
        }

        protected virtual bool ShouldRemove(BaseTask task)
        {
            return task.State == TaskState.Complete;
        }

        public ITaskStorage Storage { get; private set; }

        public void ConfigureStorage(ITaskStorage storage)
        {
            // Replacing storage discards the current queue: the old list is cleared and its writer
            // thread told to stop. A new TaskQueue then loads whatever the new provider has
            // stored.
            Storage = storage ?? throw new ArgumentNullException("storage");

            _stopEvent.Reset();
            _processEvent.Reset();
            _taskComplete.Reset();

            _taskQueue?.Clear();
            _taskQueue = new TaskQueue(storage);
            _processEvent.Set();
        }

        private void processThread(object state)
        {
            // Each pass snapshots the inactive tasks under the lock, then dispatches outside it. A
            // task is marked active under the lock, and only if it is still queued.
            do
            {
                // The loop repeats after every wake-up. WaitAny returns 0 only for _stopEvent. Any
                // other signal, or the 5 second timeout (WaitTimeout), starts another pass, so
                // ShouldRun is rechecked at least every 5 seconds.
                BaseTask[] tasks = null;

                lock (_listLock)
                {
                    tasks = _taskQueue.GetTasks(TaskQueue.TaskQueueState.Pending).ToArray();
                }

                // Tasks already Running sort first and get free slots before Pending or Immediate
                // ones. For example, with a limit of 1 and tasks [Pending A, Running B], B is
                // started.
                foreach (var task in tasks.OrderBy(x => x.State == TaskState.Running ? 0 : 1))
                {
                    if (!task.ShouldRun())
                        continue;

                    // The count is read without the lock. Once it reaches the limit, the remaining
                    // tasks wait for a later pass.
                    if (_runningCount < _maxConcurrentTasks)
                    {
                        lock (_listLock)
                        {
                            // A task removed since the snapshot is not started.
                            if (_taskQueue.Find(x => x == task) == null)
                                continue;

                            _taskQueue.MarkAsActive(task);
                        }

                        // Counted before the pool call, so the next iteration already sees the
                        // slot as taken.
                        Interlocked.Increment(ref _runningCount);
                        task.MarkAsRunning();
                        _threadPool.Process(processTask, task);
                    }
                }
            } while (WaitHandle.WaitAny(new WaitHandle[] {_stopEvent, _taskComplete, _processEvent},
                TimeSpan.FromSeconds(5)) != 0);
        }

        private void processTask(BaseTask task)
        {
            try
            {
                OnTaskStarting(task);

                // From here on, each state, progress or error change of the task queues a storage
                // write on the writer thread.
                task.TaskChanged += (o, a) => _taskQueue.Update(o as BaseTask);

                task.Run();

                // && binds tighter than ||, so a Cancelled task is removed, and a Complete one
                // only when RemoveOnComplete is set. Failed and Stopped tasks stay queued.
                if (task.State == TaskState.Cancelled ||
                    task.State == TaskState.Complete && task.RemoveOnComplete)
                    lock (_listLock)
                        _taskQueue.Remove(task);
            }
            catch (Exception e)
            {
                // An exception from the starting hook or Run marks the task Failed with the
                // exception's message and is not rethrown. Because ShouldRun is false for Failed,
                // the task is not retried.
                task.State = TaskState.Failed;
                task.ErrorInfo = new TaskErrorInfo {Message = e.Message};
                lock (_listLock)
                    _taskQueue.MarkAsInactive(task);
            }
            finally
            {
                // This runs on success and failure alike: the task goes back to inactive, its slot
                // is freed, and the dispatcher is woken.
                lock (_listLock)
                    _taskQueue.MarkAsInactive(task);
                Interlocked.Decrement(ref _runningCount);
                _taskComplete.Set();
                OnTaskStopped(task);
            }
        }
    }
}
