/*
 * Base class for queued work items. Run stamps the start time, calls the subclass's OnRun, and
 * moves a task still Running to Complete. Stop, Reset, Cancel and Cleanup forward to overridable
 * hooks; by default these set Stopped, Pending or Cancelled, or do nothing. Assigning Progress or
 * ErrorInfo raises TaskChanged, and so does a State change; the manager listens to this to queue
 * storage writes. The XML attributes shape how a storage provider may serialize the task.
 */
using System;
using System.Xml.Serialization;

namespace Obrabex.Libraries.TaskManager
{
    public abstract class BaseTask
    {
        /// <summary>
        /// XmlIgnore keeps subscribers out of serialized task data. Handlers run synchronously on
        /// whatever thread changes State, Progress or ErrorInfo.
        /// </summary>
        [XmlIgnore]
        public EventHandler TaskChanged;
        private TaskProgress _progress;
        private TaskErrorInfo _errorInfo;
        private TaskState _state;

        protected BaseTask() : this(Guid.NewGuid())
        {
        }

        protected BaseTask(Guid id)
        {
            Id           = id;
            CreatedDateUtc = DateTime.UtcNow;
        }

        public void Run()
        {
            StartedUtc = DateTime.UtcNow;

            OnRun();

            // Only a task that OnRun left Running becomes Complete. If OnRun ended in Stopped,
            // Cancelled or Failed, that state is kept.
            if (State == TaskState.Running)
            {
                State = TaskState.Complete;
            }
        }

        public void Stop()
        {
            OnStop();
        }

        public void Reset()
        {
            OnReset();
        }

        public void Cancel()
        {
            OnCancel();
        }

        public void Cleanup()
        {
            OnCleanup();
        }

        /// <summary>
        /// Any other state, such as Stopped, Cancelled, Failed or Complete, returns false, so the
        /// dispatcher leaves the task queued without starting it.
        /// </summary>
        public virtual bool ShouldRun()
        {
            return State == TaskState.Running ||
                   State == TaskState.Immediate ||
                   State == TaskState.Pending;
        }

        public void SetProgress(string message, double? percent, byte[] extra = null)
        {
            // A null percent is stored as -1. For example, SetProgress("Waiting", null) gives
            // Percentage -1, which readers can tell apart from a real 0.
            Progress = new TaskProgress
            {
                TaskId     = Id,
                Message    = message,
                Percentage = percent ?? -1,
                Data       = extra
            };
        }

        public virtual void MarkAsRunning()
        {
            State = TaskState.Running;
        }

        public virtual TaskInformation ToTaskInformation()
        {
            var info = new TaskInformation(Id, getTaskType(), State, Progress, ErrorInfo)
            {
                SupportResume = canPause()
            };

            return info;
        }

        protected virtual void OnStop()
        {
            State = TaskState.Stopped;
        }

        protected virtual void OnCancel()
        {
            // The stop hook runs first, then the state is overwritten with Cancelled. With the
            // default hooks, two change events fire: Stopped, then Cancelled.
            OnStop();
            State = TaskState.Cancelled;
        }

        protected virtual void OnReset()
        {
            State = TaskState.Pending;
        }

        protected virtual void OnCleanup()
        {
            // Default no-op
        }

        protected virtual void OnTaskChanged(EventArgs args)
        {
            TaskChanged?.Invoke(this, args);
        }

        protected abstract void OnRun();

        protected virtual bool canPause()
        {
            return false;
        }

        protected abstract string getTaskType();

        [XmlAttribute("state")]
        public virtual TaskState State
        {
            get => _state;
            set
            {
                // Assigning the current state again raises no TaskChanged, so no redundant storage
                // write is queued.
                if (_state == value)
                {
                    return;
                }

                _state = value;
                OnTaskChanged(EventArgs.Empty);
            }
        }

        [XmlAttribute("id")]
        public Guid Id { get; set; }

        [XmlAttribute("createdDate")]
        public DateTime CreatedDateUtc { get; set; }

        [XmlElement("progress")]
        public TaskProgress Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                OnTaskChanged(EventArgs.Empty);
            }
        }

        [XmlElement("errorInfo")]
        public TaskErrorInfo ErrorInfo
        {
            get => _errorInfo;
            set
            {
                _errorInfo = value;
                OnTaskChanged(EventArgs.Empty);
            }
        }

        [XmlAttribute("removeOnComplete")]
        public bool RemoveOnComplete { get; set; }

        [XmlIgnore]
        public string TaskType => getTaskType();

        [XmlIgnore]
        public DateTime? StartedUtc { get; protected set; }
    }
}
