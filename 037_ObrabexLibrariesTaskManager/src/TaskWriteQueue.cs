/*
 * Moves storage writes and deletes onto a low-priority background thread. Enqueue keeps only the
 * newest event for each task id and type, so a burst of changes collapses into one storage call.
 * The thread drains pending events oldest first and requeues a failed one unless something newer
 * has arrived. It then waits for the next signal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.TaskManager
{
    internal sealed class TaskWriteQueue
    {
        public enum TaskQueueEventAction
        {
            Write,
            Delete
        }

        public sealed class TaskQueueEvent
        {
            public TaskQueueEvent(TaskQueueEventAction action, BaseTask task)
            {
                Action     = action;
                Task       = task;
                CreatedUtc = DateTime.UtcNow;
            }

            public TaskQueueEventAction Action    { get; }
            public BaseTask             Task      { get; }
            public Guid                 TaskId    { get { return Task.Id; } }
            public DateTime             CreatedUtc { get; }
        }

        private readonly ITaskStorage                     _storage;
        private          bool                             _cancelled;
        /// <summary>
        /// Keyed by BuildQueueId. For example, a Write followed by a Delete for one task before the
        /// thread runs leaves only the Delete.
        /// </summary>
        private readonly Dictionary<string, TaskQueueEvent> _queue            = new Dictionary<string, TaskQueueEvent>();
        private readonly object                            _lock              = new object();
        private readonly AutoResetEvent                    _processEvent      = new AutoResetEvent(false);

        public TaskWriteQueue(ITaskStorage storage)
        {
            _storage = storage;

            var thread = new Thread(writerThread)
            {
                Name = "TaskWriter", IsBackground = true, Priority = ThreadPriority.Lowest
            };
            thread.Start();
        }

        public void Enqueue(TaskQueueEvent queueEvent)
        {
            lock (_lock)
            {
                var queueId = BuildQueueId(queueEvent);
                // Overwrites any pending event with the same key, so only the latest action
                // reaches storage.
                _queue[queueId] = queueEvent;
            }

            _processEvent.Set();
        }

        public void Remove(BaseTask task)
        {
            lock (_lock)
            {
                var taskIds = _queue.Where(x => x.Value.TaskId == task.Id).Select(e => e.Key).ToArray();
                foreach (var taskId in taskIds)
                {
                    _queue.Remove(taskId);
                }
            }
        }

        private string BuildQueueId(TaskQueueEvent item)
        {
            // The key is the id text followed by the class name, in line with TaskQueue treating
            // id and type together as a task's identity.
            return item.TaskId.ToString() + item.Task.GetType().Name;
        }

        public void Cancel()
        {
            // The flag is checked after each pass. The signal wakes a waiting thread so it makes
            // one last pass and then exits.
            _cancelled = true;
            _processEvent.Set();
        }

        private void writerThread(object state)
        {
            do
            {
                TaskQueueEvent[] events = null;
                lock (_lock)
                {
                    // The pending map is copied and emptied under the lock, so storage calls run
                    // without blocking Enqueue.
                    events = _queue.Select(x => x.Value).ToArray();
                    _queue.Clear();
                }

                // Processed in creation order, keeping the relative order of different tasks'
                // events.
                foreach (var item in events.OrderBy(x => x.CreatedUtc))
                {
                    try
                    {
                        if (item.Action == TaskQueueEventAction.Write)
                        {
                            _storage.Write(item.Task);
                        }
                        else if (item.Action == TaskQueueEventAction.Delete)
                        {
                            _storage.Delete(item.Task);
                        }
                    }
                    catch (Exception)
                    {
                        // A failed event goes back only if nothing newer for that key was queued
                        // meanwhile. Setting the signal makes the thread retry on its next pass
                        // without waiting.
                        var queueId = BuildQueueId(item);
                        lock (_lock)
                        {
                            if (!_queue.ContainsKey(queueId))
                            {
                                _queue[queueId] = item;
                            }
                        }
                        _processEvent.Set();
                    }
                }
            } while (!_cancelled && _processEvent.WaitOne());
        }
    }
}
