/*
 * Event data for the manager's TaskChanged event; it carries the kind of change but not which
 * task.
 */
using System;

namespace Obrabex.Libraries.TaskManager
{
    public sealed class TaskChangedEventArgs : EventArgs
    {
        public TaskChangedEventArgs(TaskChangeType changeType)
        {
            ChangeType = changeType;
        }

        public TaskChangeType ChangeType { get; }
    }
}
