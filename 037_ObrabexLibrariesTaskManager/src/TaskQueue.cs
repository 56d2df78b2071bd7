/*
 * In-memory list of tasks, each flagged active while it is handed to the thread pool. The
 * constructor loads stored tasks and Add writes to storage synchronously. Update and Remove
 * instead queue writes and deletes for a TaskWriteQueue thread. It has no lock of its own, so
 * callers synchronize access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.TaskManager
{
    internal sealed class TaskQueue
    {
        [Flags]
        public enum TaskQueueState
        {
            Pending = 0x1,
            Active = 0x2,
            All = Pending | Active
        }

        private class TaskQueueItem
        {
            public bool     IsActive;
            public BaseTask Task;
        }

        private readonly ITaskStorage        _storage;
        private readonly TaskWriteQueue      _writerQueue;
        private readonly List<TaskQueueItem> _tasks = new List<TaskQueueItem>();

        public TaskQueue(ITaskStorage storage)
        {
            _storage = storage;
            loadCachedItems();

            _writerQueue = new TaskWriteQueue(storage);
        }

        public void Add(BaseTask task)
        {
            _storage.Write(task);
            _tasks.Add(new TaskQueueItem {Task = task});
        }

        public void Update(BaseTask task)
        {
            _writerQueue.Enqueue(new TaskWriteQueue.TaskQueueEvent(TaskWriteQueue.TaskQueueEventAction.Write, task));
        }

        public BaseTask Find(Predicate<BaseTask> match)
        {
            return _tasks.Select(x => x.Task).FirstOrDefault(y => match(y));
        }

        public IEnumerable<BaseTask> FindAll(Predicate<BaseTask> match)
        {
            return _tasks.Select(x => x.Task).Where(y => match(y));
        }

        /// <summary>
        /// Pending yields inactive entries, Active yields active ones and All yields both, in list
        /// order. The sequence is lazy, so callers copy it or enumerate it while holding their
        /// lock.
        /// </summary>
        public IEnumerable<BaseTask> GetTasks(TaskQueueState state)
        {
            foreach (var task in _tasks)
            {
                if (((state & TaskQueueState.Active) != 0 && task.IsActive) ||
                    ((state & TaskQueueState.Pending) != 0 && !task.IsActive))
                {
                    yield return task.Task;
                }
            }
        }

        public bool IsActive(BaseTask task)
        {
            var tq = find(task);
            // The task must be in the queue. Here and in MarkAsActive the result of find is used
            // directly.
            return tq.IsActive;
        }

        public void MarkAsActive(BaseTask task)
        {
            var tq = find(task);
            tq.IsActive = true;
        }

        public void MarkAsInactive(BaseTask task)
        {
            var tq = find(task);
            if (tq != null)
            {
                tq.IsActive = false;
            }
        }

        public void Remove(BaseTask task)
        {
            var tq = find(task);
            if (tq != null)
            {
                // The task is stopped as it leaves the list. The delete is queued even when no
                // matching entry was found.
                tq.Task.Stop();
                _tasks.Remove(tq);
            }

            _writerQueue.Enqueue(new TaskWriteQueue.TaskQueueEvent(TaskWriteQueue.TaskQueueEventAction.Delete, task));
        }

        public void Clear()
        {
            // Only the in-memory list goes; stored tasks remain, and the writer thread is told to
            // stop.
            _tasks.Clear();

            _writerQueue.Cancel();
        }

        private TaskQueueItem find(BaseTask task)
        {
            // Entries match on both Id and runtime type, so tasks sharing an Id but of different
            // classes are separate entries.
            return _tasks.Where(x => x.Task.Id == task.Id).FirstOrDefault(x => x.Task.GetType() == task.GetType());
        }

        private void loadCachedItems()
        {
            // Make sure all cached tasks are configured to be re-run
            var cachedTasks = _storage.GetTasks();
            // Every stored task except a Stopped one is reset, to Pending by default. This makes
            // tasks saved as Running, Failed, Cancelled or Complete runnable again, while Stopped
            // ones wait for StartTask.
            foreach (var task in cachedTasks.Where(x => x.State != TaskState.Stopped).ToArray())
            {
                task.Reset();
            }

            _tasks.AddRange(cachedTasks.Select(x => new TaskQueueItem {Task = x}));
        }
    }
}
