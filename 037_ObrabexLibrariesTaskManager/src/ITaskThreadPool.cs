/*
 * Lets the manager choose how a task's work is run off its dispatcher thread.
 */
using System;

namespace Obrabex.Libraries.TaskManager
{
    public interface ITaskThreadPool
    {
        void Process(Action<BaseTask> action, BaseTask task);
    }
}
