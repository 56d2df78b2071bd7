/*
 * Snapshot of a task's id, type, state, progress and error that the manager hands out instead of
 * the live task. Only SupportResume and Description can be set after construction.
 */
using System;

namespace Obrabex.Libraries.TaskManager
{
    [Serializable]
    public sealed class TaskInformation
    {
        public TaskInformation(Guid id, string taskType,
                               TaskState state, TaskProgress progress,
                               TaskErrorInfo errorInfo)
        {
            TaskType = taskType;
            State    = state;
            Progress = progress;
            ErrorInfo = errorInfo;
            Id = id;
        }

        /// <summary>
        /// Equality and hashing use the Id alone, so snapshots of one task taken at different times
        /// compare equal whatever their state or progress.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is TaskInformation s && s.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public Guid          Id         { get; }
        public string        TaskType   { get; }
        public TaskProgress  Progress   { get; }
        public TaskErrorInfo ErrorInfo  { get; }
        public TaskState     State      { get; }

        public bool   SupportResume { get; set; }
        public string Description   { get; set; }
    }
}
