/*
 * Base for tasks that are retried on a schedule. A caller marks the task as running and then calls
 * Run, which invokes the subclass's OnRun and always clears IsRunning afterwards; each change of
 * IsRunning raises IsRunningChanged. A failed run records LastAttemptUtc and moves AttemptNo.
 * ShouldRun combines those two values with the retry interval from user settings to decide whether
 * the task is due again. Reset returns the task to its never-attempted state.
 */
using System;
using System.Diagnostics;
using Obrabex.Sdx.Common;

namespace Obrabex.SystemTray
{
    internal abstract class BaseTask : ITask
    {
        #region Public events

        public event EventHandler IsRunningChanged;

        #endregion

        #region Fields

        private bool _isRunning;

        #endregion

        #region Methods

        public void Run()
        {
            try
            {
                OnRun();
            }
            catch (Exception ex)
            {
                // Only failed runs record an attempt time. Exception types not handled below are
                // rethrown after this point, so they still delay the next ShouldRun but leave
                // AttemptNo unchanged.
                LastAttemptUtc = DateTime.UtcNow;
                Trace.WriteLine("Task Failed\r\n" + ex);

                if (ex is PackageProcessingCancelledException)
                    AttemptNo = int.MaxValue;
                else if (ex is PackageProcessingException)
                {
                    // Actions is tested as a bit set, so any combination that includes Retry
                    // counts the attempt and allows another. Without the Retry bit, AttemptNo
                    // jumps to int.MaxValue, the same as a cancellation.
                    if ((((PackageProcessingException)ex).Actions & PackageProcessingExceptionAction.Retry) != 0)
                        ++AttemptNo;
                    else
                        AttemptNo = int.MaxValue;
                }
                else throw;
            }
            finally
            {
                IsRunning = false;
            }
        }

        public virtual void MarkAsRunning()
        {
            IsRunning = true;
        }

        public virtual bool ShouldRun
        {
            get
            {
                bool doRun = false;

                if (LastAttemptUtc == null)
                    doRun = true;
                else
                {
                    TimeSpan? retryInterval = SdxUserSettings.GetRetryInterval(AttemptNo);
                    if (retryInterval != null)
                    {
                        // The comparison is strict: with a last attempt at 10:00 and a 5-minute
                        // interval, the task is due only after 10:05.
                        if (LastAttemptUtc + retryInterval < DateTime.UtcNow)
                            doRun = true;
                    }
                }

                return doRun;
            }
        }

        public void Reset()
        {
            LastAttemptUtc = null;
            AttemptNo = 0;
        }

        #endregion

        #region Properties

        public bool IsRunning
        {
            get { return _isRunning; }
            private set
            {
                // The event is raised only on a real change, so calling MarkAsRunning twice
                // notifies listeners once.
                if (_isRunning != value)
                {
                    _isRunning = value;
                    OnIsRunningChanged(EventArgs.Empty);
                }
            }
        }

        public TaskState State
        {
            get { return GetTaskState(); }
        }

        public DateTime? LastAttemptUtc { get; private set; }

        public int AttemptNo { get; private set; }

        #endregion

        #region Event raising

        private void OnIsRunningChanged(EventArgs args)
        {
            if (IsRunningChanged != null)
                IsRunningChanged(this, args);
        }

        #endregion

        #region Overrides

        protected virtual void OnRun()
        {
        }

        protected abstract TaskState GetTaskState();

        #endregion
    }
}
