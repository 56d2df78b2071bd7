using System;
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.TaskManager
{
    public interface ITaskManager
    {
        /// <summary>
        /// Raised when a task's state/status has changed.
        /// </summary>
        event EventHandler<TaskChangedEventArgs> TaskChanged;

        /// <summary>
        /// Storage that is used to manage tasks.
        /// When a new storage is set some or all tasks in the queue are reloaded from this new storage.
        /// </summary>
        ITaskStorage Storage { get; }

        /// <summary>
        /// Start the Task Manager
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the Task Manager
        /// </summary>
        void Stop();

        /// <summary>
        /// Determines if the manager is running
        /// </summary>
        /// <returns>True if the manager is running, false otherwise.</returns>
        bool IsRunning();

        /// <summary>
        /// Add the task to the manager
        /// </summary>
        /// <param name="task">The task to add</param>
        void Add(BaseTask task);

        /// <summary>
        /// Stop the task, but don't cancel
        /// </summary>
        /// <param name="id">The Guid associated with the task</param>
        void StopTask(Guid id);

        /// <summary>
        /// Start the task if it is stopped
        /// </summary>
        /// <param name="id">The Guid associated with the task</param>
        void StartTask(Guid id);

        /// <summary>
        /// Permanently cancels the task
        /// </summary>
        /// <param name="id">The Guid associated with the task</param>
        void CancelTask(Guid id);

        /// <summary>
        /// Resets all pending tasks such that they will be run by the Task Manager.
        /// </summary>
        void ResetAllTasks();

        /// <summary>
        /// Find a task matching the given parameters
        /// </summary>
        /// <returns>The task that matched, or null if the task was not found.</returns>
        BaseTask Find(Predicate<BaseTask> match);

        /// <summary>
        /// Get information about the tasks currently queued in the Task Manager.
        /// </summary>
        /// <returns>Details about the queued tasks.</returns>
        TaskInformation[] GetTasksInformation();

        /// <summary>
        /// Configure the task's storage provider.  The task manager will
        /// reload tasks from the new storage provider.
        /// </summary>
        /// <param name="storage">The storage provider used for tasks.</param>
        void ConfigureStorage(ITaskStorage storage);
    }
}
