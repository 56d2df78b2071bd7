using System;

namespace Obrabex.SystemTray
{
    /// <summary>A background task the tray runs and retries on the schedule of the user settings.</summary>
    internal interface ITask
    {
        event EventHandler IsRunningChanged;
        void Run();
        void MarkAsRunning();
        bool ShouldRun { get; }
        void Reset();
        bool IsRunning { get; }
        TaskState State { get; }
        DateTime? LastAttemptUtc { get; }
        int AttemptNo { get; }
    }

    internal enum TaskState
    {
        Pending,
        Running,
        Failed,
        Complete
    }

    [Flags]
    internal enum PackageProcessingExceptionAction
    {
        None = 0,
        Retry = 1
    }

    /// <summary>A package task failed; Actions says whether another try may follow.</summary>
    internal class PackageProcessingException : Exception
    {
        public PackageProcessingException(string message, PackageProcessingExceptionAction actions, Exception inner = null)
            : base(message, inner)
        {
            Actions = actions;
        }

        public PackageProcessingExceptionAction Actions { get; private set; }
    }

    internal class PackageProcessingCancelledException : Exception
    {
        public PackageProcessingCancelledException() : base("The package task was cancelled") { }
    }
}
